/*
 * Presents a list of export options, each backed by an add-on control loaded at runtime from an
 * assembly path the engine reports, and forwards the host's save queries to whichever option is
 * selected. The constructor creates the engine object. On Loaded, a 10 ms dispatcher timer fires
 * twice: the first tick runs InitEngine to enumerate, filter and create the add-ons, and the
 * second refreshes their settings, size estimates, aspect messages and disabled rows.
 * m_OptionsList and the row collection are filled in step, so one index addresses the same option
 * in both. Every call into an add-on goes through reflection by method name. Free disk space on
 * the output folder's root comes from kernel32 and is used for display and for the pre-save check.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Collections;
using System.IO;
using System.Globalization;
using System.Threading;
using System.Diagnostics;
using System.Reflection;
using System.Collections.ObjectModel;
using System.Windows.Threading;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;


using Toolbox;
using AddonManagerLib;
using ExportMobileTab = ExportHDFormatsTabDll.ExportHDTab;

namespace ExportMobileTabDll
{
    /// <summary>
    /// Row collection for the option list; InitEngine takes the instance from the control's
    /// resources and adds one row per created add-on.
    /// </summary>
    public class ExportMobileTabList : ObservableCollection<ExportMobileTab> { }

	/// <summary>
	/// Interaction logic for ShareMobileTab.xaml
	/// </summary>

	public partial class ShareMobileTab : AddonUserControl
	{
        /// <summary>
        /// Engine object created in the constructor; it supplies add-on count, titles, ids,
        /// descriptions, sizes and UI paths, and checks folder access.
        /// </summary>
        private MVExportMobileTab m_ExportMobileTab;
        private ExportMobileTabList m_ExportMobileTabList;
        /// <summary>
        /// Engine index n of each accepted add-on, appended in the same order as m_OptionsList.
        /// </summary>
        private ArrayList m_arAddonsIndex = new ArrayList();
        /// <summary>
        /// Add-on controls created by reflection; element i belongs to row i of
        /// m_ExportMobileTabList and to list box index i.
        /// </summary>
        private ArrayList m_OptionsList;
        private int m_nSelectedOption;
        private float m_fTotalTalmedorDur;
        private int m_nAspectRatioType;
        /// <summary>
        /// Feature bitmasks from the host: when m_uAllowList is zero the block masks apply,
        /// otherwise the allow masks; the "2" masks are used for add-ons whose first id is
        /// 0x80000000.
        /// </summary>
        private uint m_uBlockList;
        private uint m_uBlockList2;
        private uint m_uAllowList;
        private uint m_uAllowList2;
        /// <summary>
        /// Set after InitEngine has run in the first timer tick; setters check it so they push
        /// values to add-ons only once the add-ons exist.
        /// </summary>
        private bool m_bOptionsLoaded;
        private NumberFormatInfo m_NumberFormatInfo;
        /// <summary>
        /// Ticks twice after Loaded: once to create the add-ons, once to refresh them.
        /// </summary>
        private DispatcherTimer m_timer = new DispatcherTimer();
        /// <summary>
        /// Result of the engine's CUDA check; zero collapses the CUDA panel.
        /// </summary>
        private uint m_uCuda;
        /// <summary>
        /// Stays true unless SetLongestTalmedorInfo is called; InitEngine hands it to each add-on's
        /// SetOldApp, so it must be set before the first tick.
        /// </summary>
        private bool _bOldApp = true;
        private string m_sProductName = "talmedor Reveal";
       
        public void SetResourcesCulture(CultureInfo ci)
        {
            Properties.Resources.Culture = ci;
        }

        public void IsTabClass()
        {
        }

        public void SetProductName(string sName)
        {
            m_sProductName = sName;
        }

        public void GetAddonFlag(out uint lFlag)
        {
            m_ExportMobileTab.GetAddonFlag(out lFlag);
        }

        /// <summary>
        /// The only effect is clearing _bOldApp; add-ons created before this call do not receive
        /// the change.
        /// </summary>
        public void SetLongestTalmedorInfo(float fDur)
        {
            _bOldApp = false;      
        }

        public void SetBlockFeatureList(uint uBlock)
        {
            m_uBlockList = uBlock;
        }

        public void SetBlockFeatureList2(uint uBlock2)
        {
            m_uBlockList2 = uBlock2;
        }

        public void SetAllowFeatureList(uint uAllow)
        {
            m_uAllowList = uAllow;
        }

        public void SetAllowFeatureList2(uint uAllow2)
        {
            m_uAllowList2 = uAllow2;
        }

        /// <summary>
        /// Only the total duration is kept; UpdateEstSize pushes it to every add-on on the next
        /// refresh (second tick or a SettingsUpdated event).
        /// </summary>
        public void SetTotalTalmedorInfo(float fDur, int nTalmedorCount, ArrayList sFirstMvName)
        {
            m_fTotalTalmedorDur = fDur;
        }

        /// <summary>
        /// Before the options are loaded the value is just stored and reaches the add-ons during
        /// the second timer tick.
        /// </summary>
        public void SetTalmedorAspectInfo(int nARInfo)
        {
            m_nAspectRatioType = nARInfo;
            if (m_bOptionsLoaded == true)
            {
                UpdateAspectRatioMessage();
                UpdateEstSize();
            }
        }

        /// <summary>
        /// Checks run in order and stop at the first failure with a message: a selection exists,
        /// options are loaded, the index is in range, a disabled MOV/3GP/MP4 row is refused, the
        /// output folder exists or can be created, the estimate fits in free space, and finally the
        /// add-on's own check decides. An add-on without CheckBeforeStartSave makes this return
        /// false with no message.
        /// </summary>
        public bool CheckBeforeStartSave()
        {
            m_nSelectedOption = listboxExportMobile.SelectedIndex;
            if (m_nSelectedOption < 0)
            {
                MessageBox.Show(Properties.Resources.ExportMobileTabDllNoSaveOptSelMsg, m_sProductName);
                return false;
            }

            if (m_OptionsList == null)
            {
                MessageBox.Show(Properties.Resources.ExportMobileTabDllNoSaveOptMsg, m_sProductName);
                return false;
            }

            int nCount = m_OptionsList.Count;
            if (m_nSelectedOption >= nCount)
            {
                MessageBox.Show(Properties.Resources.ExportMobileTabDllSaveOptSelInvalidMsg, m_sProductName);
                return false;
            }

            // The add-on comes from m_OptionsList and the row from SelectedItem; both use the same
            // index because the lists are filled together.
            object o = m_OptionsList[m_nSelectedOption];
            ExportMobileTab ExportMobileTabOption = (ExportMobileTab)listboxExportMobile.SelectedItem;
            // A disabled row blocks saving only for these three formats; a disabled row with any
            // other format passes this check.
            if (!ExportMobileTabOption.Enable)
            {
                if ((ExportMobileTabOption.Format == "MOV") || (ExportMobileTabOption.Format == "3GP") || (ExportMobileTabOption.Format == "MP4"))
                {
                    MessageBox.Show(Properties.Resources.ExportMobileTabMOVNotSupportedMessage, m_sProductName);
                    return false;
                }
            }

            // The folder is created before the space query so the save can write into it; any
            // SystemException from creation aborts with a message.
            if (!Directory.Exists(txtOutputPath.Text))
            {
                try
                {
                    Directory.CreateDirectory(txtOutputPath.Text);
                }
                catch (System.SystemException)
                {
                    MessageBox.Show("Failed to create directory", m_sProductName);
                    return false;
                }
            }

            Type t = o.GetType();
            MethodInfo mi = t.GetMethod("GetEstimateTalmedorSize");
            if (mi != null)
            {
                double d = 0.0;
                // The add-on's estimate is in bytes. Example: an estimate of 314572800 bytes with
                // 209715200 bytes free gives a shortfall of 104857600, which ShowMessageBox
                // reports as "100.0MB".
                object ret = mi.Invoke(o, null);
                d = Convert.ToDouble(ret);
                string sRoot = Path.GetPathRoot(txtOutputPath.Text);
                ulong nFreeBytesAvailable;
                ulong nTotalNumberOfBytes;
                ulong nTotalNumberOfFreeBytes;
                // Uses the bytes available to the calling user on the root of the output path, not
                // the disk's total free bytes.
                GetDiskFreeSpaceEx(sRoot, out nFreeBytesAvailable,
                                    out nTotalNumberOfBytes,
                                    out nTotalNumberOfFreeBytes);
                if (nFreeBytesAvailable < d)
                {
                    ShowMessageBox((ulong)d - nFreeBytesAvailable);
                    return false;
                }
            }

            // After all local checks pass, the selected add-on has the final say.
            MethodInfo mi2 = t.GetMethod("CheckBeforeStartSave");
            if (mi2 != null)
            {
                return Convert.ToBoolean(mi2.Invoke(o, null));
            }
            else
                return false;
        }

        /// <summary>
        /// Same three selection guards as CheckBeforeStartSave; every failure yields an empty path.
        /// </summary>
        public void GetSaveSettingsFile(out string sPath)
        {
            m_nSelectedOption = listboxExportMobile.SelectedIndex;
            if (m_nSelectedOption < 0)
            {
                MessageBox.Show(Properties.Resources.ExportMobileTabDllNoSaveOptSelMsg, m_sProductName);
                sPath = "";
                return;
            }

            if (m_OptionsList == null)
            {
                MessageBox.Show(Properties.Resources.ExportMobileTabDllNoSaveOptMsg, m_sProductName);
                sPath = "";
                return;
            }

            int nCount = m_OptionsList.Count;
            if (m_nSelectedOption >= nCount)
            {
                MessageBox.Show(Properties.Resources.ExportMobileTabDllSaveOptSelInvalidMsg, m_sProductName);
                sPath = "";
                return;
            }

            object o = m_OptionsList[m_nSelectedOption];

            Type t = o.GetType();
            MethodInfo mi = t.GetMethod("GetSaveSettingsFile");
            if (mi != null)
            {
                // The add-on's method takes one out or ref parameter; Invoke writes its value back
                // into objs[0], which is read afterwards.
                object[] objs = new object[1];
                mi.Invoke(o, objs);
                sPath = objs[0].ToString();                
            }
            else
                sPath = "";
        }

        /// <summary>
        /// Same guards as GetSaveSettingsFile; the result is the add-on's return value as a string,
        /// or empty when it lacks the method.
        /// </summary>
        public void GetSaveExtension(out string sExtension)
        {
            m_nSelectedOption = listboxExportMobile.SelectedIndex;
            if (m_nSelectedOption < 0)
            {
                MessageBox.Show(Properties.Resources.ExportMobileTabDllNoSaveOptSelMsg, m_sProductName);
                sExtension = "";
                return;
            }

            if (m_OptionsList == null)
            {
                MessageBox.Show(Properties.Resources.ExportMobileTabDllNoSaveOptMsg, m_sProductName);
                sExtension = "";
                return;
            }

            int nCount = m_OptionsList.Count;
            if (m_nSelectedOption >= nCount)
            {
                MessageBox.Show(Properties.Resources.ExportMobileTabDllSaveOptSelInvalidMsg, m_sProductName);
                sExtension = "";
                return;
            }

            object o = m_OptionsList[m_nSelectedOption];

            Type t = o.GetType();
            MethodInfo mi = t.GetMethod("GetSaveExtension");
            if (mi != null)
            {
                object ret = mi.Invoke(o, null);
                sExtension = ret.ToString();
            }
            else
                sExtension = "";         
        }

        /// <summary>
        /// Same guard pattern; the add-on returns the writer identifier as a string.
        /// </summary>
        public void GetWriterCLSID(out string sWriterCLSID)
        {
            m_nSelectedOption = listboxExportMobile.SelectedIndex;
            if (m_nSelectedOption < 0)
            {
                MessageBox.Show(Properties.Resources.ExportMobileTabDllNoSaveOptSelMsg, m_sProductName);
                sWriterCLSID = "";
                return;
            }

            if (m_OptionsList == null)
            {
                MessageBox.Show(Properties.Resources.ExportMobileTabDllNoSaveOptMsg, m_sProductName);
                sWriterCLSID = "";
                return;
            }

            int nCount = m_OptionsList.Count;
            if (m_nSelectedOption >= nCount)
            {
                MessageBox.Show(Properties.Resources.ExportMobileTabDllSaveOptSelInvalidMsg, m_sProductName);
                sWriterCLSID = "";
                return;
            }

            object o = m_OptionsList[m_nSelectedOption];

            Type t = o.GetType();
            MethodInfo mi = t.GetMethod("GetWriterCLSID");
            if (mi != null)
            {
                object ret = mi.Invoke(o, null);
                sWriterCLSID = ret.ToString();
            }
            else
                sWriterCLSID = "";         
        }

        /// <summary>
        /// Refreshes free space directly, because the TextChanged handler refreshes only once
        /// options exist and the folder exists.
        /// </summary>
        public void SetSaveFolder(string sSaveFolder)
        {
            txtOutputPath.Text = sSaveFolder;
            UpdateFreeDiscSpace();
        }

        /// <summary>
        /// The archive flag is returned as true in every case.
        /// </summary>
        public void GetSaveFolder(out string sSaveFolder, out bool bAchive)
        {
            sSaveFolder = txtOutputPath.Text;
            bAchive = true;
        }

        /// <summary>
        /// m_uCuda is still zero here, so HideCudaControls collapses the CUDA panel until
        /// InitEngine has run the real check.
        /// </summary>
        public ShareMobileTab()
        {
            this.InitializeComponent();          
            m_ExportMobileTab = new MVExportMobileTabClass();

			HideCudaControls();
        }

        /// <summary>
        /// Initialization is deferred to the timer rather than done in Loaded itself.
        /// </summary>
        private void ShareMobileTab_Loaded(object sender, RoutedEventArgs e)
        {
            m_timer.Tick += new EventHandler(UpdateTimer);
            m_timer.Interval = new TimeSpan(0, 0, 0, 0, 10);
            m_timer.Start();
        }

        private void UpdateTimer(object sender, EventArgs e)
        {
            // Stopping first makes each tick run once; the first branch restarts the timer for the
            // second pass.
            m_timer.Stop();
            if (m_bOptionsLoaded == true)
            {
                Cursor = Cursors.Wait;
                UpdateOptionUIs();
                UpdateEstSize();
                UpdateAspectRatioMessage();
                // The rows' containers exist by this second tick.
                UpdateDisableOptions();
                Cursor = Cursors.Arrow;
            }
            else
            {
                // This waits until after Loaded, so the host has had a chance to call the
                // Set*FeatureList and SetLongestTalmedorInfo setters before the add-ons are filtered
                // and created.
                InitEngine();               
                m_bOptionsLoaded = true;
                m_timer.Start();
            }
        }

        private void InitEngine()
        {
            // Used by GetSpaceAmtStr to format whole megabytes.
            m_NumberFormatInfo = new NumberFormatInfo();
            m_NumberFormatInfo.NumberDecimalDigits = 2;

            m_ExportMobileTab.Init();
            // Passes the three-letter Windows language name of the UI culture, for example "ENU".
            m_ExportMobileTab.SetLanguage(Thread.CurrentThread.CurrentUICulture.ThreeLetterWindowsLanguageName);
			// After the check, a nonzero result hides the panel while keeping its layout space,
			// and a zero result collapses it.
			m_ExportMobileTab.CheckCuda(out m_uCuda);
			HideCudaControls();
            m_OptionsList = new ArrayList();
            uint nCount=0;
            m_ExportMobileTab.GetAddonCount(out nCount);
            m_ExportMobileTabList = (ExportMobileTabList)this.Resources["ExportMobileTabList"];
            uint n;
            // Counts disabled add-ons that passed the filter and becomes the default selection.
            // Example: if only the first accepted add-on is disabled, it ends at 1 and the second
            // row is selected.
            int nDefIndex=0;
            for (n = 0; n < nCount; n++)
            {
                string sTitle = "";
                string sDesc = "";
                string sUIPath = "";
                bool bEnabled = false;
                
                m_ExportMobileTab.GetAddonTitleAt(n, out sTitle);
                uint uId;
                // A failing id query is treated as 0, which matches no mask bit: in block mode the
                // add-on is kept, in allow mode it is skipped.
                try
                {
                    m_ExportMobileTab.GetAddonIdAt(n, out uId);
                }
                catch (System.SystemException)
                {
                    uId = 0;
                }

                uint uId2;
                try
                {
                     m_ExportMobileTab.GetAddonId2At(n, out uId2);
                }
                catch (System.SystemException)
                {
                    uId2 = 0;
                }

                // Example in block mode: block mask 0x4 skips an add-on with id 0x4 and keeps one
                // with id 0x2. In allow mode with mask 0x6, an add-on with id 0x1 is skipped.
                if (m_uAllowList == 0) // allow all except block list
                {
                    if (uId == 0x80000000) // 64 bits
                    {
                        if ((m_uBlockList2 & uId2) != 0)
                            continue;
                    }
                    else if ((m_uBlockList & uId) != 0)
                            continue;   
                }
                else
                {
                    if (uId == 0x80000000) // 64 bits
                    {
                        if ((m_uAllowList2 & uId2) == 0)
                            continue;
                    }
                    else if ((m_uAllowList & uId) == 0)
                        continue;    
                }


                m_ExportMobileTab.GetAddonDescriptAt(n, out sDesc);
                m_ExportMobileTab.IsAddonEnabled(n, out bEnabled);
                if (!bEnabled)
                    nDefIndex = nDefIndex + 1;

                // Engine estimate in bytes, shown as the row's initial size in MB.
                float fSizeByte = 0;
                m_ExportMobileTab.GetTalmedorEstSize(n, out fSizeByte);                        

                m_ExportMobileTab.GetAddonUIPathAt(n, out sUIPath);
                
                // The add-on UI assembly is loaded from the engine's path, and the first exported
                // type exposing IsMobileAddon is used; if none does, the add-on gets no row and no
                // option entry.
                Assembly addonAssembly = Assembly.LoadFrom(sUIPath);
                Type[] types = addonAssembly.GetExportedTypes();
                // i stays 0, so GetLength(0) is the number of exported types and j walks them all.
                for (int i=0, j=0; j<types.GetLength(i); j++)
                {
                    MethodInfo mi2 = types[j].GetMethod("IsMobileAddon");
                    if (mi2 != null)
                    {
                        // Created by full type name; the cast to AddonUserControl below requires
                        // the type to derive from it.
                        object o = addonAssembly.CreateInstance(types[j].ToString());
                        MethodInfo mi1 = types[j].GetMethod("SetResourcesCulture");
                        if (mi1 != null)
                        {
                            // Gives the add-on the same resource culture as this tab so its
                            // strings match.
                            object[] objs1 = new object[1];
                            objs1[0] = Properties.Resources.Culture;
                            mi1.Invoke(o, objs1);
                        }

                        MethodInfo mi3 = types[j].GetMethod("SetOldApp");
                        if (mi3 != null)
                        {
                            object[] objs1 = new object[1];
                            objs1[0] = _bOldApp;
                            mi3.Invoke(o, objs1);
                        }
                        
                        // Option, row and engine index are appended together here, which keeps the
                        // three lists aligned by index.
                        m_OptionsList.Add(o);
                        AddonUserControl ctrl = (AddonUserControl)o;
                        ctrl.SettingsUpdated += new System.EventHandler(usrCtrl_SettingsUpdated);
                        // Bytes to MB with two decimals: 5242880 bytes becomes "5.00".
                        double fSizeMB = fSizeByte / 1048576;
                        NumberFormatInfo numformat = new NumberFormatInfo();
                        numformat.NumberDecimalDigits = 2;
                        string sEstSizeMB = fSizeMB.ToString("f", numformat);
                        m_ExportMobileTabList.Add(new ExportMobileTab(sTitle, sDesc, sEstSizeMB, bEnabled, ctrl));
                        m_arAddonsIndex.Add(n);
                        break;
                    }
                }
            }
            // Selects the default row only when at least one option was added.
            if (listboxExportMobile.Items.Count > 0)
            {
                listboxExportMobile.SelectedIndex = nDefIndex;
                m_nSelectedOption = listboxExportMobile.SelectedIndex;
            }
        }
		
		/// <summary>
		/// Shows the CUDA panel with the checkbox checked and enabled when CUDA was detected;
		/// otherwise collapses it.
		/// </summary>
		void ShowCudaControls()
		{
			if (m_uCuda == 0)
				CudaPanel.Visibility = Visibility.Collapsed;
			else
			{
				CudaPanel.Visibility = Visibility.Visible;
				ChkCuda.IsChecked = true;
				ChkCuda.IsEnabled = true;
				txtCuda.Text= Properties.Resources.ShareTabCudaLabel;
			}
		}
		
		/// <summary>
		/// Hidden keeps the panel's layout space when CUDA exists; Collapsed removes it when it
		/// does not.
		/// </summary>
		void HideCudaControls()
		{
			if (m_uCuda == 0)
				CudaPanel.Visibility = Visibility.Collapsed;
			else
			{
				CudaPanel.Visibility = Visibility.Hidden;
			}		
		}
		
		
        
        /// <summary>
        /// Opens a fixed web address through the shell, so the default browser handles it.
        /// </summary>
        private void btnImgLogo_Click(object sender, RoutedEventArgs e)
        {
            Process hypeControlsApp = new Process();

            ProcessStartInfo hypeControlsAppStartInfo = new ProcessStartInfo();
            hypeControlsAppStartInfo.FileName = "http://www.vendor.example/campaign/1919";
            hypeControlsAppStartInfo.UseShellExecute = true;
            hypeControlsAppStartInfo.Verb = "open";
            hypeControlsAppStartInfo.CreateNoWindow = false;
            hypeControlsApp.StartInfo = hypeControlsAppStartInfo;
            hypeControlsApp.Start();
        }
		
		

        #region "Update Tab UI to Engine"

        /// <summary>
        /// Any add-on's settings change re-estimates the sizes of all rows.
        /// </summary>
        private void usrCtrl_SettingsUpdated(object sender, EventArgs e)
        {
            UpdateEstSize();
        }

        /// <summary>
        /// Only disables rows whose option reports not enabled; no row is re-enabled here.
        /// </summary>
        private void UpdateDisableOptions()
        {
            for (int i = 0; i < listboxExportMobile.Items.Count; ++i)
            {
                ExportMobileTab option = (ExportMobileTab)listboxExportMobile.Items[i];
                if (!option.Enable)
                {
                    ListBoxItem lbItem = (ListBoxItem)listboxExportMobile.ItemContainerGenerator.ContainerFromIndex(i);
                    lbItem.IsEnabled = false;
                }
            }            
        }

        private void UpdateOptionUIs()
        {
            if (m_OptionsList != null)
            {
                int nCount = m_OptionsList.Count;
                int i = 0;
                for (i = 0; i < nCount; i++)
                {
                    UpdateOptionUI(i);
                }
            }
        }

        /// <summary>
        /// Calls the add-on's InitSettings when present; add-ons without it are left as they are.
        /// </summary>
        private void UpdateOptionUI(int i)
        {
            object o = m_OptionsList[i];
            Type t = o.GetType();
            MethodInfo mi = t.GetMethod("InitSettings");
            if (mi != null)
            {
                mi.Invoke(o, null);
            }
        }

        /// <summary>
        /// Pushes the current total duration to each add-on before asking for its estimate, so the
        /// shown size reflects it; row i is updated from option i.
        /// </summary>
        private void UpdateEstSize()
        {
            if (m_OptionsList != null)
            {
                int nCount = m_OptionsList.Count;
                int i = 0;
                for (i = 0; i < nCount; i++)
                {
                    object o = m_OptionsList[i];
                    Type t = o.GetType();
                    MethodInfo mi1 = t.GetMethod("SetTotalTalmedorDuration");
                    if (mi1 != null)
                    {
                        object[] objs1 = new object[1];
                        objs1[0] = m_fTotalTalmedorDur;
                        mi1.Invoke(o, objs1);
                    }

                    MethodInfo mi = t.GetMethod("GetEstimateTalmedorSize");
                    if (mi != null)
                    {
                        object ret = mi.Invoke(o, null);
                        double d = Convert.ToDouble(ret);
                        // Bytes to MB with two decimals: 1572864 becomes "1.50".
                        d = d / 1048576;
                        NumberFormatInfo numformat = new NumberFormatInfo();
                        numformat.NumberDecimalDigits = 2;
                        string sSize = d.ToString("f", numformat);
                        m_ExportMobileTabList[i].TalmedorSize = sSize;
                    }
                }
            }
        }

        /// <summary>
        /// Forwards the stored aspect ratio value to every add-on that exposes
        /// SetTalmedorAspectInfo.
        /// </summary>
        private void UpdateAspectRatioMessage()
        {
            if (m_OptionsList != null)
            {
                int nCount = m_OptionsList.Count;
                int i = 0;
                for (i = 0; i < nCount; i++)
                {
                    object o = m_OptionsList[i];
                    Type t = o.GetType();
                    MethodInfo mi1 = t.GetMethod("SetTalmedorAspectInfo");
                    if (mi1 != null)
                    {
                        object[] objs1 = new object[1];
                        objs1[0] = m_nAspectRatioType;
                        mi1.Invoke(o, objs1);
                    }
                }
            }
        }

        #endregion

        #region "browse output directory handlers"
        /// <summary>
        /// The folder picker starts at the current path when it exists, and a chosen folder is
        /// accepted only if the engine reports it usable.
        /// </summary>
        private void btnBrowse_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.FolderBrowserDialog dlg = new System.Windows.Forms.FolderBrowserDialog();
            dlg.ShowNewFolderButton = true;
            dlg.Description = Properties.Resources.ExportMobileTabDllDestFolderInvalidMsg;

            if (Directory.Exists(txtOutputPath.Text))
            {
                dlg.SelectedPath = txtOutputPath.Text;
            }

            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                bool bAccessible;
                m_ExportMobileTab.CheckFolderUsable(dlg.SelectedPath, out bAccessible);
                if (bAccessible)
                {
                    txtOutputPath.Text = dlg.SelectedPath;
                }
                else
                {
                    // The access-denied message is shown only when an enclosing Dialog is found to
                    // own it.
                    Dialog d = VisualTreeWalker.FindVisualParent<Dialog>(this);
                    if (d != null)
                    {
                        MessageBox.Show(d, Properties.Resources.ExportMobileFolderAccessDeniedMsg, m_sProductName);
                    }
                }
            }
        }

        /// <summary>
        /// Runs only after options are loaded; a typed path that does not exist yet leaves the
        /// free-space text unchanged.
        /// </summary>
        private void txtOutputPath_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (m_OptionsList != null && m_OptionsList.Count > 0)
            {
                string sOutPath = txtOutputPath.Text;
                if (Directory.Exists(sOutPath))
                {
                    UpdateFreeDiscSpace();
                }
            }
        }
        #endregion

        #region "Disk Space Funcitons"
        /// <summary>
        /// With CharSet.Auto the platform picks the Unicode variant of the kernel32 function.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("kernel32", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        static extern int GetDiskFreeSpaceEx(
            string lpDirectoryName,                 // directory name
            out ulong lpFreeBytesAvailable,    // bytes available to caller
            out ulong lpTotalNumberOfBytes,    // bytes on disk
            out ulong lpTotalNumberOfFreeBytes // free bytes on disk
            );

        /// <summary>
        /// uSpace is the shortfall in bytes; 52428800 becomes "50.0MB", inserted into the localized
        /// message.
        /// </summary>
        public void ShowMessageBox(ulong uSpace)
        {
            double d = (double)uSpace / 1048576;
            string sSpaceBytes = String.Format("{0:0.0}", d) + "MB";
            MessageBox.Show(Properties.Resources.NotEnoughFreeSpaceStrFormat(sSpaceBytes), m_sProductName);
        }

        /// <summary>
        /// Shows the bytes available to the calling user on the output path's root.
        /// </summary>
        private void UpdateFreeDiscSpace()
        {
            string sRoot = Path.GetPathRoot(txtOutputPath.Text);
            ulong nFreeBytesAvailable;
            ulong nTotalNumberOfBytes;
            ulong nTotalNumberOfFreeBytes;
            GetDiskFreeSpaceEx(sRoot, out nFreeBytesAvailable,
                                out nTotalNumberOfBytes,
                                out nTotalNumberOfFreeBytes);

            tbkAvailableSpace.Text = Properties.Resources.ExportMobileTabDllTotalSpaceText + GetSpaceAmtStr(nFreeBytesAvailable);
        }

        /// <summary>
        /// Example: 1610612736 bytes is at least 1 GiB and gives "1.5" plus the GB suffix;
        /// 524288000 gives "500" plus the MB suffix; anything under 1 MiB gives "0 " plus the MB
        /// suffix.
        /// </summary>
        private string GetSpaceAmtStr(ulong nMediaCapacity)
        {
            if (nMediaCapacity >= 1073741824)
            {
                double d = nMediaCapacity / 1073741824.0;
                string s = String.Format("{0:0.0}", d);
                s = s + Properties.Resources.ExportMobileTabDllTotalTextGB;
                return s;
            }
            else if (nMediaCapacity >= 1048576)
            {
                // Integer division truncates, so 1.9 MiB shows as 1.
                int n = Convert.ToInt32(nMediaCapacity / 1048576);
                String s = n.ToString(m_NumberFormatInfo);
                s = s + Properties.Resources.ExportMobileTabDllTotalTextMB;
                return s;
            }

            return "0 " + Properties.Resources.ExportMobileTabDllTotalTextMB;
        }

        #endregion

        #region "get save settings"
        /// <summary>
        /// Fixed key the host uses to look up this tab's feature limit.
        /// </summary>
        public string GetFeatureLimitName()
        {
            return "MobileAddOnLimit";
        }

        #endregion
    }
}
