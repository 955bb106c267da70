namespace ExportBurnerTabDll
{
    /// <summary>
    /// One photo or video of the project as the host hands it to the tab. Its name and thumbnail are
    /// not kept: nothing reads them.
    /// </summary>
    public class SourceInfo
    {
        public SourceInfo(string sSourceName, string sSourcePath, string sEnhanced_Thumb, long llSizeDur, int lHeight_TVSystem,
            int nRotation, bool bIsVideo, bool bSelected, bool bBurnt)
        {
            StrSourcePath = sSourcePath;
            LlSizeDur = llSizeDur;
            LHeight_TVSystem = lHeight_TVSystem;
            NRotation = nRotation;
            BIsVideo = bIsVideo;
            BSelected = bSelected;
            BBurnt = bBurnt;
        }

        public string StrSourcePath { get; set; }
        // size in bytes, as handed to the engine
        public long LlSizeDur { get; set; }
        // -1 unknown, 0 NTSC, 1 PAL
        public int LHeight_TVSystem { get; set; }
        public int NRotation { get; set; }
        public bool BIsVideo { get; set; }
        // whether the source goes on the disc (the check box of ChooseSourceWin)
        public bool BSelected { get; set; }
        public bool BBurnt { get; set; }

        /// <summary>
        /// The size the source takes on the disc.
        /// </summary>
        public long LngFileSize
        {
            get { return LlSizeDur; }
        }
    }
}
