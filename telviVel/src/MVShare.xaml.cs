/*
 * Runs a dialog that lists the engine's batch projects. The user can select, rename, reorder and
 * delete them, and the chosen ones go to a saving window and to an add-on tab object loaded from a
 * DLL. LoadTab creates the add-on and keeps it in _objAddon, and the code reaches it only through
 * reflection by method name, so a method the add-on lacks is skipped without error. EnumMvList
 * fills the shared _mvShareList. UpdateMvList pushes titles, the output folder and selection flags
 * back to the engine, and SetTalmedorSourceInfoToAddon sends the add-on a summary of the selected
 * items. A save runs the duplicate-name check, then GetSaveSettingsFromTab, UpdateMvList and
 * GetSavingIndex, then the saving window, and finally cleanup or export depending on
 * IsSavingSuccessful.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Shapes;
using System.Windows.Interop;
using System.Windows.Markup; 
using System.Windows.Threading;
using System.IO;
using System.Reflection;
using System.Windows.Media.Animation;

using mvAppSDKLib;
using System.Collections.Specialized;
using Toolbox;
using Microsoft.Win32;
using telviVel.Properties;

namespace telviVel
{
    /// <summary>
    /// Interaction logic for MVShare.xaml
    /// </summary>
    public partial class MVShare : Dialog
    {
        /// <summary>
        /// Windows device-change message number; WndProc forwards only this message to the add-on's
        /// WindowMessageProc.
        /// </summary>
        private const int WM_DEVICECHANGE = 0x0219;
        /// <summary>
        /// Characters that tbxTitle_TextChanged strips from titles, because a title becomes part of
        /// the output file name in UpdateMvList; the same string is shown to the user in the error
        /// message.
        /// </summary>
        private const string restrictedStr = "\\/:*?\"<>|";
        /// <summary>
        /// If this marker file exists, btnSave_Click skips the normal save and lets the user pick
        /// existing MPEG files to export through the add-on.
        /// </summary>
        private const string BURN_DIRECTMPEG = @"C:\talmedorDebug\burn_directmpeg2.txt";
        /// <summary>
        /// If this marker file exists, btnSave_Click only calls the add-on's StartExporting;
        /// BURN_DIRECTMPEG is checked first, so it wins when both files exist.
        /// </summary>
        private const string BURN_FROMHDD = @"C:\talmedorDebug\burn_fromhdd.txt";

        /// <summary>
        /// Application-wide list fetched from the resources in Loaded; its items are looked up with
        /// ContainerFromItem on listboxSaveList, so the list box shows these same objects.
        /// </summary>
        private talmedorShareList _mvShareList;
        /// <summary>
        /// DLL path given by SetTabDllPath; LoadTab and each public query method below load the
        /// assembly from it again.
        /// </summary>
        private string _tabDllPath;
        /// <summary>
        /// Output folder reported by the add-on's GetSaveFolder; it stays empty until a save reads
        /// the settings, and UpdateMvList writes it into every engine record.
        /// </summary>
        String _outputPath = "";
        /// <summary>
        /// Add-on instance created by LoadTab and shown in contentpresenterExportAddons; null until
        /// a tab is loaded, which is why the private helpers check it before each reflective call.
        /// </summary>
        private Object _objAddon;
        /// <summary>
        /// Static, so the single/multiple mode chosen with btnBurnMultiTalmedor carries over to
        /// later instances of this dialog in the same process.
        /// </summary>
        private static Boolean _isMultiTalmedor;
        /// <summary>
        /// Bit 0 of the add-on flag: when set, UpdateMvList asks the engine to pass selection to
        /// the tab, and SetTalmedorSourceInfoToAddon sends the add-on the full source file list.
        /// </summary>
        private Boolean _isUpdateSourceToTab;
        /// <summary>
        /// Bit 1 of the add-on flag: when set, a successful save is followed by StartExporting.
        /// </summary>
        private Boolean _isExportAfterSave;
        /// <summary>
        /// Written through the public IsSavingSuccessful property; btnSave_Click reads it after the
        /// saving window closes to choose between cleanup and export.
        /// </summary>
        private Boolean _isSavingSuccessful;
        /// <summary>
        /// Window source used to hook WndProc in Loaded and unhook it in Unloaded.
        /// </summary>
        private HwndSource _hwndSource;
        /// <summary>
        /// Cached IsBurnerAddon result; it picks burn or share wording for the mode button and sets
        /// the engine's IsForBurn while saving.
        /// </summary>
        private bool m_bIsBurnerAddon;
        /// <summary>
        /// Becomes true only at the end of Loaded, so collection changes raised while the list is
        /// first filled do not run the toggle and add-on update early.
        /// </summary>
        private bool m_bMVShareLoaded;
        /// <summary>
        /// Debounce timer: UpdateSelectStatus restarts it, so a burst of selection or title changes
        /// leads to one add-on refresh 100 ms after the last change.
        /// </summary>
        private DispatcherTimer m_updateAddonTimer = new DispatcherTimer();
        /// <summary>
        /// Built by GetSavingIndex: the first N slots hold list indexes of the items to save, where
        /// N is its return value; later slots stay zero.
        /// </summary>
        private int[] _savingMvIdxArray;
        /// <summary>
        /// Guard so UpdateTimer does not start a second add-on refresh while one is running.
        /// </summary>
        private bool m_bUpdatingAddon;

        public MVShare()
        {
            this.InitializeComponent();
        }

        #region Events

        /// <summary>
        /// Scales the dialog by the screen DPI against the 96 DPI baseline, so at 144 DPI a
        /// 600-wide dialog becomes 900. It then wires events, fills the list and syncs both the
        /// engine and the add-on.
        /// </summary>
        private void MVShare_Loaded(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("Loading share dialog");//PRQA S 2008,3200
            Point dpi = Utils.GetDPI(this);
            double scaleWidth = dpi.X / 96;
            double scaleHeight = dpi.Y / 96;
            Width = Width * scaleWidth;
            Height = Height * scaleHeight;
            if (App.mvEngine.IsBasicTheme)
            {
                btnBurnMultiTalmedor.Visibility = Visibility.Collapsed;
                btnBack.Content = Properties.Resources.MVGeneralBtnCancel;
            }
            
            // Setup Timer
            SetupTimer();
            // Reads the add-on flags now, because UpdateMvList and SetTalmedorSourceInfoToAddon
            // below depend on _isUpdateSourceToTab.
            GetExportAddonInfo();
            _mvShareList = (talmedorShareList)Application.Current.Resources["talmedorShareList"];

            // Subscribe event
            _mvShareList.CollectionChanged += mvShareList_CollectionChanged;
            // List box containers are generated after layout, and ToggleBurnMultiTalmedor can only
            // show or collapse items whose container exists, so it runs again when generation
            // finishes.
            listboxSaveList.ItemContainerGenerator.StatusChanged += ItemContainerGenerator_StatusChanged;

            // init talmedor list
            EnumMvList();

            // Check talmedor count to see whether to enable multimuvee button
            m_bIsBurnerAddon = IsBurnerAddon();
            // Must come after IsBurnerAddon, whose result picks the button wording here.
            ToggleBurnMultiTalmedor();
            SetTalmedorSourceInfoToAddon();
            string sOemID = "", sVarID = "";
            App.mvEngine.GetOemVarId(out sOemID, out sVarID);
            SetOemVarIdToTab(sOemID, sVarID);
            // First push of titles, output path and selection to the engine; it also enables Save
            // only when something is selected.
            UpdateMvList();
            // The window handle exists only once the window is loaded, so the message hook is
            // added here rather than in the constructor.
            _hwndSource = HwndSource.FromHwnd((new WindowInteropHelper(this)).Handle);
            _hwndSource.AddHook(WndProc);
            // From here on, mvShareList_CollectionChanged reacts to list edits.
            m_bMVShareLoaded = true;
            Utils.MVLOG("- done");
        }
        
        private void MVShare_Unloaded(object sender, RoutedEventArgs e)
        {
            // Pushes the final titles and selection to the engine before the UI selection is
            // cleared.
            UpdateMvList();
            listboxSaveList.SelectedItems.Clear();
            // Outside the netbook and basic themes, the owner window moves to where the dialog was
            // left.
            if (!App.mvEngine.IsNetbookTheme && !App.mvEngine.IsBasicTheme)
            {
                Owner.Left = Left;
                Owner.Top = Top;
            }
            Utils.MVLOG("Unloading share dialog");
            // Undoes each subscription made in Loaded, so the shared list does not keep calling
            // into this closed dialog.
            _mvShareList.CollectionChanged -= mvShareList_CollectionChanged;
            listboxSaveList.ItemContainerGenerator.StatusChanged -= ItemContainerGenerator_StatusChanged;
            _hwndSource.RemoveHook(WndProc);
            Utils.MVLOG("- done");
        }

        /// <summary>
        /// Enum the muvees before initmuveeShareListBox
        /// </summary>
        private void EnumMvList()
        {
            // Has the engine enumerate its batch projects, then wraps each one in a talmedorShare.
            // Projects whose path is already in the shared list are skipped through CheckDupe, so
            // opening the dialog again adds only new entries.
            App.mvEngine.EnumBatchMuvees(Properties.Resources.MVGeneralNewTalmedor, 0);
            uint nTalmedorCount = App.mvEngine.GetBatchMuveeCount();
            talmedorShare curTalmedorInfo = new talmedorShare();
            for (int i = 0; i < (int)nTalmedorCount; i++)
            {
                String sTitle = "";
                int nDur = 0;
                String sPrjPath, sOutputPath, sThumbPath, sDateCreate, sStyleInternalName;
                uint uAspectRatio = 0;
                int nRes, nReserve;
                App.mvEngine.GetBatchMuveeInfo(i, out sTitle, out sPrjPath, out sOutputPath, out sThumbPath, out sDateCreate, out sStyleInternalName, out nDur, out uAspectRatio, out nRes, out nReserve);
                talmedorShare talmedor = new talmedorShare();
                talmedor.Title = sTitle;
                talmedor.ProjectPath = sPrjPath;
                talmedor.OutputPath = sOutputPath;
                talmedor.Thumbnail = sThumbPath;
                talmedor.DateCreated = sDateCreate;
                talmedor.StyleUsed = "";
                // Linear search that maps the engine's internal style name to its localized name;
                // StyleUsed stays empty when nothing matches.
                for (int j = 0; j < App.mvEngine.MVStylesList.Count; j++)
                {
                    if (App.mvEngine.MVStylesList[j].InternalName == sStyleInternalName)
                    {
                        talmedor.StyleUsed = App.mvEngine.MVStylesList[j].LocalName;
                        break;
                    }
                }
                // The engine gives whole seconds; for example, 95 becomes a 1:35 duration.
                talmedor.TalmedorDuration = new Duration(TimeSpan.FromSeconds(nDur));
                talmedor.AspectRatio = uAspectRatio;
                // In single mode every new entry starts unselected; in multi mode the flag keeps
                // whatever the new object holds.
                if (!_isMultiTalmedor)
                    talmedor.IsSelected = false;
                // Engine reserve value 1 marks an entry that was already burnt.
                talmedor.IsBurnt = nReserve == 1 ? true : false;
                // Remembers the last entry the engine returned, which becomes the selected one
                // below.
                curTalmedorInfo = talmedor;
                bool exist = _mvShareList.CheckDupe(sPrjPath);
                if (!exist)
                    _mvShareList.Add(talmedor);
            }
            // Single mode selects only that last project in the engine; multi mode tells the
            // engine about every list entry flagged as selected.
            curTalmedorInfo.IsSelected = true;
            if (!_isMultiTalmedor)
            {
                App.mvEngine.SelectBatchMuvee(curTalmedorInfo.ProjectPath, 1,0);
                return;
            }
            foreach (talmedorShare talmedor in _mvShareList)
            {
                if (talmedor.IsSelected)
                {
                    App.mvEngine.SelectBatchMuvee(talmedor.ProjectPath, 1, 0);
                }
            }
        }

        private void SetupTimer()
        {

            // Subscribed each time Loaded runs; a tick only does work after UpdateSelectStatus
            // starts the timer.
            m_updateAddonTimer.Tick += UpdateTimer;
            m_updateAddonTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
        }

        private void UpdateTimer(object sender, EventArgs e)
        {
            // The timer stops itself, so each restart yields one refresh. If a refresh is still
            // running, the timer is left going and tries again on the next tick.
            if (!m_bUpdatingAddon)
            {
                m_updateAddonTimer.Stop();
                m_bUpdatingAddon = true;
                SetTalmedorSourceInfoToAddon();
                m_bUpdatingAddon = false;
            }
        }

        /// <summary>
        /// Sets the mode button and list layout for the current item count and mode.
        /// </summary>
        private void ToggleBurnMultiTalmedor()
        {
            // With more than one item the mode button appears, except in the basic theme; with one
            // or none it is hidden.
            if (_mvShareList.Count > 1)
            {
                if (App.mvEngine.IsBasicTheme)
                {
                    btnBurnMultiTalmedor.Visibility = Visibility.Collapsed;
                }
                else
                {
                    btnBurnMultiTalmedor.Visibility = Visibility.Visible;
                }
                // Multi mode shows every item, uses the full list height and allows reordering,
                // and the button offers going back to the latest item only.
                if (_isMultiTalmedor)
                {
                    if (m_bIsBurnerAddon)
                    {
                        txtBlkBtnBurnMultiTalmedor.Text = Properties.Resources.MVShareBtnBurnLatestTalmedor;
                    }
                    else
                    {
                        txtBlkBtnBurnMultiTalmedor.Text = Properties.Resources.MVShareBtnShareLatestTalmedor;
                    }
                    ShowAllItems();
                    listboxSaveList.UpdateLayout();
                    listboxSaveList.Height = listboxSaveList.MaxHeight;
                    listboxSaveList.CanDragDrop = true;
                }
                else
                {
                    // Single mode shows only the last item and selects it. For example, with three
                    // items, items 0 and 1 are collapsed and unselected and item 2 is visible and
                    // selected.
                    if (m_bIsBurnerAddon)
                    {
                        txtBlkBtnBurnMultiTalmedor.Text = Properties.Resources.MVShareBtnBurnMultiTalmedor;
                    }
                    else
                    {
                        txtBlkBtnBurnMultiTalmedor.Text = Properties.Resources.MVShareBtnShareMultiTalmedor;
                    }
                    HideAllPrevItems();
                    foreach (talmedorShare talmedor in _mvShareList)
                    {
                        // Only the entry at the last index ends up selected.
                        talmedor.IsSelected = _mvShareList.IndexOf(talmedor) == _mvShareList.Count - 1;
                    }
                    listboxSaveList.UpdateLayout();
                    // NaN lets the list box size itself to the one visible item.
                    listboxSaveList.Height = Double.NaN;
                    listboxSaveList.CanDragDrop = false;
                }
                
            }
            else
            {
                btnBurnMultiTalmedor.Visibility = Visibility.Collapsed;
                if (_mvShareList.Count == 1)
                {
                    // select the only item
                    talmedorShare vWinTalmedor = _mvShareList[0];
                    // The container is null before generation; the StatusChanged handler then
                    // calls this method again, and the item gets selected then.
                    DragDropListBoxItem container = (DragDropListBoxItem)listboxSaveList.ItemContainerGenerator.ContainerFromItem(vWinTalmedor);
                    if (container != null)
                    {
                        container.Visibility = Visibility.Visible;
                        vWinTalmedor.IsSelected = true;
                        listboxSaveList.SelectedIndex = 0;
                    }
                }
            }
        }

        /// <summary>
        /// Shows all talmedor items
        /// </summary>
        private void ShowAllItems()
        {
            // Marks each item as being in multi mode and makes every generated container visible;
            // items without a container yet are handled when generation calls
            // ToggleBurnMultiTalmedor again.
            foreach (talmedorShare curTalmedor in _mvShareList)
            {
                curTalmedor.IsMultiTalmedor = true;
                DragDropListBoxItem container = (DragDropListBoxItem)listboxSaveList.ItemContainerGenerator.ContainerFromItem(curTalmedor);
                if (container != null)
                    container.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Hide all previous that are in _mvShareList that is not the last item.
        /// </summary>
        private void HideAllPrevItems()
        {
            // Clears every item's selection and multi flag first, then re-selects and shows only
            // the entry at the last index; every other generated container is collapsed.
            foreach (talmedorShare curTalmedor in _mvShareList)
            {
                curTalmedor.IsMultiTalmedor = false;
                curTalmedor.IsSelected = false;
                DragDropListBoxItem container = (DragDropListBoxItem)listboxSaveList.ItemContainerGenerator.ContainerFromItem(curTalmedor);
                if (container != null)
                {
                    if (_mvShareList.IndexOf(curTalmedor) == _mvShareList.Count - 1)
                    {
                        // set last item to be selected and visible
                        listboxSaveList.SelectedItem = curTalmedor;
                        curTalmedor.IsSelected = true;
                        container.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        container.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        private void UpdateMvList()
        {
            // Each record is written with the same shared output folder, which is the folder from
            // the last GetSaveSettingsFromTab, or empty before any save.
            string sOutputPath = _outputPath;
            int nSelected = 0;
            int nCount = 0;
            
            foreach (talmedorShare talmedor in _mvShareList)
            {
                int nSelect = 0;  // 1 means highlighted
                // Every entry's title and folder go to the engine, selected or not, so renames
                // reach the engine even for unselected items.
                App.mvEngine.ModifyBatchMuveeInfo(talmedor.ProjectPath, talmedor.Title, sOutputPath, 0);
                if (talmedor.IsSelected)
                {
                    nSelect = 1;
                    nCount++;
                    talmedor.OutputPath = sOutputPath;
                    // Only selected items get a local full path. For example, folder "out", title
                    // "Trip" and engine extension ".mp4" give "out\Trip.mp4"; GetSavingIndex and
                    // StartExporting use this path.
                    String fullPath = System.IO.Path.Combine(talmedor.OutputPath, talmedor.Title + App.mvEngine.m_sCurSavingExt);
                    talmedor.FullPath = fullPath;
                }
                // The third argument is 1 only when the add-on asked for selection updates (flag
                // bit 0).
                App.mvEngine.SelectBatchMuvee(talmedor.ProjectPath, nSelect, _isUpdateSourceToTab ? 1 : 0);
            }
            // Save stays disabled while no item is selected.
            if (nCount <= 0)
            {
                btnSave.IsEnabled = false;
            }
            else
            {
                btnSave.IsEnabled = true;
            }
            // Comfirm whether to save into inifile for source selection
            App.mvEngine.ConfirmAllBatchSelection(1);
        }

        public void ClearAndAddMvIntoEngine()
        {
            // Rebuilds the engine's batch list from scratch in the current list order, for example
            // after a deletion, then refreshes the add-on's summary.
            App.mvEngine.ClearBatchMuveeList();
            foreach (talmedorShare talmedor in _mvShareList)
            {
                App.mvEngine.AddMuveeToBatchList(talmedor.ProjectPath);
            }
            SetTalmedorSourceInfoToAddon();
        }

        public void UpdateSelectStatus()
        {
            // The engine update happens at once, but the add-on refresh is deferred; restarting a
            // running timer pushes the refresh back another 100 ms.
            UpdateMvList();
            if (m_updateAddonTimer.IsEnabled)
                m_updateAddonTimer.Stop();
            m_updateAddonTimer.Start();            
        }

        #endregion
        
        #region Events

        private void mvShareList_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Ignored until Loaded finishes; after that, each add or remove re-evaluates the mode
            // button and the add-on summary.
            if (m_bMVShareLoaded)
            {
                ToggleBurnMultiTalmedor();
                SetTalmedorSourceInfoToAddon();
            }
        }

        private void ItemContainerGenerator_StatusChanged(object sender, EventArgs e)
        {
            ItemContainerGenerator generator = sender as ItemContainerGenerator;
            // Waits for the ContainersGenerated state, because the toggle needs real containers to
            // show or collapse items.
            if (generator.Status == GeneratorStatus.ContainersGenerated)
            {
                ToggleBurnMultiTalmedor();
            }
        }

        private void listboxSaveList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
        }

        private void listboxSaveList_ItemsDrop(object sender, RoutedEventArgs e)
        {
            // Reorders the shared list to match where the item was dropped.
            listboxSaveList.RearrangeItemsOnDrop<talmedorShare>();
        }

        private void btnBurnMultiTalmedor_Click(object sender, RoutedEventArgs e)
        {
            // change from true to false or false to true
            _isMultiTalmedor = !_isMultiTalmedor;
            ToggleBurnMultiTalmedor();

            // Update MvList
            UpdateMvList();
            SetTalmedorSourceInfoToAddon();
        }

        private bool CheckforDupeNames(out String sDupeName)
        {
            // Compares every pair of selected items by reference and exact, case-sensitive title.
            // For example, selected titles "A", "B", "A" return true with "A". Unselected items
            // with the same title do not count.
            bool bDupe = false;
            sDupeName = "";
            foreach (talmedorShare curTalmedor in _mvShareList)
            {
                if (curTalmedor.IsSelected)
                {
                    foreach (talmedorShare inTalmedor in _mvShareList)
                    {
                        if (inTalmedor.IsSelected)
                        {
                            if (curTalmedor != inTalmedor && curTalmedor.Title == inTalmedor.Title)
                            {
                                bDupe = true;
                                sDupeName = curTalmedor.Title;
                                // The inner break alone would let the outer loop go on, so the
                                // bDupe check below ends it too.
                                break;
                            }
                        }
                    }
                }
                if (bDupe)
                    break;
            }
            return bDupe;
        }

        private int GetSavingIndex()
        {
            // nIdx counts every list position; nSavingCount counts only the items that will be
            // saved, and it is also the next free slot in _savingMvIdxArray.
            int nIdx = 0;
            int nSavingCount = 0;

            _savingMvIdxArray = new int[_mvShareList.Count];
            // Check file existence;
            foreach (talmedorShare curTalmedor in _mvShareList)
            {
                if (curTalmedor.IsSelected)
                {
                    // An existing target needs confirmation. Cancel drops the item from this save;
                    // OK keeps it only if the file can be opened exclusively.
                    if (File.Exists(curTalmedor.FullPath))
                    {
                        // overwrite
                        MessageBoxResult resultAnswer = MessageBox.Show(Properties.Resources.MVSavingOverwriteExistingFileMsgFormat(curTalmedor.FullPath),
                                                    Properties.Resources.MVSavingFileAlreadyExistsMsgBoxTitle,
                                                    MessageBoxButton.OKCancel);
                        if (resultAnswer == MessageBoxResult.OK)
                        {
                            bool exist = false;
                            string sMsgToUser = Properties.Resources.SavingOverwriteFailedMsgFormat(App.mvEngine.MvAppTitle(), curTalmedor.FullPath);
                            try
                            {
                                // Opening with FileShare.None fails with IOException while another
                                // process holds the file; that case shows the overwrite-failed
                                // message and the item is skipped.
                                FileStream fileStream = File.Open(curTalmedor.FullPath, FileMode.Open, FileAccess.Read, FileShare.None);
                                fileStream.Close();
                            }
                            catch (IOException) {exist = true; }

                            if (!exist)
                            {
                                _savingMvIdxArray[nSavingCount] = nIdx;
                                nSavingCount++;
                            }
                            else
                                MessageBox.Show(sMsgToUser, App.mvEngine.MvAppTitle());                                
                        }
                    }
                    else
                    {
                        // Example: with four items where only 1 and 3 are selected and neither
                        // file exists, the array starts with 1, 3 and the method returns 2.
                        _savingMvIdxArray[nSavingCount] = nIdx;
                        nSavingCount++;
                    }
                }
                nIdx++;
            }
            return nSavingCount;
        }
        
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("Save talmedor");//PRQA S 2008
            // The debug marker files override the whole save path below.
            if (File.Exists(BURN_DIRECTMPEG))
            {//PRQA S 2008
                Utils.MVLOG("SelectAndExportFiles");
                SelectAndExportFiles();
                return;
            }
            else if (File.Exists(BURN_FROMHDD))
            {//PRQA S 2008
                Utils.MVLOG("direct burn from hdd");
                if (_objAddon != null)
                {
                    Type objType = _objAddon.GetType();
                    MethodInfo methodInfo = objType.GetMethod("StartExporting");
                    if (methodInfo != null)
                        methodInfo.Invoke(_objAddon, null);
                }
                return;
            }
            // Check for names
            string sDupeName;
            // Duplicate titles among the selected items would map to the same output file, so the
            // save stops before anything is written.
            if (CheckforDupeNames(out sDupeName))
            {
                String sErr = String.Format(Properties.Resources.MVShareDupeNamesMsg, "\"" + sDupeName + "\"");
                Utils.MVLOG("- exit, err="+sErr);//PRQA S 3200
                MessageBox.Show(sErr, App.mvEngine.MvAppTitle());
                return;
            }

            // Stops when the add-on's pre-save check rejects; otherwise it loads the output
            // folder, extension and settings file from the add-on.
            if (!GetSaveSettingsFromTab())
            {
                Utils.MVLOG("- exit, fail at GetSaveSettingsFromTab");//PRQA S 3200
                return; 
            }
            // Writes the new output folder into the engine and refreshes each selected item's
            // FullPath before GetSavingIndex checks those files.
            UpdateMvList(); // reflect new output path - here
            int nSelectTalmedor = GetSavingIndex();
            // Nothing to save, either because no items were selected or because each existing file
            // was declined or locked.
            if (nSelectTalmedor <= 0)
                return;
            UpdateMvList();
            if (m_bIsBurnerAddon)
                App.mvEngine.IsForBurn = true;
            // The saving window is modal and receives the compacted index list; it is expected to
            // set IsSavingSuccessful before it closes.
            MVSavingWin savingWin = new MVSavingWin();
            savingWin.SetTalmedorCount(nSelectTalmedor); 
            savingWin.SetTalmedorIndex(_savingMvIdxArray);
            savingWin.Owner = this;
            savingWin.ShowDialog();
            // Reset after the modal window closes, so later engine work is not treated as a burn.
            App.mvEngine.IsForBurn = false;

            if (!_isSavingSuccessful)
            {
                Utils.MVLOG("UnsucceedSaveCleanup");
                UnsucceedSaveCleanup();
            }
            // Export runs only when the add-on asked for it (flag bit 1) and the save succeeded.
            if ((_isExportAfterSave && _isSavingSuccessful))          
            {
                Utils.MVLOG("StartExporting");
                StartExporting();
            }
            // When the engine's usage logging is on, the add-on gets a count of 1 and a log path
            // generated by the engine.
            if (App.mvEngine.m_nEnableBI == 1)
            {
                UInt32 uCount = 1;
                string sPath = "";
                App.mvEngine.GenerateEventLogPath(out sPath);
                Utils.MVLOG("GetBusinessInfoFromTab");
                GetBusinessInfoFromTab(uCount, sPath);
            }

            // The basic theme closes the dialog after a successful save; the other themes stay
            // open.
            if (_isSavingSuccessful && App.mvEngine.IsBasicTheme)
            {
                Close();
            }
            Utils.MVLOG("- done");
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #region muveeshareListBoxItemStyle

        private void talmedorShareListBoxItemStyle_Loaded(object sender, RoutedEventArgs e)
        {
            // Each list item's controls live inside its data template, so they are found by name
            // in that item's ContentPresenter and their handlers are attached here, once the item
            // is loaded.
            DragDropListBoxItem curItem = (DragDropListBoxItem)sender;
            ContentPresenter myContentPresenter = VisualTreeWalker.FindVisualChild<ContentPresenter>(curItem);
            if (myContentPresenter == null) return;
            DataTemplate myDataTemplate = myContentPresenter.ContentTemplate;

            // chkboxSave
            CheckBox chkboxSave = (CheckBox)myDataTemplate.FindName("chkbxSave", myContentPresenter);
            // The checkbox reads Burn when the add-on's type name is ShareBurnerTab, and Save
            // otherwise.
            chkboxSave.Content = (_objAddon.GetType().Name == "ShareBurnerTab") ? Properties.Resources.MVShareBtnBurn : Properties.Resources.MVShareBtnSave;
            chkboxSave.PreviewMouseDown += chkboxBurn_PreviewMouseDown;

            // tbxTitle
            TextBox tbxTitle = (TextBox)myDataTemplate.FindName("tbxTitle", myContentPresenter);
            tbxTitle.TextChanged += tbxTitle_TextChanged;
            tbxTitle.KeyDown += tbxTitle_KeyDown;
            tbxTitle.GotKeyboardFocus += tbxTitle_GotKeyboardFocus;
            tbxTitle.LostKeyboardFocus += tbxTitle_LostKeyboardFocus;

            // btnRename
            Button btnRename = (Button)myDataTemplate.FindName("btnRename", myContentPresenter);
            btnRename.PreviewMouseUp += btnRename_PreviewMouseUp;

            // btnDelete
            Button btnDelete = (Button)myDataTemplate.FindName("btnDelete", myContentPresenter);
            btnDelete.PreviewMouseDown += btnDelete_Click;
        }

        #endregion

        #region muveeshareListBoxItemStyle

        private void talmedorShareListBoxItemStyle_PreviewMouseDown(object sender, RoutedEventArgs e)
        {
            // Decides whether a press on an item may reach the list box's drag handling.
            DragDropListBoxItem curItem = (DragDropListBoxItem)sender;
            ContentPresenter myContentPresenter = VisualTreeWalker.FindVisualChild<ContentPresenter>(curItem);
            if (myContentPresenter == null) return;
            DataTemplate myDataTemplate = myContentPresenter.ContentTemplate;
            Button btnDelete = (Button)myDataTemplate.FindName("btnDelete", myContentPresenter);
            Button btnRename = (Button)myDataTemplate.FindName("btnRename", myContentPresenter);

            // Allow drag & drop when from single talmedor mode to multiple talmedor mode
            if (btnDelete.Visibility == Visibility.Visible)
            {
                e.Handled = false;
                return;
            }
            // With one item, or in single mode, the press also goes through.
            if (_mvShareList.Count <= 1 || !_isMultiTalmedor)
            {
                e.Handled = false;
                return;
            }
            // Don't enter ready to drag state 
            e.Handled = true;
        }

        #endregion
        
        #region chkboxBurn

        private void chkboxBurn_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Toggles the checkbox by hand and marks the event handled, so the list box neither
            // starts a drag nor changes selection on its own.
            CheckBox curCheckBox = (CheckBox)sender;
            DragDropListBoxItem curItem = VisualTreeWalker.FindVisualParent<DragDropListBoxItem>(curCheckBox);
            curCheckBox.Focus();
            curCheckBox.IsChecked = !curCheckBox.IsChecked;
            // Makes this item the only selected list box item, then pushes the new selection to
            // the engine and schedules the add-on refresh.
            listboxSaveList.SelectedItems.Clear();
            curItem.IsSelected = true;
            UpdateSelectStatus();
            e.Handled = true;    // Prevent it to reach DragDropListBox
        }

        #endregion
        
        #region tbxTitle
        
        private void tbxTitle_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox curTbxTitle = (TextBox)sender;
            Button curBtnRename = (Button)curTbxTitle.FindName("btnRename");
            talmedorShare curItem = curTbxTitle.DataContext as talmedorShare;
            
            // Removes every restricted character one at a time. For example, "a/b:c" becomes
            // "abc". Setting Text raises this handler again, but the clean text then falls through
            // to the label branches.
            char[] restricted = restrictedStr.ToCharArray();
            int nIndex = curTbxTitle.Text.IndexOfAny(restricted);
            if (nIndex >= 0)
            {
                string strName = curTbxTitle.Text;
                while (nIndex >= 0)
                {
                    if (nIndex == 0)
                        strName = strName.Substring(1);
                    else
                        strName = strName.Substring(0, nIndex) + strName.Substring(nIndex + 1);
                    nIndex = strName.IndexOfAny(restricted);
                }
                curTbxTitle.Text = strName;
                MessageBox.Show(Properties.Resources.MVShareIllegalFileNameErrorMessageFormat(restrictedStr), App.mvEngine.MvAppTitle());
                // Puts the caret at the end after the cleanup so typing can continue.
                curTbxTitle.CaretIndex = curTbxTitle.Text.Length;
            }
            else if (curTbxTitle.Text == curItem.Title)
            {
                curBtnRename.Content = Properties.Resources.MVShareBtnRename;
            }
            else
            {
                curBtnRename.Content = Properties.Resources.MVShareBtnApplyName;
            }
        }

        private void tbxTitle_KeyDown(object sender, KeyEventArgs e)
        {
            TextBox curTbxTitle = (TextBox)sender;
            Button curBtnRename = (Button)curTbxTitle.FindName("btnRename");
            DragDropListBoxItem curItem = VisualTreeWalker.FindVisualParent<DragDropListBoxItem>(curTbxTitle);
            talmedorShare curTalmedor = curTbxTitle.DataContext as talmedorShare;
            switch (e.Key)
            {
                case Key.Enter:
                    // Enter commits only a changed, non-blank title; a selected item also pushes
                    // it to the engine, because its output path depends on the title.
                    if (curTbxTitle.Text != curTalmedor.Title && curTbxTitle.Text.Trim() != "")
                    {
                        // Update Title
                        curTalmedor.Title = curTbxTitle.Text;
                        // Update Output Path if Selected
                        if (curTalmedor.IsSelected)
                        {
                            UpdateSelectStatus();
                        }
                    }
                    // Change Button Content
                    curBtnRename.Content = Properties.Resources.MVShareBtnRename;
                    // Moving focus to the item fires LostKeyboardFocus, which finds the title
                    // already matching.
                    curItem.Focus();
                    break;
                case Key.Escape:
                    // Revert to Previous Name
                    if (curTbxTitle.Text != curTalmedor.Title)
                        curTbxTitle.Text = curTalmedor.Title;
                    curTbxTitle.LostKeyboardFocus -= tbxTitle_LostKeyboardFocus;
                    curItem.Focus();
                    curTbxTitle.LostKeyboardFocus += tbxTitle_LostKeyboardFocus;
                    break;
            }
        }

        private void tbxTitle_GotKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox curTbxTitle = (TextBox)sender;
            DragDropListBoxItem curItem = VisualTreeWalker.FindVisualParent<DragDropListBoxItem>(curTbxTitle);
            // Focusing a title makes its item the only selected one, which the rename and delete
            // handlers require.
            listboxSaveList.SelectedItems.Clear();
            curItem.IsSelected = true;
        }
        
        private void tbxTitle_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            TextBox curTbxTitle = (TextBox)sender;
            Button curBtnRename = (Button)curTbxTitle.FindName("btnRename");
            talmedorShare curTalmedor = (talmedorShare)curTbxTitle.DataContext;
            
            // A blank title is refused and the saved title restored.
            if (curTbxTitle.Text.Trim() == "")
            {
                MessageBox.Show(Properties.Resources.MVShareEmptyFileNameErrorMessage, App.mvEngine.MvAppTitle());
                curTbxTitle.Text = curTalmedor.Title;
            }
            else if (curTbxTitle.Text != curTalmedor.Title && e.NewFocus != curBtnRename)
            {
                curBtnRename.Content = Properties.Resources.MVShareBtnRename;
                curTalmedor.Title = curTbxTitle.Text;
            }
            // The caret returns to the start, so long titles show their beginning.
            curTbxTitle.CaretIndex = 0;
        }

        #endregion

        #region btnRename
        
        private void btnRename_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            Button btnRename = (Button)sender;
            TextBox tbxTitle = (TextBox)btnRename.FindName("tbxTitle");
            DragDropListBoxItem content = VisualTreeWalker.FindVisualParent<DragDropListBoxItem>(tbxTitle);
            talmedorShare curTalmedor = (talmedorShare)tbxTitle.DataContext;
            
            // Only the selected item's button responds.
            if (!content.IsSelected)
                return;
            // if button is databact to adding name
            if (btnRename.Content.ToString() == Properties.Resources.MVShareBtnRename)
            {
                // change button to button text
                tbxTitle.Focus();
                tbxTitle.SelectAll();
                btnRename.Content = Properties.Resources.MVShareBtnApplyName;
            }
            // adding name
            else
            {
                if (tbxTitle.Text.Length == 0 || tbxTitle.Text.Trim() == "")
                {
                    MessageBox.Show(Properties.Resources.MVShareEmptyFileNameErrorMessage, App.mvEngine.MvAppTitle());
                    btnRename.Content = Properties.Resources.MVShareBtnApplyName;
                    // TextChanged is detached while the blank text is reverted, so that handler
                    // does not reset the button label while it should stay Apply.
                    tbxTitle.TextChanged -= tbxTitle_TextChanged;
                    tbxTitle.Text = curTalmedor.Title;
                    tbxTitle.CaretIndex = tbxTitle.Text.Length;
                    tbxTitle.TextChanged += tbxTitle_TextChanged;
                    tbxTitle.Focus();
                }
                else
                {
                    // Applying an unchanged title just returns the button to Rename.
                    if (curTalmedor.Title == tbxTitle.Text)
                    {
                        btnRename.Content = Properties.Resources.MVShareBtnRename;
                        content.Focus();
                    }
                    else
                    {
                        // change button to button text
                        btnRename.Content = Properties.Resources.MVShareBtnRename;
                        // changed output path
                        curTalmedor.Title = tbxTitle.Text;
                        content.Focus();
                        // Only a selected item's engine record needs the new title right away.
                        if (curTalmedor.IsSelected)
                        {
                            UpdateSelectStatus();
                        }
                    }
                }
            }
        }
        #endregion
        
        #region btnDelete
        private void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            Button btnDelete = (Button)sender;
            TextBox curTbxTitle = (TextBox)btnDelete.FindName("tbxTitle");
            DragDropListBoxItem curItem = VisualTreeWalker.FindVisualParent<DragDropListBoxItem>(curTbxTitle);
            Grid myRoot = VisualTreeWalker.FindVisualParent<Grid>(curTbxTitle);

            // Only the selected item's button responds.
            if (!curItem.IsSelected)
                return;
            // Deletes every selected item in the list box, not only the one whose button was
            // pressed, then pushes the remaining selection to the engine.
            DeleteTalmedor();
            UpdateMvList();
        }

        private void DeleteTalmedor()
        {
            // Copies the selection first, because removing items from the shared list changes
            // listboxSaveList.SelectedItems during enumeration.
            talmedorShareList history = new talmedorShareList();
            foreach (talmedorShare talmedor in listboxSaveList.SelectedItems)
            {
                history.Add(talmedor);
            }
            foreach (talmedorShare targetTalmedor in history)
            {
                _mvShareList.Remove(targetTalmedor);
            }
            // Each removal raises CollectionChanged; the engine's batch list is then rebuilt to
            // match.
            ClearAndAddMvIntoEngine();
        }
        #endregion

        #endregion

        #region Tab
        private IntPtr WndProc(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Passes message, wParam and lParam to the add-on unchanged. handled is never set and
            // zero is returned, so WPF goes on processing every message.
            if( msg == WM_DEVICECHANGE ) {
                if (_objAddon != null)
                {
                    Type objType = _objAddon.GetType();
                    MethodInfo methodInfo = objType.GetMethod("WindowMessageProc");
                    if (methodInfo != null)
                    {
                        Object[] objArray = new Object[3];
                        objArray[0] = msg;
                        objArray[1] = wParam;
                        objArray[2] = lParam;
                        methodInfo.Invoke(_objAddon, objArray);
                    }
                }
            }
            return IntPtr.Zero;
        }

        private void GetExportAddonInfo()
        {
            // Example: flag 3 enables both behaviors, 2 enables only export after save, and 0
            // (also the value with no add-on) enables neither.
            UInt32 uFlg = GetAddonFlag();
            if ((uFlg & 1) != 0)
                _isUpdateSourceToTab = true;
            else
                _isUpdateSourceToTab = false;
            if ((uFlg & 2) != 0)
                _isExportAfterSave = true;
            else
                _isExportAfterSave = false;
            string outPath;
            // The add-on is told the last remembered output folder so it can start from there.
            App.mvEngine.GetLastStoreFolder(STORAGE_TYPE.TALMEDOR_OUTPUT, out outPath); 
            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("SetSaveFolder");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[1];
                    objArray[0] = outPath;
                    methodInfo.Invoke(_objAddon, objArray);
                }
            }
        }

        private UInt32 GetAddonFlag()
        {
            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("GetAddonFlag");
                if (methodInfo != null)
                {
                    // The add-on's method takes one out or ref argument; reflection writes the
                    // result back into objArray[0], which is read after the call.
                    Object[] objArray = new Object[1];
                    methodInfo.Invoke(_objAddon, objArray);
                    return System.Convert.ToUInt32(objArray[0]);
                }
            }
            return 0;
        }

        private bool IsBurnerAddon()
        {
            string sFName = string.Empty;
            // Only the exact feature-limit name "DvdBurningAddOnLimit" counts as a burner add-on.
            if (GetFeatureLimitName(out sFName))
            {
                if (sFName == "DvdBurningAddOnLimit")
                {
                    return true;
                }
            }
            return false;
        }

        public void SetTabDllPath(string sPath)
        {
            _tabDllPath = sPath;
        }

        public void LoadTab()
        {// LoadTab
            Utils.MVLOG("LoadTab");//PRQA S 2008

            // An empty path stops here with a message.
            if (0 >= _tabDllPath.Length)
            {
                MessageBox.Show("No tab found");
                Utils.MVLOG("- exit, err=no tab found");//PRQA S 3200
                return;
            }
            Assembly assembly;
            try
            {
                Utils.MVLOG("_tabDllPath=" + _tabDllPath);
                // Any load failure is shown in full and ends the load without an add-on.
                assembly = Assembly.LoadFrom(_tabDllPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                Utils.MVLOG("- exit, exception=" + ex.ToString());
                return;
            }
            Type[] types = assembly.GetExportedTypes();
            // ii stays 0, so the loop runs over all exported types in order.
            for (int ii = 0, jj = 0; jj < types.GetLength(ii); jj++)
            {// check if tab plugin
                // The first exported type with a public IsTabClass method becomes the add-on; any
                // later types are ignored.
                MethodInfo methodInfo_IsTab = types[jj].GetMethod("IsTabClass");
                if (methodInfo_IsTab != null)
                {
                    try
                    {// create plugin object, set to plugin window, add file type
                        // Created by full type name through its parameterless constructor and
                        // shown as the content of the add-on area.
                        _objAddon = assembly.CreateInstance(types[jj].ToString());
                        contentpresenterExportAddons.Content = _objAddon;                                                                                      
                        // A type name containing "Burner" relabels the Save button as Burn.
                        if (types[jj].ToString().Contains("Burner"))
                        {
                            btnSave.Content = Properties.Resources.MVShareBtnBurn;
                        }
                        // Hands the add-on this dialog, the supported output format, the product
                        // name and the basic-theme flag right after creation.
                        SetDialogPtToTab();
                        SetSupportFormatToTab();
                        SetProductNameToTab();
                        SetIsAndersonBasic();
                    }
                    catch (Exception ex)
                    {
                        // The message comes from the inner exception of the failed creation or
                        // setup call.
                        string strExp = ex.InnerException.Message;
                        Utils.MVLOG("- exit, exception=" + strExp);
                        MessageBox.Show(strExp);
                    }
                    Utils.MVLOG("- done");
                    return;
                }
            }
            // Reached only when no exported type has IsTabClass.
            MessageBox.Show("This sharing method is not available, please go back and choose another one");
            Utils.MVLOG("- exit, err=sharing method is not available");
            return;
        }

        private void SetTalmedorSourceInfoToAddon()
        {
            // Totals over the selected items only. For example, 60 s at 16:9 and 90 s at 4:3 give
            // a total of 150, a longest of 90, a count of 2 and aspect info 2.
            Duration talmedorTotalDuration = new Duration(TimeSpan.FromSeconds(0));
            Duration talmedorLongestDuration = new Duration(TimeSpan.FromSeconds(0));
            int nmuveeCount = 0;

            if (null != _mvShareList)
            {
                int nAspectRatioInfo = 0; // 0 4:3, 1 16:9, 2 both, 3 none
                bool bIs4To3 = false;
                bool bIs16To9 = false;
                ArrayList sSelMvName = new ArrayList();
                foreach (talmedorShare talmedor in _mvShareList)
                {
                    if (talmedor.IsSelected)
                    {
                        if (talmedorLongestDuration < talmedor.TalmedorDuration)
                        {
                            talmedorLongestDuration = talmedor.TalmedorDuration;
                        }
                        talmedorTotalDuration += talmedor.TalmedorDuration;
                        nmuveeCount++;
                        //check aspect ratio
                        if (1 == talmedor.AspectRatio)
                        {
                            bIs16To9 = true;
                        }
                        else
                        {
                            bIs4To3 = true;
                        }
                        // Only the first four selected titles go to the add-on, while the count
                        // covers all of them.
                        if (nmuveeCount <= 4)
                        {
                            sSelMvName.Add(talmedor.Title);
                        }
                    }
                }
                // With nothing selected, both flags stay false and the value is 3.
                if ((bIs16To9 == true) && (bIs4To3 != false))
                {
                    nAspectRatioInfo = 2;
                }
                else if (bIs16To9 == true)
                {
                    nAspectRatioInfo = 1;
                }
                else if (bIs4To3 == true)
                {
                    nAspectRatioInfo = 0;
                }
                else
                {
                    nAspectRatioInfo = 3;
                }
                SetTotalTalmedorInfoToTab((float)talmedorTotalDuration.TimeSpan.TotalSeconds, nmuveeCount, sSelMvName);
                SetLongestTalmedorInfoToTab((float)talmedorLongestDuration.TimeSpan.TotalSeconds);
                SetTalmedorAspectInfoToTab(nAspectRatioInfo);
            }
            // The source list is rebuilt only for add-ons that set flag bit 0: clear it, have the
            // engine enumerate sources, send each one, then signal SourceFileChanged.
            if ((_isUpdateSourceToTab == true) && (_objAddon != null))
            {
                Type objType = _objAddon.GetType();
                // clear list
                MethodInfo methodInfo = objType.GetMethod("ClearSourceList");
                if (methodInfo != null)
                {
                    methodInfo.Invoke(_objAddon, null);
                }
                App.mvEngine.EnumBatchSources();
                uint nSrcCount = 0;
                App.mvEngine.GetBatchSrcCount(out nSrcCount);
                for (int i = 0; i < (int)nSrcCount; i++)
                {
                    string sSrcPath;
                    string sExt = "";
                    string sFileDate, sFileSize;
                    int nIsVideo;
                    long lDur;
                    int nFrmRate, nVidW, nVidH, nHasAudio, nImgOrient;
                    App.mvEngine.GetBatchSrcInfo(i, out sSrcPath, out sExt, out sFileDate, out sFileSize, out nIsVideo, out lDur, out nFrmRate, out nVidW, out nVidH, out nHasAudio, out nImgOrient);
                    // Ten values per source in a fixed order; the integer flags become booleans,
                    // with any nonzero value counting as true.
                    Object[] objArray = new Object[10];
                    objArray[0] = sSrcPath;
                    objArray[1] = sExt;
                    objArray[2] = sFileDate;
                    objArray[3] = sFileSize;
                    objArray[4] = lDur;
                    objArray[5] = nVidW;
                    objArray[6] = nVidH;
                    objArray[7] = (nIsVideo == 0) ? false : true;
                    objArray[8] = (nHasAudio == 0) ? false : true;
                    objArray[9] = (nImgOrient == 0) ? false : true;
                    methodInfo = objType.GetMethod("AddSourceFile");
                    if (methodInfo != null)
                    {
                        methodInfo.Invoke(_objAddon, objArray);
                    }
                }
                methodInfo = objType.GetMethod("SourceFileChanged");
                if (methodInfo != null)
                {
                    methodInfo.Invoke(_objAddon, null);
                }
            }
        }

        private void SetTotalTalmedorInfoToTab(float fDur, int nmuveeCount, ArrayList sMvName)
        {
            // Sends the total duration in seconds, the selected count and up to four titles in one
            // call.
            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("SetTotalTalmedorInfo");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[3];
                    objArray[0] = fDur;
                    objArray[1] = nmuveeCount;
                    objArray[2] = sMvName;
                    methodInfo.Invoke(_objAddon, objArray);
                }
            }
        }

        private void SetLongestTalmedorInfoToTab(float fDur)
        {
            // Sends the longest selected duration, in seconds, as a float.
            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("SetLongestTalmedorInfo");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[1];
                    objArray[0] = fDur;
                    methodInfo.Invoke(_objAddon, objArray);
                }
            }
        }

        private void SetDialogPtToTab()
        {
            // Gives the add-on a reference to this dialog.
            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("SetParentDialog");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[1];
                    objArray[0] = this;
                    methodInfo.Invoke(_objAddon, objArray);
                }
            }
        }

        private void SetProductNameToTab()
        {
            // Sends the application title as the product name.
            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("SetProductName");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[1];
                    objArray[0] = App.mvEngine.MvAppTitle();
                    methodInfo.Invoke(_objAddon, objArray);
                }
            }
        }
        private void SetIsAndersonBasic()
        {
            // Tells the add-on whether the basic theme is active.
            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("SetIsAndersonBasic");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[1];
                    objArray[0] = (App.mvEngine.IsBasicTheme ? true : false);
                    methodInfo.Invoke(_objAddon, objArray);
                }
            }
        }

        private void SetSupportFormatToTab()
        {
            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("SetSupportFormat");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[1];
                    int nLimited;
                    // Starts at 2, drops to 1 when the engine reports limits not lifted, and the
                    // family check runs last, so its 8 or 1 overrides both.
                    UInt32 uSFmt = 2;   //  1080 MP4; 480 480/800 MP4;
                    App.mvEngine.IsLimitsLifted(out nLimited);
                    if (0 == nLimited)   
                    {
                        uSFmt = 1;
                    }
                    if (App.mvEngine.IsForFamily(1))
                    {
                        if (App.mvEngine.IsQTExist())
                        {
                            uSFmt = 8;
                        }
                        else
                        {
                            uSFmt = 1;  //  1080 MP4; 480 480/800 MP4;
                        }
                    }
                    objArray[0] = uSFmt;
                    methodInfo.Invoke(_objAddon, objArray);
                }
            }
        }

        private void SetOemVarIdToTab(string oemid, string varid)
        {
            // Sends the OEM and variant ids read from the engine in Loaded.
            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("SetOemvarid");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[2];
                    objArray[0] = oemid;
                    objArray[1] = varid;
                    methodInfo.Invoke(_objAddon, objArray);
                }
            }
        }

        private void SetTalmedorAspectInfoToTab(int nAspectRatioInfo)
        {
            // Sends the 0–3 aspect summary built in SetTalmedorSourceInfoToAddon.
            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("SetTalmedorAspectInfo");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[1];
                    objArray[0] = nAspectRatioInfo;
                    methodInfo.Invoke(_objAddon, objArray);
                }
            }
        }

        private bool GetSaveSettingsFromTab()
        {
            // Returns false only when the add-on's CheckBeforeStartSave rejects; with no add-on it
            // returns true without changing any settings.
            String sSettingFile = "";
            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("CheckBeforeStartSave");
                if (methodInfo != null)
                {
                    object cRret;
                    cRret = methodInfo.Invoke(_objAddon, null);
                    if (! Convert.ToBoolean(cRret))
                    {
                        return false;
                    }
                }
                methodInfo = objType.GetMethod("GetSaveSettingsFile");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[1];
                    methodInfo.Invoke(_objAddon, objArray);
                    // The add-on returns each value through an out argument; the settings file
                    // goes to the engine's writer config.
                    sSettingFile = objArray[0].ToString();
                    App.mvEngine.WriterCfgFile = sSettingFile;
                }
                methodInfo = objType.GetMethod("GetSaveExtension");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[1];
                    methodInfo.Invoke(_objAddon, objArray);
                    objArray[0].ToString();
                    // This extension is what UpdateMvList appends to each title to build FullPath.
                    App.mvEngine.m_sCurSavingExt = objArray[0].ToString();
                }
                methodInfo = objType.GetMethod("GetSaveFolder");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[2];
                    methodInfo.Invoke(_objAddon, objArray);
                    objArray[0].ToString();
                    _outputPath = objArray[0].ToString();
                    // The second out value decides whether the folder is remembered as the last
                    // output folder.
                    bool bStore = Convert.ToBoolean(objArray[1]);
                    if (bStore)
                    {
                        App.mvEngine.SetLastStoreFolder(STORAGE_TYPE.TALMEDOR_OUTPUT, _outputPath);
                    }
                }
                // Re-reads the flags, since the add-on's choices may have changed them.
                GetExportAddonInfo();
                return true;
            }
            return true;
        }

        private void UnsucceedSaveCleanup()
        {
            // Called after a failed save so the add-on can remove what it holds from the
            // unfinished save.
            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("ClearUnsavedTalmedor");
                if (methodInfo != null)
                {
                    methodInfo.Invoke(_objAddon, null);
                }
            }
        }

        private void StartExporting()
        {
            // Repeats the flag check so a direct call does nothing unless export after save is on.
            if (!_isExportAfterSave)
                return;

            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("ClearTalmedorList");
                if (methodInfo != null)
                {
                    methodInfo.Invoke(_objAddon, null);
                }
                int iCount = 0;
                foreach (talmedorShare talmedor in _mvShareList)
                {
                    // Only selected items whose save finished are handed over, by FullPath.
                    if (talmedor.IsSelected && talmedor.CurSavingDone)
                    {
                        methodInfo = objType.GetMethod("AddTalmedorFile");
                        if (methodInfo != null)
                        {
                            Object[] objArray = new Object[1];
                            objArray[0] = talmedor.FullPath;
                            methodInfo.Invoke(_objAddon, objArray);
                            iCount++;
                        }
                    }
                }
                // Without any handed-over file, StartExporting is not called.
                if (0 == iCount)
                {//PRQA S 2008
                    return; // no mvee was saved, so burning is impossible
                }//PRQA S 2008
                methodInfo = objType.GetMethod("StartExporting");
                if (methodInfo != null)
                    methodInfo.Invoke(_objAddon, null);
            }
        }
        
        private void SelectAndExportFiles()
        {//PRQA S 2008
            string strPath = null;
            App.mvEngine.GetLastStoreFolder(STORAGE_TYPE.TALMEDOR_OUTPUT, out strPath);    

            // Opens a multi-select file picker in the last output folder; Focus brings this dialog
            // back in front afterwards.
            System.Windows.Forms.OpenFileDialog dialog = new System.Windows.Forms.OpenFileDialog();
            dialog.InitialDirectory = strPath;
            dialog.Multiselect = true;
            dialog.Title = "Add muvees";
            dialog.Filter = "MPGE Files|*.mpg;*.mpeg|All Files|*.*";

            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            Focus();
            
            if (System.Windows.Forms.DialogResult.OK != result)
            {
                return;
            }
            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("ClearTalmedorList");
                if (methodInfo != null)
                {
                    methodInfo.Invoke(_objAddon, null);
                }
                int iCount = 0;
                // The picked files replace the add-on's file list, and export starts only if at
                // least one was added.
                foreach (String file in dialog.FileNames)
                {
                    methodInfo = objType.GetMethod("AddTalmedorFile");
                    if (methodInfo != null)
                    {
                        Object[] objArray = new Object[1];
                        objArray[0] = file;
                        methodInfo.Invoke(_objAddon, objArray);
                        iCount++;
                    }
                }
                
                if (0 == iCount)//PRQA S 2008
                {
                    return; // no mvee was saved, so burning is impossible
                }
                methodInfo = objType.GetMethod("StartExporting");
                if (methodInfo != null)
                {
                    methodInfo.Invoke(_objAddon, null);
                }
            }
        }//PRQA S 2008

        private void GetBusinessInfoFromTab(uint nTalmedorCount, string bstFilePath)
        {
            // Passes the saved-item count and the log file path to the add-on's usage logging.
            if (_objAddon != null)
            {
                Type objType = _objAddon.GetType();
                MethodInfo methodInfo = objType.GetMethod("LogUsageProfile");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[2];
                    objArray[0] = nTalmedorCount;
                    objArray[1] = bstFilePath;
                    methodInfo.Invoke(_objAddon, objArray);
                }
            }
        }

        public Boolean IsBurner()
        {
            // Loads the DLL again and reports true if any exported type has a public IsBurner
            // method; it needs no add-on instance, and a load failure returns false after a
            // message.
            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(_tabDllPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
            Type[] types = assembly.GetExportedTypes();
            for (int ii = 0, jj = 0; jj < types.GetLength(ii); jj++)
            {// check if is burner
                MethodInfo methodInfo_IsTab = types[jj].GetMethod("IsBurner");
                if (methodInfo_IsTab != null)
                {
                    return true;
                }
            }
            return false;
        }

        public void SetAllowList(UInt32 uAllow, UInt32 uAllow2)
        {
            // Scans every exported type; each one that has these methods gets a call with the
            // add-on instance as the target, the first value going to SetAllowFeatureList and the
            // second to SetAllowFeatureList2.
            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(_tabDllPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return;
            }
            Type[] types = assembly.GetExportedTypes();
            for (int ii = 0, jj = 0; jj < types.GetLength(ii); jj++)
            {
                MethodInfo methodInfo = types[jj].GetMethod("SetAllowFeatureList");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[1];
                    objArray[0] = uAllow;
                    methodInfo.Invoke(_objAddon, objArray);
                }
                MethodInfo methodInfo2 = types[jj].GetMethod("SetAllowFeatureList2");
                if (methodInfo2 != null)
                {
                    Object[] objArray = new Object[1];
                    objArray[0] = uAllow2;
                    methodInfo2.Invoke(_objAddon, objArray);
                }
            }
        }

        public void SetBlockList(UInt32 uBlock, UInt32 uBlock2)
        {
            // Same scan as SetAllowList, but with SetBlockFeatureList and SetBlockFeatureList2 for
            // the two block values.
            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(_tabDllPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return;
            }
            Type[] types = assembly.GetExportedTypes();
            for (int ii = 0, jj = 0; jj < types.GetLength(ii); jj++)
            {
                MethodInfo methodInfo = types[jj].GetMethod("SetBlockFeatureList");
                if (methodInfo != null)
                {
                    Object[] objArray = new Object[1];
                    objArray[0] = uBlock;
                    methodInfo.Invoke(_objAddon, objArray);
                }
                MethodInfo methodInfo2 = types[jj].GetMethod("SetBlockFeatureList2");
                if (methodInfo2 != null)
                {
                    Object[] objArray = new Object[1];
                    objArray[0] = uBlock2;
                    methodInfo2.Invoke(_objAddon, objArray);
                }
            }
        }

        public bool IsLimitsLifted()
        {
            // The first type with IsLimitsLifted decides the result; with no such type it returns
            // true, and a load failure returns false.
            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(_tabDllPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
            Type[] types = assembly.GetExportedTypes();
            for (int ii = 0, jj = 0; jj < types.GetLength(ii); jj++)
            {
                MethodInfo methodInfo = types[jj].GetMethod("IsLimitsLifted");
                if (methodInfo != null)
                {
                    object cRret;
                    cRret = methodInfo.Invoke(_objAddon, null);
                    return Convert.ToBoolean(cRret);
                }
            }
            return true;
        }

        public bool IsPurchased()
        {
            // The first type with IsPurchased decides the result; with no such type it returns
            // true, and a load failure returns false.
            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(_tabDllPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
            Type[] types = assembly.GetExportedTypes();
            for (int ii = 0, jj = 0; jj < types.GetLength(ii); jj++)
            {
                MethodInfo methodInfo = types[jj].GetMethod("IsPurchased");
                if (methodInfo != null)
                {
                    object cRret;
                    cRret = methodInfo.Invoke(_objAddon, null);
                    return Convert.ToBoolean(cRret);
                }
            }
            return true;
        }

        public bool ForceEnterKey(string strKey)
        {
            // Passes the key to the first ForceEnterKey found and returns its bool result; with no
            // such method it returns true.
            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(_tabDllPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
            Type[] types = assembly.GetExportedTypes();
            for (int ii = 0, jj = 0; jj < types.GetLength(ii); jj++)
            {
                MethodInfo methodInfo = types[jj].GetMethod("ForceEnterKey");
                Object[] objArray = new Object[1];
                objArray[0] = strKey;
                if (methodInfo != null)
                {
                    return (bool)methodInfo.Invoke(_objAddon, objArray);
                }
            }
            return true;
        }

        public bool GetFeatureLimitName(out string strName)
        {
            // Keeps scanning past types that return an empty name, so the first non-empty name
            // wins; it returns false with an empty name when none is found or the load fails.
            strName = string.Empty;
            Assembly assembly;
            try
            {
                assembly = Assembly.LoadFrom(_tabDllPath);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
                return false;
            }
            Type[] types = assembly.GetExportedTypes();
            for (int ii = 0, jj = 0; jj < types.GetLength(ii); jj++)
            {
                MethodInfo methodInfo = types[jj].GetMethod("GetFeatureLimitName");
                if (methodInfo != null)
                {
                    object cRret;
                    cRret = methodInfo.Invoke(_objAddon, null);
                    string sRet = (string)cRret;
                    if (sRet.Length > 0)
                    {
                        strName = sRet;
                        return true;
                    }
                }
            }
            return false;

        }
        #endregion

        #region Event Properties
        /// <summary>
        /// Read-only view of flag bit 1 as of the last GetExportAddonInfo.
        /// </summary>
        public Boolean IsExportAfterSave { get { return _isExportAfterSave; } }
        /// <summary>
        /// Set by the saving side and read by btnSave_Click after the saving window closes.
        /// </summary>
        public Boolean IsSavingSuccessful
        {
            get { return _isSavingSuccessful; }
            set { _isSavingSuccessful = value; }
        }
        #endregion
    }
}
