/*
 * Runs a modal dialog where the user picks a camera device, a save folder and an import-latest
 * option, then copies the camera's files through the MVImportCameraAddon one file at a time. OnOK
 * checks the choices, asks the addon to search for files, starts a 200 ms DispatcherTimer and
 * shows a modal progress dialog. Each UpdateTimer tick stops the timer, imports one file, updates
 * the progress label and restarts the timer, so copying runs on the UI thread between ticks. When
 * the counter reaches the file count, the last tick saves settings, reports duplicates, copies the
 * addon's imported paths into m_sFileArray, sets the import flag and closes the window. The caller
 * then reads results through GetImportFlag, GetImportedFilesCount, GetImportedFileAt and
 * GetDeviceName. A suspend flag makes the next tick close the progress dialog, and the resume
 * handler rebuilds it with the last label and value.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using System.Globalization;
using AddonManagerLib;
using System.Windows.Forms;
using Toolbox;

using ImportCameraDll.Properties;

namespace ImportCameraDll
{
    /// <summary>
    /// Interaction logic for ImportCameraWindow.xaml
    /// </summary>
    public partial class ImportCameraWindow : Toolbox.Dialog
    {
        /// <summary>
        /// Created in InitEngine, which the constructor calls, so every public setter and getter
        /// that uses it works once construction has finished.
        /// </summary>
        private MVImportCameraAddon m_ImportCameraAddon;
        private BlockingProgressBar m_bProgBar;

        /// <summary>
        /// Filled only in the final timer tick from the addon's list of imported files; it stays
        /// null if no file was imported.
        /// </summary>
        private string[] m_sFileArray;

        /// <summary>
        /// Index of the next file to import; after each increment it is also the number of files
        /// done.
        /// </summary>
        private uint m_lCounter;
        /// <summary>
        /// Set from the addon's GetFilesCount in OnOK; both counters go back to 0 whenever the
        /// import loop ends, by finishing, cancel, failure or an unsupported camera.
        /// </summary>
        private uint m_lFileCount;
        /// <summary>
        /// Becomes true only in the final tick, just before the window closes; OnCancel sets it
        /// back to false.
        /// </summary>
        private bool m_bImportFlag = false;
        /// <summary>
        /// Cleared at the start of each OnOK run and set when ImportFile reports failure, which
        /// stops the loop and skips SaveSettings.
        /// </summary>
        private bool m_bErrorImport = false;

        /// <summary>
        /// Replaced by a new instance on each SetupBlockingProgressBar call.
        /// </summary>
        private Toolbox.Dialog m_ProgressDialog = null;

        /// <summary>
        /// Its Tick handler is attached once in SetupTimer; the ticks drive the whole import.
        /// </summary>
        DispatcherTimer m_timer = new DispatcherTimer();

        /// <summary>
        /// Keeps the resource text until OnOK stores the chosen list item's text.
        /// </summary>
        private string m_sCurDeviceName = Properties.Resources.ImportCameraDlltxtDeviceName;

        private string m_sProductName = "talmedor Reveal";  //The name will be replaced by caller

        /// <summary>
        /// Set while the system is suspending; the next tick then sets m_bNeedResumeCopy and closes
        /// the progress dialog without importing, and the resume handler reopens it.
        /// </summary>
        private bool m_bSleepMode = false;
        private bool m_bNeedResumeCopy = false;
        /// <summary>
        /// Shown during construction and closed when this window's content is first rendered.
        /// </summary>
        private Toolbox.Dialog waitDialog = null;

        public ImportCameraWindow()
        {
            InitializeComponent();
            ResourcesReplacement();
            // The wait dialog is opened before InitEngine, so it is visible while the addon is
            // created and devices are enumerated.
            PopupWaitDialog(Properties.Resources.ImportCameraDllWndTitle, Properties.Resources.ImportCameraDllWaitDialogMessage);
            InitEngine();
            SetupTimer(); 
        }

        private void ResourcesReplacement()
        {
            // The local thickness is replaced only when both the local key and the
            // application-level key exist; otherwise the value from XAML stays.
            if ((this.Resources["MainPanelBorderThickness"] != null) && (System.Windows.Application.Current.Resources["DialogMainPanelBorderThickness"] != null))
            {
                this.Resources["MainPanelBorderThickness"] = ((Thickness)System.Windows.Application.Current.Resources["DialogMainPanelBorderThickness"]);
            }       
        }


        /// <summary>
        /// Blocks until the window closes, either from the final import tick or from the user.
        /// </summary>
        public void ShowWindow()
        {
            this.ShowDialog();
        }

        public void SetProductName(string sName)
        {
            m_sProductName = sName;
        }
        public void SetResourcesCulture(CultureInfo ci)
        {
            Properties.Resources.Culture = ci;
        }
        /// <summary>
        /// The program hands over the folder it remembers; an empty one keeps the addon's own.
        /// </summary>
        public void SetSaveFolder(string sSaveFolder)
        {
            // An empty or null folder leaves both the addon setting and the text box unchanged.
            if (String.IsNullOrEmpty(sSaveFolder))
                return;
            m_ImportCameraAddon.SetSaveFolder(sSaveFolder);
            txtSaveFolder.Text = sSaveFolder;
        }

        public void GetSaveFolder(out string sSaveFolder)
        {
            m_ImportCameraAddon.GetSaveFolder(out sSaveFolder);
        }

        public bool GetImportFlag()
        {
            return m_bImportFlag;
        }

        public int GetImportedFilesCount()
        {
            // No array is made when the import succeeded with zero files.
            if (m_sFileArray == null)
                return 0;
            return m_sFileArray.GetLength(0);
        }

        /// <summary>
        /// Returns false and leaves sFile untouched for an index out of range; with three files,
        /// index 3 gives false.
        /// </summary>
        public bool GetImportedFileAt(int nIndex, ref string sFile)
        {
            if (nIndex < 0 || nIndex >= m_sFileArray.GetLength(0))
            {
                //Error!
                return false;
            }
            sFile = m_sFileArray[nIndex];
            return true;
        }

        public void GetDeviceName(out string sDeviceName)
        {
            sDeviceName = m_sCurDeviceName;
        }


        /// <summary>
        /// Creates the addon, then loads the save folder and import-latest settings into the
        /// controls before listing devices.
        /// </summary>
        private void InitEngine()
        {
            m_ImportCameraAddon = new MVImportCameraAddonClass();

            string sSaveFolder;
            m_ImportCameraAddon.GetSaveFolder(out sSaveFolder);

            if (sSaveFolder == "")
            {
                // With no stored folder the box shows a resource text; OnOK checks that text with
                // Directory.Exists like any other path.
                txtSaveFolder.Text = Properties.Resources.ImportCameraDlltxtSaveFolderText;
            }
            else
            {
                txtSaveFolder.Text = sSaveFolder;
            }

            bool bImportLatest;
            m_ImportCameraAddon.GetImportLatest(out bImportLatest);

            chkImportLatest.IsChecked = bImportLatest;
            // The addon gets the three-letter Windows language name of the thread's UI culture.
            m_ImportCameraAddon.SetLanguage(Thread.CurrentThread.CurrentUICulture.ThreeLetterWindowsLanguageName);

            RefreshDevices();
        }

        /// <summary>
        /// Rebuilds the list so the last item is always the prompt item, which has no Tag, and
        /// selects that prompt. With two devices the items are A, B and the prompt, and
        /// SelectedIndex is 2.
        /// </summary>
        private void RefreshDevices()
        {
            cboDeviceList.Items.Clear();

            m_ImportCameraAddon.EnumerateDevices();

            uint nDeviceCount = 0;
            m_ImportCameraAddon.GetDeviceCount(out nDeviceCount);

            for (uint i = 0; i < nDeviceCount; i++)
            {
                string strDeviceName = "";
                m_ImportCameraAddon.GetDeviceNameAt(i, out strDeviceName);
                // Devices reported with an empty name are not listed; each item keeps its device index.
                if (strDeviceName == "")
                    continue;
                ComboBoxItem cbItem = new ComboBoxItem();
                cbItem.Content = strDeviceName;
                cbItem.Tag = i;
                cboDeviceList.Items.Add(cbItem);
            }

            ComboBoxItem cbSelect = new ComboBoxItem();
            cbSelect.Content = Properties.Resources.ImportCameraDllcboxitem2Content;
            cboDeviceList.Items.Add(cbSelect);

            cboDeviceList.SelectedIndex = cboDeviceList.Items.Count - 1;
 
        }

        private void OnOK(object sender, RoutedEventArgs e)
        {
            // Since the prompt item is always present, a count of 1 means no named device was
            // found.
            if (cboDeviceList.Items.Count == 1)
            {
                //No device detected.
                System.Windows.MessageBox.Show(Properties.Resources.ImportCameraDllNoDeviceMessage, m_sProductName);
                return;
            }
            else if (cboDeviceList.Items.Count - 1 == cboDeviceList.SelectedIndex)
            {
                //Please select a device.
                System.Windows.MessageBox.Show(Properties.Resources.ImportCameraDllNoSelectMessage, m_sProductName);
                return;
            }

            string strFolder = txtSaveFolder.Text;

            //Verify
            if (!Directory.Exists(strFolder))
            {
                System.Windows.MessageBox.Show(string.Format(Properties.Resources.ImportCameraDllInvalidPathMessage, strFolder), m_sProductName);
                return;
            }

            // Cleared before each run so an earlier failure does not stop the new loop at its
            // first tick.
            m_bErrorImport = false;

            m_ImportCameraAddon.SetSaveFolder(strFolder);

            // The selected item's device index is passed to the addon.
            ComboBoxItem cbDevice = (ComboBoxItem)cboDeviceList.SelectedItem;
            // Tag holds a boxed uint set in RefreshDevices, so the unbox must be to uint.
            uint nDeviceIndex = (uint)cbDevice.Tag;

            m_ImportCameraAddon.SetSelectedDeviceByIndex(nDeviceIndex);

            // Stored so GetDeviceName can report which device was used.
            m_sCurDeviceName = cbDevice.Content.ToString();

            bool bImportLatest = chkImportLatest.IsChecked.Value;

            m_ImportCameraAddon.SetImportLatest(bImportLatest);

            m_ImportCameraAddon.SearchFiles();

            uint nFileCount = 0;
            m_ImportCameraAddon.GetFilesCount(out nFileCount);

            // When nothing is found the message is shown and the window stays open for another
            // choice.
            if (nFileCount == 0)
            {
                //No images/videos found on the camera.
                System.Windows.MessageBox.Show(Properties.Resources.ImportCameraDllNoNewPicsMessage, m_sProductName);
                return;
            }

            // Entries from an earlier run are set to null; the array keeps its length until the
            // final tick builds a new one.
            if (m_sFileArray != null)
            {
                Int32 _len = m_sFileArray.GetLength(0);

                if (_len > 0)
                {
                    Array.Clear(m_sFileArray, 0, _len);
                }
            }
            m_lFileCount = nFileCount;
            m_lCounter = 0;

            SetupBlockingProgressBar(Properties.Resources.ImportCameraDllAddingMediaProgressMessage);

            // The timer must start before ShowDialog, because ShowDialog blocks; its ticks run
            // inside the progress dialog's message loop.
            m_timer.Start();

            m_ProgressDialog.ShowDialog();
        }

        private void OnCancel(object sender, RoutedEventArgs e)
        {
            this.m_bImportFlag = false;
        }

        private void OnRefreshList(object sender, RoutedEventArgs e)
        {
            RefreshDevices();
        }

        private void OnBrowse(object sender, RoutedEventArgs e)
        {
            // The dialog opens at the current folder only if that folder exists, and the text box
            // changes only on OK.
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            dlg.Description = Properties.Resources.ImportCameraDllBrowseFolderDialogDesc;

            if (Directory.Exists(txtSaveFolder.Text))
            {
                dlg.SelectedPath = txtSaveFolder.Text;
            }
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                txtSaveFolder.Text = dlg.SelectedPath;
            }
        }

        /// <summary>
        /// A new dialog and bar are built each time, because a WPF window that has been closed
        /// cannot be shown again.
        /// </summary>
        private void SetupBlockingProgressBar(string sLable)
        {
            if (m_ProgressDialog != null)
            {
                m_ProgressDialog = null;
            }

            if (m_bProgBar != null)
            {
                m_bProgBar = null;
            }

            m_ProgressDialog = new Toolbox.Dialog();
            m_ProgressDialog.Owner = this;
            m_ProgressDialog.Style = (Style)System.Windows.Application.Current.Resources["DialogWindowStyle"];
            m_ProgressDialog.Title = Properties.Resources.ImportCameraDllWndTitle;
            m_ProgressDialog.SizeToContent = System.Windows.SizeToContent.WidthAndHeight;
            m_ProgressDialog.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            m_ProgressDialog.ResizeMode = ResizeMode.NoResize;

            m_bProgBar = new BlockingProgressBar();
            m_ProgressDialog.Content = m_bProgBar;

            m_bProgBar.SetProgressLabel(sLable);
        }

        private void SetupTimer()
        {
            m_timer.Tick += new EventHandler(UpdateTimer);
            // Each tick stops the timer and restarts it only after its file is done, so there is
            // one import per tick with a 200 ms gap between imports.
            m_timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
        }

        private void Power_SystemSuspending(object sender, RoutedEventArgs e)
        {
            m_bSleepMode = true;
        }
        /// <summary>
        /// The counters are not reset on suspend, so the rebuilt dialog resumes at m_lCounter with
        /// the last saved label and progress value.
        /// </summary>
        private void Power_SystemResuming(object sender, RoutedEventArgs e)
        {
            m_bSleepMode = false;
            if (m_bNeedResumeCopy == true)
            {
                m_bNeedResumeCopy = false;
                SetupBlockingProgressBar(Properties.Resources.ImportCameraDllAddingMediaProgressMessage);
                m_timer.Start();
                m_bProgBar.SetProgressLabel(_labelImportProgress);
                m_bProgBar.SetProgressBarValue(_lProg);
                m_ProgressDialog.ShowDialog();
            }
        }
        /// <summary>
        /// Last progress label and fraction, saved by each tick so resume can restore them.
        /// </summary>
        private string _labelImportProgress;
        private double _lProg;

        private void UpdateTimer(object sender, EventArgs e)
        {
            m_timer.Stop();
            // While suspended no file is imported; the open progress dialog is closed so the
            // resume handler can show a new one.
            if (m_bSleepMode == true)
            {
                m_bNeedResumeCopy = true;
                m_ProgressDialog.Close();
                return;
            }
            if (m_lCounter < m_lFileCount && m_bErrorImport == false)
            {
                // Cancel stops the loop without setting the import flag, and the main window stays
                // open.
                if (m_bProgBar.IsCancelled)
                {
                    m_lFileCount = 0;
                    m_lCounter = 0;
                    m_ProgressDialog.Close();
                    return;
                }
                bool bSuccess = false;
                m_ImportCameraAddon.ImportFile(m_lCounter, out bSuccess);

                if (bSuccess == false)
                {
                    m_bErrorImport = true;

                    // Only a failure on the first file asks the addon whether the camera itself is
                    // unsupported.
                    if (m_lCounter == 0)
                    {
                        bool bFailCamera = false;
                        m_ImportCameraAddon.GetFailCamera(out bFailCamera);

                        if (bFailCamera)
                        {
                            // Show Not Supported MessageBox
                            System.Windows.MessageBox.Show(Properties.Resources.ImportCameraDllCameraNotSupportedMessage, m_sProductName);
                            m_lFileCount = 0;
                            m_lCounter = 0;
                            m_ProgressDialog.Close();
                            return;
                        }

                        
                    }
                   
                    // Show Please Reconnect MessageBox
                    System.Windows.MessageBox.Show(Properties.Resources.ImportCameraDllCameraReconnectDeviceMessage, m_sProductName);

                    m_lFileCount = 0;
                    m_lCounter = 0;
                    m_ProgressDialog.Close();

                    RefreshDevices();
                    return;
                }

                m_lCounter++;

                double l_progress;
                // After the third of twelve files, 3 / 12 gives 0.25 for the bar.
                l_progress = (double)m_lCounter / (double)m_lFileCount;
                _lProg = l_progress;

                string strFilePath = "";
                // m_lCounter - 1 is the index just imported; the path is cut after its last
                // backslash, so C:\x\IMG.JPG shows as IMG.JPG.
                m_ImportCameraAddon.GetImportedFileAt(m_lCounter - 1, out strFilePath);

                int nPos = strFilePath.LastIndexOf(@"\");

                if (nPos >= 0)
                {
                    strFilePath = strFilePath.Substring(nPos + 1);
                }

                string strMessage = Properties.Resources.ImportCameraDllAddingMediaNumMessageFormat(m_lCounter, m_lFileCount, strFilePath);
                _labelImportProgress = strMessage;
                m_bProgBar.SetProgressLabel(strMessage);
                m_bProgBar.SetProgressBarValue(l_progress);

                m_timer.Start();
            }
            else
            {
                // Reached when every file has been imported; settings are saved only if no import
                // failed.
                if (m_bErrorImport == false)
                {
                    m_ImportCameraAddon.SaveSettings();
                }

                bool bDuplicated = false;
                m_ImportCameraAddon.CheckDuplicateFile(out bDuplicated);

                if (bDuplicated)
                {
                    string strMessage;
                    m_ImportCameraAddon.GetDuplicateFileMessage(out strMessage);
                    System.Windows.MessageBox.Show(strMessage, Properties.Resources.ImportCameraDllWndTitle);
                }

                uint nFileCount = 0;
                // The addon's imported count can differ from the searched count, and the result
                // array is built only when it is above zero.
                m_ImportCameraAddon.GetImportedFilesCount(out nFileCount);

                if (nFileCount > 0)
                {
                    m_sFileArray = new string[nFileCount];

                    for (uint nIndex = 0; nIndex < nFileCount; nIndex++)
                    {
                        string strFile;
                        m_ImportCameraAddon.GetImportedFileAt(nIndex, out strFile);

                        m_sFileArray[nIndex] = strFile;
                    }
                }
                m_lFileCount = 0;
                m_lCounter = 0;

                // If closing the progress dialog throws, the finally block still sets the flag and
                // closes this window.
                try
                {
                    m_ProgressDialog.Close();
                }
                catch (Exception)
                {
                    //Do nothing
                }
                finally
                {
                    m_bImportFlag = true;
                    this.Close();
                }
                
                
            }
        }

        #region WaitDialog
        /// <summary>
        /// The wait dialog is modeless, so the constructor keeps going; this window is disabled and
        /// shows a wait cursor until CloseWaitDialog runs.
        /// </summary>
        private void PopupWaitDialog(string title, string message)
        {
            waitDialog = new Toolbox.Dialog();
            waitDialog.Style = (Style)System.Windows.Application.Current.Resources["DialogWindowStyle"];
            waitDialog.SizeToContent = System.Windows.SizeToContent.Width;
            waitDialog.Height = 100;
            waitDialog.MinWidth = 230;

            TextBlock textblock = new TextBlock();

            waitDialog.Title = title;
            textblock.Text = message;
            textblock.Margin = new Thickness(20);
            waitDialog.Content = textblock;

            this.IsEnabled = false;
            waitDialog.WindowStartupLocation = WindowStartupLocation.CenterScreen;
            this.Cursor = System.Windows.Input.Cursors.Wait;
            waitDialog.Cursor = System.Windows.Input.Cursors.Wait;
            waitDialog.Loaded += waitDialog_Loaded;
            waitDialog.Show();
        }

        /// <summary>
        /// Looks up the element named gridPathClose in this window's template, with the wait dialog
        /// as templated parent, and collapses it if found, so the user cannot close the wait
        /// dialog.
        /// </summary>
        void waitDialog_Loaded(object sender, RoutedEventArgs e)
        {
            //hide (CLOSE) button on wait dialog
            Grid c = this.Template.FindName("gridPathClose", sender as Dialog) as Grid;
            if (c != null)
                c.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Undoes what PopupWaitDialog set: re-enables the window, restores both cursors and closes
        /// the wait dialog.
        /// </summary>
        private void CloseWaitDialog()
        {
            this.IsEnabled = true;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
            waitDialog.Cursor = System.Windows.Input.Cursors.Arrow;
            waitDialog.Close();
        }
        #endregion


        /// <summary>
        /// ContentRendered fires after this window has first been drawn, so the wait dialog stays
        /// up until the loaded window is visible.
        /// </summary>
        private void ImportCameraWin_ContentRendered(object sender, EventArgs e)
        {
            //close wait window
            CloseWaitDialog();  
        }
    }
}
