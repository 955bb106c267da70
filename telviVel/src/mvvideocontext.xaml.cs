/*
 * Context popup content for the visuals selected in the main window's list box. Loaded finds the
 * hosting popup among the main window's resources and sets which menu items and labels show: one
 * layout for a single normal visual, one for a single missing file and one for several visuals.
 * Each menu handler first closes the popup and then acts through MVMain or the engine. Split,
 * shuffle, remove all and locate run between a pause and a resume of thumbnail generation. Caption
 * and magic moments first check a feature limit and offer an upgrade form when the feature is
 * limited.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Toolbox;
using Microsoft.Win32;

namespace telviVel
{
    public partial class MVVideoContext : UserControl
    {
        /// <summary>
        /// Cached in the constructor; every handler uses this window and its visual list box
        /// instead of looking them up again.
        /// </summary>
        private MVMain _mainWindow;
        private DragDropListBox _mainWindowVisualListBox;
        private Popup _parentVisualPopup;

        #region Initialization

        public MVVideoContext()
        {
            InitializeComponent();
            // The cast needs App.Current.MainWindow to already be an MVMain when this control is
            // constructed, or it throws.
            _mainWindow = (MVMain)(App.Current.MainWindow);
            _mainWindowVisualListBox = _mainWindow.listboxMainVisual;
        }

        private void MVVideoContext_Loaded(object sender, RoutedEventArgs e)
        {
            // The popup is a resource of the main window; CloseContextMenu relies on this being
            // set, so it only works after Loaded has run.
            _parentVisualPopup = (Popup)_mainWindow.FindResource("popupVideo");

            InitMenuItems();
        }

        /// <summary>
        /// Picks the first menu item whose Visibility is Visible, because which items show depends
        /// on the selection layout chosen by SetButtonsVisibility.
        /// </summary>
        internal void FocusFirstItem()
        {
            MenuItem item = null;
            foreach (MenuItem temp in menuVideoCommands.Items)
            {
                // use first visible menubutton
                if (temp.Visibility == Visibility.Visible)
                {
                    item = temp;
                    break;
                }
            }

            // The mouse is captured only for as long as the focus call takes.
            Mouse.Capture(item);
            item.Focus();
            Mouse.Capture(null);    // release mouse if preview window pops up
        }

        /// <summary>
        /// Counts missing files, videos and pictures in one pass over the selection. With nothing
        /// selected, neither branch runs and visibility keeps its previous state. Example: two
        /// pictures and one video give a count of 3, so the multi-select layout shows and the list
        /// text comes from the many-pictures, one-video resource with 2.
        /// </summary>
        internal void InitMenuItems()
        {
            bool bHasMissingFile = false;
            int nPictureCount = 0;
            int nVideoCount = 0;
            foreach (VisualSource visual in _mainWindowVisualListBox.SelectedItems)
            {
                if (visual.IsMissing)
                    bHasMissingFile = true;

                if (visual.IsVideo)
                    nVideoCount++;
                else
                    nPictureCount++;
            }

            // single visual selected
            if (_mainWindowVisualListBox.SelectedItems.Count == 1)
            {
                SetButtonsVisibility(true, bHasMissingFile);
            }
            // multiple visuals selected
            else if (_mainWindowVisualListBox.SelectedItems.Count > 1)
            {
                SetButtonsVisibility(false, bHasMissingFile);
                txtFileList.Text = GetSelectionDescription(nPictureCount, nVideoCount);
            }
        }

        /// <summary>
        /// Chooses one of three layouts. A single missing file offers only locate and remove all. A
        /// single present file offers preview, caption, magic moments and split. Several visuals
        /// offer shuffle plus a summary line.
        /// </summary>
        private void SetButtonsVisibility(bool isOneVisualSelected, bool isMissingFileSelected)
        {
            if (isOneVisualSelected)
            {
                if (isMissingFileSelected)
                {
                    menuitemPreview.Visibility = Visibility.Collapsed;
                    menuitemCaption.Visibility = Visibility.Collapsed;
                    menuitemMagicMoments.Visibility = Visibility.Collapsed;
                    menuitemSplit.Visibility = Visibility.Collapsed;
                    menuitemShuffle.Visibility = Visibility.Collapsed;
                    txtFileName.Visibility = Visibility.Visible;
                    txtFileDimension.Visibility = Visibility.Collapsed;
                    txtFileDuration.Visibility = Visibility.Collapsed;
                    txtFileList.Visibility = Visibility.Collapsed;
                    
                    menuitemLocate.Visibility = Visibility.Visible;
                    menuitemRemoveAll.Visibility = Visibility.Visible;
                }
                else
                {
                    menuitemPreview.Visibility = Visibility.Visible;
                    menuitemCaption.Visibility = Visibility.Visible;
                    menuitemShuffle.Visibility = Visibility.Collapsed;
                    txtFileName.Visibility = Visibility.Visible;
                    txtFileDimension.Visibility = Visibility.Visible;
                    txtFileDuration.Visibility = Visibility.Visible;
                    txtFileList.Visibility = Visibility.Collapsed;
                    
                    menuitemLocate.Visibility = Visibility.Collapsed;
                    menuitemRemoveAll.Visibility = Visibility.Collapsed;

                    // default to show
                    menuitemMagicMoments.Visibility = Visibility.Visible;
                    // hide magic moments in netbook family
                    if (App.mvEngine.IsForNetbook())
                    {
                        menuitemMagicMoments.Visibility = Visibility.Collapsed;
                    }
                    // hide both magic moments and caption for this family
                    else if (App.mvEngine.IsForFamily(1))
                    {
                        menuitemMagicMoments.Visibility = Visibility.Collapsed;
                        menuitemCaption.Visibility = Visibility.Collapsed;
                    }

                    // SelectedItem is valid here because this branch only runs when exactly one
                    // visual is selected.
                    VisualSource visual = (VisualSource)(_mainWindowVisualListBox.SelectedItem);
                    // Once shot boundaries are loaded, split shows only when at least one boundary
                    // exists; a null or empty list hides it.
                    if (visual.IsHXLoaded)
                    {
                        if (visual.ShotBoundaryList != null && visual.ShotBoundaryList.Count > 0)
                        {
                            menuitemSplit.Visibility = Visibility.Visible;
                        }
                        else
                        {
                            menuitemSplit.Visibility = Visibility.Collapsed;
                        }
                    }
                    else
                    {
                        // HX is not loaded yet means this video is not split yet, so I can't tell if it's splittable now
                        menuitemSplit.Visibility = Visibility.Visible;
                    }
                }
            }
            else
            {
                menuitemPreview.Visibility = Visibility.Collapsed;
                menuitemCaption.Visibility = Visibility.Collapsed;
                menuitemMagicMoments.Visibility = Visibility.Collapsed;
                menuitemSplit.Visibility = Visibility.Collapsed;
                menuitemShuffle.Visibility = Visibility.Visible;
                txtFileName.Visibility = Visibility.Collapsed;
                txtFileDimension.Visibility = Visibility.Collapsed;
                txtFileDuration.Visibility = Visibility.Collapsed;
                txtFileList.Visibility = Visibility.Visible;

                menuitemLocate.Visibility = Visibility.Collapsed;
                menuitemRemoveAll.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Builds the multi-select summary from resource format strings. It returns an empty string
        /// when no video is selected, or when one video and no pictures are selected. Example: 3
        /// pictures and 2 videos use the many-pictures, many-videos string with 3 and 2.
        /// </summary>
        private string GetSelectionDescription(int pictureCount, int videoCount)
        {
            string description = "";
            if (videoCount == 1)
            {
                if (pictureCount == 1)
                    description = Properties.Resources.MVGeneralLblVisSelectionPicOneVidOne;
                else if (pictureCount > 1)
                    description = string.Format(Properties.Resources.MVGeneralLblVisSelectionPicManyVidOne, pictureCount);
            }
            else if (videoCount > 1)
            {
                // This and the following chain are independent ifs, but they can't both match,
                // since pictureCount 0 skips the later branches.
                if (pictureCount == 0)
                    description = string.Format(Properties.Resources.MVGeneralLblVisSelectionVidMany, videoCount);

                if (pictureCount == 1)
                    description = string.Format(Properties.Resources.MVGeneralLblVisSelectionPicOneVidMany, videoCount);
                else if (pictureCount > 1)
                    description = string.Format(Properties.Resources.MVGeneralLblVisSelectionPicManyVidMany, pictureCount, videoCount);
            }

            return description;
        }

        #endregion

        #region Split Logic

        /// <summary>
        /// Works on the visual bound as DataContext, not the current selection, and selects it
        /// first so the main window operates on it.
        /// </summary>
        private void SplitVideo()
        {
            VisualSource visual = (VisualSource)this.DataContext;
            _mainWindowVisualListBox.SelectedItem = visual;

            if (!visual.IsHXLoaded)
            {
                if (visual.IsAnalysed)
                {
                    // Shot boundaries are loaded before CanSplit is read, so CanSplit reflects the
                    // loaded data.
                    App.mvEngine.LoadShotBoundary(visual);
                    if (visual.CanSplit)
                    {
                        _mainWindow.StartSplitVidByShots(visual);
                    }
                    else
                    {
                        MessageBox.Show(Properties.Resources.MVMainMsgCantAutoSplit);
                    }
                }
                else
                {
                    // A visual not yet analysed goes to MVMain for analysis first, with the
                    // arguments true and 0.
                    _mainWindow.AnalyzeBeforeSplit(visual, true, 0);
                }
            }
            else
            {
                if (visual.CanSplit)
                {
                    _mainWindow.StartSplitVidByShots(visual);
                }
                else
                {
                    MessageBox.Show(Properties.Resources.MVMainMsgCantAutoSplit);
                }
            }
        }

        #endregion

        #region Preview/Caption/MagicMoment

        /// <summary>
        /// Stops any music preview, then opens the video dialog modally on the requested tab with
        /// the main window as owner.
        /// </summary>
        private void OpenVideoDialog(VIDEO_DIALOG_TAB mode)
        {
            var mainWin = (MVMain)App.Current.MainWindow;
            if (mainWin != null)
                mainWin.StopMusPreview();

            // Delegate removal matches by target and method, so this new instance detaches
            // MVMain's existing handler; the main window gets no timer updates while the dialog is
            // open.
            App.mvEngine.evTimerUpdate -= new TalmedorEventHandler(_mainWindow.mvEngine_evTimerUpdate);

            // show dialog
            MVVideoDialog videoDialog = new MVVideoDialog();
            videoDialog.CurrentTab = mode;
            videoDialog.Owner = _mainWindow;
            // ShowDialog blocks until the dialog closes, so the handler is attached again only
            // afterwards.
            videoDialog.ShowDialog();

            App.mvEngine.evTimerUpdate += new TalmedorEventHandler(_mainWindow.mvEngine_evTimerUpdate);
        }

        #endregion

        #region Handlers

        private void CloseContextMenu()
        {
            // Closing the popup first keeps it from staying open over the dialog or action that
            // follows.
            _parentVisualPopup.IsOpen = false;
        }

        #region Control Events

        private void menuitemPreview_Click(object sender, RoutedEventArgs e)
        {
            CloseContextMenu();

            // preview video
            OpenVideoDialog(VIDEO_DIALOG_TAB.PREVIEW);
        }

        /// <summary>
        /// Only a limit result of 1 shows the upgrade form; any other value opens the caption tab
        /// at once and returns.
        /// </summary>
        private void menuitemCaption_Click(object sender, RoutedEventArgs e)
        {
            CloseContextMenu();

            int nResult = 0;
            App.mvEngine.IsLimited((Int32)PackageManager.FEATURE.FONT, out nResult);
            if (nResult == 1)
            {
                TYPE_OF_HTML whichpage = TYPE_OF_HTML.NORMAL;
                // The personalize family gets its own upgrade page; all others get the normal one.
                if (App.mvEngine.IsForWhom((uint)MvFamily.FAMILY_TYPE.PERSONALIZE))
                {
                    whichpage = TYPE_OF_HTML.PERSONALIZE;
                }
                UpgradeWinForm box = new UpgradeWinForm(whichpage);
                box.SetOwnerForEnterKeyDialog(_mainWindow);
                Utils.ShowWinForm(box, _mainWindow);
            }
            else
            {
                OpenVideoDialog(VIDEO_DIALOG_TAB.CAPTION);
                return;
            }

            // The limit is queried again once the upgrade form returns, so the caption tab opens
            // right away if the feature became unlimited.
            App.mvEngine.IsLimited((Int32)PackageManager.FEATURE.FONT, out nResult);
            if (nResult == 0)
                OpenVideoDialog(VIDEO_DIALOG_TAB.CAPTION);
        }

        /// <summary>
        /// Same limit, upgrade and recheck sequence as captions, but always with the normal upgrade
        /// page.
        /// </summary>
        private void menuitemMagicMoments_Click(object sender, RoutedEventArgs e)
        {
            CloseContextMenu();

            int nResult = 0;
            App.mvEngine.IsLimited((Int32)PackageManager.FEATURE.MagicMoment, out nResult);
            if (nResult == 1)
            {
                UpgradeWinForm box = new UpgradeWinForm(TYPE_OF_HTML.NORMAL);
                box.SetOwnerForEnterKeyDialog(_mainWindow);
                Utils.ShowWinForm(box, _mainWindow);
            }
            else
            {
                OpenVideoDialog(VIDEO_DIALOG_TAB.MAGICMOMENT);
                return;
            }

            App.mvEngine.IsLimited((Int32)PackageManager.FEATURE.MagicMoment, out nResult);
            if (nResult == 0)
                OpenVideoDialog(VIDEO_DIALOG_TAB.MAGICMOMENT);
        }

        private void menuitemSplit_Click(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("split video via context menu");

            // Thumbnail generation is paused across the split and resumed once SplitVideo returns.
            App.mvThumbManager.PauseThumbGenerating();
            CloseContextMenu();
            SplitVideo();
            App.mvThumbManager.ResumeThumbGenerating();
        }

        private void menuitemShuffle_Click(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("shuffle visual via context menu");

            App.mvThumbManager.PauseThumbGenerating();
            CloseContextMenu();
            _mainWindow.ShuffleSelectedVisuals();
            App.mvThumbManager.ResumeThumbGenerating();
        }

        /// <summary>
        /// Unlike the other list-changing commands, removal of a single visual does not pause
        /// thumbnail generation.
        /// </summary>
        private void menuitemRemove_Click(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("remove visual via context menu");

            CloseContextMenu();
            _mainWindow.RemoveVisual();
        }

        private void menuitemRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("remove all visual via context menu");

            App.mvThumbManager.PauseThumbGenerating();
            CloseContextMenu();
            _mainWindow.RemoveVisualAll();
            App.mvThumbManager.ResumeThumbGenerating();
        }

        private void menuitemLocate_Click(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("locate visual via context menu");

            App.mvThumbManager.PauseThumbGenerating();
            CloseContextMenu();
            _mainWindow.LocateVisual();
            App.mvThumbManager.ResumeThumbGenerating();
        }
        #endregion
        #endregion
    }
}
