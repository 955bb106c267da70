namespace telviVel
{
    using System.Collections.ObjectModel;

    /// <summary>
    /// One export add-on tab in the share window's list, as the engine describes it. The list
    /// shows it by its title.
    /// </summary>
    public class talmedorAddOn
    {
        public talmedorAddOn(string strTabTitle, string nIconId, string nIconIdDisabled, string nIconIdDisabledGray, string strTabDescription, string strTabDLLPath, bool bOptionalAddon, uint nEngineIndex)
        {
            TabTitle = strTabTitle;
            IconId = nIconId;
            IconIdDisabled = nIconIdDisabled;
            IconIdDisabledGray = nIconIdDisabledGray;
            TabDescription = strTabDescription;
            TabDLLPath = strTabDLLPath;
            IsOptional = bOptionalAddon;
            EngineIndex = nEngineIndex;
        }

        public string TabTitle { get; private set; }
        public string IconId { get; private set; }
        public string IconIdDisabled { get; private set; }
        public string IconIdDisabledGray { get; private set; }
        public string TabDescription { get; private set; }
        public string TabDLLPath { get; private set; }
        public bool IsOptional { get; private set; }
        /// <summary>Index of the add-on in the engine's export add-on list.</summary>
        public uint EngineIndex { get; private set; }
        public bool IsEnabled { get; set; }

        public override string ToString()
        {
            return TabTitle;
        }
    }

    public class talmedorAddOnList : ObservableCollection<talmedorAddOn>
    {
    }
}
