/*
 * Shows a message with three buttons and records which one closed it as a code that the caller
 * reads from GetReturnValue after the window closes: 0 for Try Again, 1 once a writable folder is
 * chosen, and 2 for Cancel. Choosing a folder opens a Windows Forms folder browser that starts
 * from CurrentFolderPath. It then asks the shared burner engine whether the chosen folder is
 * writable, and on success stores it back in CurrentFolderPath for the caller. SetProductName sets
 * the caption of the access-denied notice.
 */
namespace ExportBurnerTabDll
{
    using System;
    using System.Windows;
    using System.Windows.Controls;
    using ExportBurner = ExportBurnerTabLib;
    using Toolbox;
    using System.Resources;
    using System.Windows.Forms;

    /// <summary>
    /// Interaction logic for CustMessageBox.xaml
    /// </summary>
    public partial class CustMessageBox : Toolbox.Dialog
    {
        public void SetProductName( string sName )
        {
            m_sProductName = sName;
        }

        private string _currentFolderPath;

        public string CurrentFolderPath
        {
            set
            {
                _currentFolderPath = value;
            }

            get
            {
                return _currentFolderPath;
            }
        }

        //Return
        // 0 - Try Again
        // 1 - Change Folder
        // 2 - Cancel
        private int m_nReturn;
        
        /// <summary>
        /// Stays 0, the same as Try Again, if the window is closed without using any of the three
        /// buttons.
        /// </summary>
        public int GetReturnValue()
        {
            return m_nReturn;
        }

        private string m_sProductName = "talmedor Reveal";

        public CustMessageBox( string sMessage, string sTitle)
        {
            InitializeComponent();

            //Set Title and Message
            this.txtBlkMessage.Text = sMessage;
            this.Title = sTitle;
        }

        private void ButtonTryAgain_Clicked(Object sender, RoutedEventArgs e)
        {
            m_nReturn = 0;
            this.Close();
        }

        private void ButtonChooseDrive_Clicked(Object sender, RoutedEventArgs e)
        {

            //Bring up the Folder Browser and identify the folder the user would select
            FolderBrowserDialog saveFolder = new FolderBrowserDialog();

            //Allow user to Create new folder
            saveFolder.ShowNewFolderButton = true;

            saveFolder.Description = Properties.Resources.ShareAdvancedFormatsTabfldBrowserDlgDescription;

            // A path that no longer exists is not passed on, so the browser then starts without a
            // preset folder.
            if (System.IO.Directory.Exists(_currentFolderPath))
            {
                saveFolder.SelectedPath = _currentFolderPath;
            }
            
            if (saveFolder.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                //Check if the folder selected is writable
                bool bIsWritable;
                BurnerEngine.m_ExportBurnerTab.CheckFolderUsable(saveFolder.SelectedPath, out bIsWritable);

                // If the engine reports the folder as not writable, the dialog stays open so the
                // user can pick again.
                if (bIsWritable)
                {
                    _currentFolderPath = saveFolder.SelectedPath;

                    m_nReturn = 1;
                   
                    this.Close();
                }
                else
                {
                    // The notice is owned by a Dialog found up the visual tree; if none is found,
                    // no notice is shown.
                    Dialog WinDlg = Toolbox.VisualTreeWalker.FindVisualParent<Dialog>(this);

                    if (WinDlg != null)
                    {
                        System.Windows.MessageBox.Show(WinDlg,
                                                Properties.Resources.ShareAdvancedFormatFolderAccessDeniedMsg,
                                                m_sProductName);
                    }
                }
            }


        }

        private void ButtonCancel_Clicked(Object sender, RoutedEventArgs e)
        {
            m_nReturn = 2;
            this.Close();
        }
    }
}
