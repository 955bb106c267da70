namespace ExportBurnerTabDll
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using ExportBurner = ExportBurnerTabLib;
    using Toolbox = Toolbox;
    using System.Resources;
    using System.Globalization;

    /// <summary>
    /// Interaction logic for ChooseSourceWin.xaml
    /// </summary>
    public partial class ChooseSourceWin : Toolbox.Dialog
    {
        private NumberFormatInfo m_NumberFormatInfo;
        private SourcesList m_ListofSources;

        private UInt64 ulFileSize;

        public UInt64 UlFileSize
        {
            get
            {
                return ulFileSize;
            }
            set
            {
                ulFileSize = value;
            }
        }

        public SourcesList ListofSources
        {
            get 
            {
                return m_ListofSources;
            }
            set
            {
                m_ListofSources = value;
            }
        }

        public bool bIsCancelled = true;



        public ChooseSourceWin()
        {
            InitializeComponent();

            m_NumberFormatInfo = new NumberFormatInfo();
            m_NumberFormatInfo.NumberDecimalDigits = 2;

            // Estimate taken when the dialog is built reflects whatever sources the engine already
            // holds, not the list shown here.
            ulFileSize = BurnerEngine.m_ExportBurnerTab.GetEstimateFileSize() + BurnerEngine.m_ExportBurnerTab.GetTotalSourceSize();
        }

        private string GetSpaceAmtStr( UInt64 nMediaCapacity)
        {
            //Get the Media Capacity

            if (nMediaCapacity >= 1073741824)
            {
                // Example: 4700000000 bytes gives about 4.377, shown as "4.4 GB" with one decimal.
                double dGBMediaCapacity = nMediaCapacity / 1073741824.0;
                string strMediaCapacity = String.Format("{0:0.0}", dGBMediaCapacity);

                strMediaCapacity += " GB";

                return strMediaCapacity;
            }
            else if (nMediaCapacity >= 1048576)
            {
                // Whole megabytes only; 1572864 bytes shows as "1 MB". Values under 1 MB fall
                // through to "0 MB".
                int nMBlMediaCapacity = Convert.ToInt32((nMediaCapacity) / 1048576);

                string strMediaCapacity = nMBlMediaCapacity.ToString(m_NumberFormatInfo);

                strMediaCapacity += " MB";

                return strMediaCapacity;
            }

            return "0 MB";
        }

        private void UpdateSpaceInfo()
        {
            //Get the Media Capacity
            UInt64 ulMediaCapacity = BurnerEngine.m_ExportBurnerTab.GetMediaCapacity();

            //Convert the Media Capacity to Sring format with comma separation
            string strMediaCapacity = GetSpaceAmtStr(ulMediaCapacity);

            //Update the Label with ToTal Disk AvailableSpace
            LabelDiscSpace.Content = Properties.Resources.ShareBurnerTabTotalSpaceText + " " + strMediaCapacity;
             
            //Update the Label with ToTal FileSize
            string strFileSize = GetSpaceAmtStr(ulFileSize);
            LabelFileSize.Content = Properties.Resources.ShareBurnerTabTotalTalmedorPlusVideoLabelContent + " " + strFileSize;

        }

        private void OnOKClicked(Object sender, RoutedEventArgs e)
        {
            // The engine list is rebuilt from scratch so unchecked sources from an earlier run do
            // not remain.
            BurnerEngine.m_ExportBurnerTab.RemoveAllSourceFiles();

            //Add all sources
            foreach(SourceInfo objSource in m_ListofSources)
            {
                if( objSource.BSelected == true )
                {
                    BurnerEngine.m_ExportBurnerTab.AddSourceFile(objSource.StrSourcePath, objSource.LlSizeDur, objSource.BSelected, objSource.BBurnt);
                }
            }

            //Check whether the Media will be able to accomodate all the sources
            UInt64 ulMediaCapacity = BurnerEngine.m_ExportBurnerTab.GetMediaCapacity();
            // Source size must be re-read after the rebuild, because it now covers only the checked
            // sources.
            ulFileSize = BurnerEngine.m_ExportBurnerTab.GetEstimateFileSize() + BurnerEngine.m_ExportBurnerTab.GetTotalSourceSize();

            // Equal sizes also count as not fitting, so the dialog stays open and the user must
            // uncheck more.
            if (ulMediaCapacity <= ulFileSize)
            {
                //Prompt User Message that there is no Disc space
                MessageBox.Show(Properties.Resources.ShareBurnerTabNotEnoughDiscSpaceMessageBoxMessage, Properties.Resources.ShareBurnerTabNotEnoughDiscSpaceMessageBoxTitle);
            }
            else
            {
                // Only this path clears the flag; closing by the window frame leaves it true, so
                // callers see a cancel.
                bIsCancelled = false;
                this.Close();
            }
        }

        private void OnCancelClicked(Object sender, RoutedEventArgs e)
        {
            bIsCancelled = true;
            this.Close();
        }

        //Needed to update the Display with the size, once the window is opened
        private void OnAllUILoaded(Object sender, RoutedEventArgs e)
        {
            // Labels are filled only once the last button has loaded, so they exist before their
            // content is set.
            UpdateSpaceInfo();
        }

        private void SourceListItemStyle_Loaded(object sender, RoutedEventArgs e)
        {
            // The checkbox lives inside the item template, so it is reached through the item's
            // content presenter rather than by name on the window.
            ListBoxItem item = (ListBoxItem)sender;

            // now, get the content presenter
            ContentPresenter cp = Toolbox.VisualTreeWalker.FindVisualChild<ContentPresenter>(item);

            // and from there, get the data template
            DataTemplate template = cp.ContentTemplate;

            // now, find the child checkbox using FindName
            CheckBox chk = (CheckBox)template.FindName("ChkBoxSelected", cp);

            // hook up the click handler
            chk.Click += new RoutedEventHandler(chkBox_Click);
        }
    
        void chkBox_Click(object sender, RoutedEventArgs e)
        {
            ulFileSize = BurnerEngine.m_ExportBurnerTab.GetEstimateFileSize();
            foreach (SourceInfo objSource in ListBoxSources.Items)
            {
                if (objSource.BSelected == true)
                {
                    // Adds every checked item to the engine estimate, which holds no source, so the
                    // labels show the movie and the checked items.
                    ulFileSize += (UInt64)objSource.LngFileSize;
                }
            }

            UpdateSpaceInfo();
        }

    }
}
