namespace mvCommon
{
    /// <summary>
    /// Kind of source item whose analysis progress is shown.
    /// </summary>
    public enum ProgressItemType
    {
        Visual,
        Music
    }
}
