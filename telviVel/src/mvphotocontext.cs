/*
 * Builds and drives the photo context menu that sits in the main window's "popupPhoto" popup,
 * using the current selection of the main visual list box. The constructor grabs the main window,
 * its list box and the engine's enhance support flags. On load, InitAll sets which items show and
 * which enhance and duration entries are checked, based on how many items are selected, whether
 * any is missing or a video, and their stored settings. The click handlers close the popup and
 * then either open the modal MVPhotoDialog on a tab or write new values to the selected visuals
 * and the engine. Most handlers pause thumbnail generation and resume it when done.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using Toolbox;

namespace telviVel
{
    /// <summary>
    /// Interaction logic for MVPhotoContext.xaml
    /// </summary>
    public partial class MVPhotoContext : UserControl
    {
        /// <summary>
        /// Assumes the application's main window is an MVMain; its list box selection is the input
        /// for every menu decision in this control.
        /// </summary>
        private MVMain                      _mainWindow;
        private DragDropListBox             _mainWindowVisualListBox;
        /// <summary>
        /// Stays null until MVPhotoContext_Loaded runs, so CloseContextMenu and the rotate handler
        /// depend on the control having loaded first.
        /// </summary>
        private System.Windows.Controls.Primitives.Popup  _parentVisualPopup;
        /// <summary>
        /// These three true defaults are overwritten in the constructor by the engine's
        /// configuration; InitEnhanceMenu uses them to decide which enhance entries can appear.
        /// </summary>
        private bool                        _bEnableRedEye                  = true;
        private bool                        _bEnableAutoEnhance             = true;
        private bool                        _bEnableNoiseRemove             = true;

        public MVPhotoContext()
        {
            InitializeComponent();

            _mainWindow                     = (MVMain)System.Windows.Application.Current.MainWindow;
            _mainWindowVisualListBox        = _mainWindow.listboxMainVisual;

            // Read only once, when the control is built; no code here reads the engine flags
            // again, so a later engine change is not reflected until a new instance is created.
            App.mvEngine.GetImageEnhanceConfig(
                out _bEnableRedEye,
                out _bEnableAutoEnhance,
                out _bEnableNoiseRemove);
        }

        private void MVPhotoContext_Loaded(object sender, RoutedEventArgs e)
        {
            // Looked up at load time from the main window's resources; InitAll then sets the menu
            // for the selection as it is at that moment.
            _parentVisualPopup              = (System.Windows.Controls.Primitives.Popup)_mainWindow.FindResource("popupPhoto");

            InitAll();
        }

        //
        // force focus: cannot use this method before visual is loaded
        //
        internal void FocusFirstItem()
        {
            // Picks the first menu item that is visible, so the focus lands on whichever entry
            // InitMenuItems left showing for the current selection.
            MenuItem firstItem          = null;
            foreach(MenuItem item in menuPhotoCommands.Items)
            {
                if(item.Visibility == Visibility.Visible)
                {
                    firstItem           = item;
                    break;
                }
            }

            // Briefly captures the mouse to the item, focuses it, then releases the capture, the
            // same sequence the rotate handler uses to put focus back on its item.
            Mouse.Capture(firstItem);
            firstItem.Focus();
            Mouse.Capture(null);
        }

        //
        // init UI status
        //
        internal void InitAll()
        {
            // Order matters: InitEnhanceMenu runs after InitMenuItems, so its collapse of the
            // whole enhance entry, when the engine supports none of the three features, wins over
            // the visibility InitMenuItems set.
            InitMenuItems();
            InitEnhanceMenu();
            InitDurationMenu();
        }

        //
        // init menu items
        //
        private void InitMenuItems()
        {
            bool bMissingFileSelected   = false;
            int iPictureCount           = 0;
            int iVideoCount             = 0;

            // One pass over the selection notes whether any item is missing and counts videos and
            // pictures; every item that is not a video counts as a picture.
            foreach(VisualSource visualSource in _mainWindowVisualListBox.SelectedItems)
            {
                // one file selected, it's removed
                if (visualSource.IsMissing)
                {
                    bMissingFileSelected    = true;
                }

                // selected files contain pictures or videos
                if (visualSource.IsVideo)
                {
                    iVideoCount++;
                }
                else
                {
                    iPictureCount++;
                }
            }

            // With an empty selection neither branch runs, so all visibilities and txtFileList
            // keep whatever values they had before.
            if (_mainWindowVisualListBox.SelectedItems.Count == 1)
            {
                SetButtonsVisibility(true, bMissingFileSelected);
            }
            else if (_mainWindowVisualListBox.SelectedItems.Count > 1)
            {
                if(bMissingFileSelected)
                {
                    // One missing file in a multi-selection is enough to hide every editing entry;
                    // the rotate, enhance and duration entries are then left collapsed by
                    // SetButtonsVisibility.
                    SetButtonsVisibility(false, true);
                }
                else
                {
                    SetButtonsVisibility(false, false);

                    // only rotate images
                    if(iVideoCount > 0)
                    {
                        menuitemRotate.Visibility           = Visibility.Collapsed;
                        menuitemEnhance.Visibility          = Visibility.Collapsed;
                        menuitemDuration.Visibility         = Visibility.Collapsed;
                    }
                    else
                    {
                        menuitemRotate.Visibility           = Visibility.Visible;
                        menuitemEnhance.Visibility          = Visibility.Visible;
                        menuitemDuration.Visibility         = Visibility.Visible;
                    }
                }
          
                // file list
                txtFileList.Text    = GetSelectionDescription(iPictureCount, iVideoCount);
            }
        }

        /// <summary>
        /// Sets the visibility of each entry for four cases: one item or several, with or without a
        /// missing file. In the multi-selection case without a missing file, rotate, enhance and
        /// duration are left for the caller to set.
        /// </summary>
        private void SetButtonsVisibility(bool isOneVisualSelected, bool isMissingFileSelected)
        {
            if (isOneVisualSelected)
            {
                // A single missing file keeps only its name, locate and remove-all, so the user
                // can find the file again or clear the list.
                if (isMissingFileSelected)
                {
                    menuitemPreview.Visibility              = Visibility.Collapsed;
                    menuitemRotate.Visibility               = Visibility.Collapsed;
                    menuitemCaption.Visibility              = Visibility.Collapsed;
                    menuitemMagicSpot.Visibility            = Visibility.Collapsed;
                    menuitemEnhance.Visibility              = Visibility.Collapsed;
                    menuitemDuration.Visibility             = Visibility.Collapsed;
                    menuitemShuffle.Visibility              = Visibility.Collapsed;
                    txtFileName.Visibility                  = Visibility.Visible;
                    txtFileDimension.Visibility             = Visibility.Collapsed;
                    txtFileList.Visibility                  = Visibility.Collapsed;
                    menuitemLocate.Visibility               = Visibility.Visible;
                    menuitemRemoveAll.Visibility            = Visibility.Visible;
                }
                else
                {
                    menuitemPreview.Visibility              = Visibility.Visible;
                    menuitemRotate.Visibility               = Visibility.Visible;
                    menuitemCaption.Visibility              = Visibility.Visible;
                    menuitemEnhance.Visibility              = Visibility.Visible;
                    menuitemDuration.Visibility             = Visibility.Visible;
                    menuitemShuffle.Visibility              = Visibility.Collapsed;
                    txtFileName.Visibility                  = Visibility.Visible;
                    txtFileDimension.Visibility             = Visibility.Visible;
                    txtFileList.Visibility                  = Visibility.Collapsed;
                    menuitemLocate.Visibility               = Visibility.Collapsed;
                    menuitemRemoveAll.Visibility            = Visibility.Collapsed;

                    //
                    // MagicSpot button
                    //
                    if(App.mvEngine.IsForFamily((uint)DEV_OPTIONS_FAMILY_FOR_CLIENT.TALMEDOR_FAMILY_OF_CHANNEL))
                    {
                        menuitemMagicSpot.Visibility        = Visibility.Collapsed;
                    }
                    else 
                    {
                        menuitemMagicSpot.Visibility        = Visibility.Visible;
                    }
                }
            }
            else
            {
                // For several items, preview, caption, MagicSpot, file name and dimension are
                // always hidden and shuffle plus the file list summary are shown.
                if (isMissingFileSelected)
                {
                    menuitemPreview.Visibility              = Visibility.Collapsed;
                    menuitemRotate.Visibility               = Visibility.Collapsed;
                    menuitemCaption.Visibility              = Visibility.Collapsed;
                    menuitemMagicSpot.Visibility            = Visibility.Collapsed;
                    menuitemEnhance.Visibility              = Visibility.Collapsed;
                    menuitemDuration.Visibility             = Visibility.Collapsed;
                    menuitemShuffle.Visibility              = Visibility.Visible;
                    txtFileName.Visibility                  = Visibility.Collapsed;
                    txtFileDimension.Visibility             = Visibility.Collapsed;
                    txtFileList.Visibility                  = Visibility.Visible;
                }
                else
                {
                    menuitemPreview.Visibility              = Visibility.Collapsed;
                    menuitemCaption.Visibility              = Visibility.Collapsed;
                    menuitemMagicSpot.Visibility            = Visibility.Collapsed;
                    menuitemShuffle.Visibility              = Visibility.Visible;
                    txtFileName.Visibility                  = Visibility.Collapsed;
                    txtFileDimension.Visibility             = Visibility.Collapsed;
                    txtFileList.Visibility                  = Visibility.Visible;
                }

                // Locate and remove-all apply only to a single missing file, so every
                // multi-selection hides them.
                menuitemLocate.Visibility                   = Visibility.Collapsed;
                menuitemRemoveAll.Visibility                = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Picks a localized summary format by count. Example: 3 pictures and 2 videos gives the
        /// PicManyVidMany format filled with 3 and 2. With no pictures, or exactly 1 picture and no
        /// video, no branch matches and the empty string is returned.
        /// </summary>
        private string GetSelectionDescription(int pictureCount, int videoCount)
        {
            string description = "";

            if (pictureCount == 1)
            {
                if (videoCount == 1)
                {
                    description = Properties.Resources.MVGeneralLblVisSelectionPicOneVidOne;
                }
                else if (videoCount > 1)
                {
                    description = String.Format(Properties.Resources.MVGeneralLblVisSelectionPicOneVidMany, videoCount);
                }
            }
            else if (pictureCount > 1)
            {
                if (videoCount == 0)
                {
                    description = String.Format(Properties.Resources.MVGeneralLblVisSelectionPicMany, pictureCount);
                }
                else if (videoCount == 1)
                {
                    description = String.Format(Properties.Resources.MVGeneralLblVisSelectionPicManyVidOne, pictureCount);
                }
                else if (videoCount > 1)
                {
                    description = String.Format(Properties.Resources.MVGeneralLblVisSelectionPicManyVidMany, pictureCount, videoCount);
                }
            }

            return description;
        }

        /// <summary>
        /// Opens the dialog modally with the main window as owner on the given tab, so the calling
        /// handler continues only after the dialog closes.
        /// </summary>
        private void OpenPhotoDialog(PHOTO_DIALOG_TAB mode)
        {
            MVPhotoDialog win = new MVPhotoDialog();
            win.CurrentTab = mode;
            win.Owner = _mainWindow;
            win.ShowDialog();
        }

        //
        // init enhance menu
        //
        private void InitEnhanceMenu()
        {
            //
            // 支持情况处理
            //
            if(!_bEnableRedEye && !_bEnableAutoEnhance && !_bEnableNoiseRemove)
            {
                // None of the three enhance features is supported, so the whole entry is hidden
                // and the check states below are skipped.
                menuitemEnhance.Visibility                  = Visibility.Collapsed;
                return;
            }
            
            // Each unsupported feature hides only its own sub-entry; nothing here sets a sub-entry
            // back to visible.
            if(!_bEnableRedEye)
            {
                menuitemEnhanceRedEye.Visibility            = Visibility.Collapsed;
            }

            if(!_bEnableAutoEnhance)
            {
                menuitemEnhanceAuto.Visibility              = Visibility.Collapsed;
            }

            if(!_bEnableNoiseRemove)
            {
                menuitemEnhanceNoise.Visibility             = Visibility.Collapsed;
            }

            //
            // 选择情况处理
            //
            if (_mainWindowVisualListBox.SelectedItems.Count == 1)
            {
                // For one item, each check mark shows that visual's own stored flag, where 1 means
                // on and any other value means off.
                VisualSource selectedVisual                 = (VisualSource)_mainWindowVisualListBox.SelectedItem;

                // checked
                menuitemEnhanceRedEye.IsChecked             = (selectedVisual.RedEye == 1 ? true : false);
                menuitemEnhanceAuto.IsChecked               = (selectedVisual.AutoEnhance == 1 ? true : false);
                menuitemEnhanceNoise.IsChecked              = (selectedVisual.NoiseRemove == 1 ? true : false);

                return;
            }
            else if (_mainWindowVisualListBox.SelectedItems.Count > 1)
            {
                // For several items, a feature is checked only if no selected visual has it at 0.
                // The loop stops early once all three features are known to be off.
                bool bAllRedEyeSelected                     = true;
                bool bAllAutoEnhanceSelected                = true;
                bool bAllNoiseRemoveSelected                = true;

                foreach (VisualSource visual in _mainWindowVisualListBox.SelectedItems)
                {
                    if (visual.RedEye == 0)
                    {
                        bAllRedEyeSelected = false;
                    }

                    if (visual.AutoEnhance == 0)
                    {
                        bAllAutoEnhanceSelected = false;
                    }

                    if (visual.NoiseRemove == 0)
                    {
                        bAllNoiseRemoveSelected = false;
                    }

                    if(!bAllRedEyeSelected && !bAllAutoEnhanceSelected && !bAllNoiseRemoveSelected)
                    {
                        break;
                    }
                }

                // checked
                menuitemEnhanceNoise.IsChecked              = (bAllNoiseRemoveSelected ? true : false);
                // Example: if RedEye is 1 on two selected visuals and 0 on a third,
                // bAllRedEyeSelected ends false and the red-eye entry is unchecked.
                menuitemEnhanceAuto.IsChecked               = (bAllAutoEnhanceSelected ? true : false);
                menuitemEnhanceRedEye.IsChecked             = (bAllRedEyeSelected ? true : false);
            }
        }

        //
        // init duration menu
        //
        private void InitDurationMenu()
        {
            // normalized all
            foreach (MenuItem item in menuitemDuration.Items)
            {
                // Clearing every check first means a multi-selection with mixed durations ends
                // with no entry checked.
                item.IsChecked = false;
            }

            if (_mainWindowVisualListBox.SelectedItems.Count == 1)
            {
                VisualSource selectedVisual             = (VisualSource)_mainWindowVisualListBox.SelectedItem;

                // The enum value is used directly as the submenu index, so the duration items must
                // stay in the same order as the MIN_DURATION_PER_PIC values, with value N at
                // position N.
                int durationFlag                        = (int)selectedVisual.MinDurationPerPic;
                ((MenuItem)menuitemDuration.Items[durationFlag]).IsChecked = true;
                return;
            }
            else if (_mainWindowVisualListBox.SelectedItems.Count > 1)
            {
                // The first selected visual is the reference; one different duration is enough to
                // stop the comparison.
                VisualSource visualFirst                = (VisualSource)_mainWindowVisualListBox.SelectedItems[0];
                bool isAllEqual                         = true;

                foreach (VisualSource visual in _mainWindowVisualListBox.SelectedItems)
                {
                    if (visual.MinDurationPerPic != visualFirst.MinDurationPerPic)
                    {
                        isAllEqual                      = false;
                        break;
                    }
                }

                // A check is set only when every selected visual has the same duration; otherwise
                // all entries stay cleared.
                if (isAllEqual)
                {
                    int durationFlag                    = (int)visualFirst.MinDurationPerPic;
                    ((MenuItem)menuitemDuration.Items[durationFlag]).IsChecked = true;
                }

                return;
            }

        }

        private void CloseContextMenu()
        {
            // Hiding the popup before each action keeps it from staying open over the dialog or
            // the updated list.
            _parentVisualPopup.IsOpen   = false;
        }

        private void menuitemPreview_Click(object sender, RoutedEventArgs e)
        {
            CloseContextMenu();
            OpenPhotoDialog(PHOTO_DIALOG_TAB.PREVIEW);
        }

        /// <summary>
        /// Pauses thumbnail generation and background analysis around the rotation, then resumes
        /// them in the reverse order once the rotation returns.
        /// </summary>
        private void menuitemRotate_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();
            App.mvEngine.PauseBGAnalysis();

            // . for images
            _mainWindow.RotateClockWise(_mainWindowVisualListBox);

            // Unlike the other handlers, rotate reopens the popup and puts focus back on the
            // rotate entry, so the user can rotate again without reopening the menu.
            _parentVisualPopup.IsOpen                       = true;
            Mouse.Capture(menuitemRotate);
            menuitemRotate.Focus();
            Mouse.Capture(null);

            App.mvEngine.ResumeBGAnalysis();
            App.mvThumbManager.ResumeThumbGenerating();
        }

        private void menuitemCaption_Click(object sender, RoutedEventArgs e)
        {
            CloseContextMenu();

            //
            // check limit
            //
            int reachLimit          = 0;
            // reachLimit comes back as 1 when the text customization limit has been reached; in
            // that case the upgrade form is shown instead of the caption tab.
            App.mvEngine.IsLimited((int)LIMIT_TYPE.LIMIT_TEXT_CUSTOMIZE, out reachLimit);
            if (reachLimit == 1)
            {
                TYPE_OF_HTML htmlType       = TYPE_OF_HTML.NORMAL;
                // The upgrade form's page type switches to PERSONALIZE only when the engine
                // reports this audience option.
                if (App.mvEngine.IsForWhom((uint)DEV_OPTIONS_FOR_WHOM.TALMEDOR_For_CALTADOR))
                {
                    htmlType                = TYPE_OF_HTML.PERSONALIZE;
                }

                UpgradeWinForm beFull       = new UpgradeWinForm(htmlType);
                beFull.SetOwnerForEnterKeyDialog(_mainWindow);
                Utils.ShowWinForm(beFull, _mainWindow);
            }
            else
            {
                // Under the limit, the caption tab opens at once and the method returns, skipping
                // the re-check below.
                OpenPhotoDialog(PHOTO_DIALOG_TAB.CAPTION);

                return;
            }

            // Checks the limit again once the upgrade form call returns; if the limit no longer
            // applies, the caption tab is opened after all.
            App.mvEngine.IsLimited((int)LIMIT_TYPE.LIMIT_TEXT_CUSTOMIZE, out reachLimit);
            if(reachLimit == 0)
            {
                OpenPhotoDialog(PHOTO_DIALOG_TAB.CAPTION);
            }
        }

        private void menuitemMagicSpot_Click(object sender, RoutedEventArgs e)
        {
            CloseContextMenu();

            //
            // check limit
            //
            int reachLimit          = 0;
            // Same flow as the caption handler, using the MagicSpot limit and always the NORMAL
            // upgrade page.
            App.mvEngine.IsLimited((int)LIMIT_TYPE.LIMIT_MAGIC_SPOT, out reachLimit);
            if(reachLimit == 1)
            {
                //
                // UpgradeWinForm
                //
                UpgradeWinForm beFull               = new UpgradeWinForm(TYPE_OF_HTML.NORMAL);
                beFull.SetOwnerForEnterKeyDialog(_mainWindow);
                Utils.ShowWinForm(beFull, _mainWindow);
            }
            else
            {
                OpenPhotoDialog(PHOTO_DIALOG_TAB.MAGICSPOT);

                return;
            }

            // Re-checks after the upgrade form; a result of 0 opens the MagicSpot tab.
            App.mvEngine.IsLimited((int)LIMIT_TYPE.LIMIT_MAGIC_SPOT, out reachLimit);
            if (reachLimit == 0)
            {
                OpenPhotoDialog(PHOTO_DIALOG_TAB.MAGICSPOT);
            }
        }

        private void menuitemEnhance_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();

            CloseContextMenu();

            MenuItem selectedMenuItem                   = (MenuItem)sender;
            // The new value for the chosen feature comes from the clicked entry's IsChecked as it
            // stands when the handler runs: 1 when checked, 0 otherwise.
            int actionFlag                              = selectedMenuItem.IsChecked ? 1 : 0;

            if (_mainWindowVisualListBox.SelectedItems.Count > 0)
            {
                VisualSourceList visualList             = new VisualSourceList();
                foreach (VisualSource visual in _mainWindowVisualListBox.SelectedItems)
                {
                    // Videos are skipped, so they are neither changed nor passed to the engine.
                    if (!visual.IsVideo)
                    {
                        // The clicked entry's name picks the field to set; a picture is still
                        // added to the list when the name matches none of the cases, with its
                        // values unchanged.
                        switch (selectedMenuItem.Name)
                        {
                            case "menuitemEnhanceRedEye":
                                visual.RedEye                   = actionFlag;
                                break;

                            case "menuitemEnhanceAuto":
                                visual.AutoEnhance              = actionFlag;
                                break;

                            case "menuitemEnhanceNoise":
                                visual.NoiseRemove              = actionFlag;
                                break;
                        }

                        visualList.Add(visual);
                    }
                }

                //
                // call engine API
                //
                _mainWindow.EnhanceImage(visualList);
            }

            App.mvThumbManager.ResumeThumbGenerating();
        }

        private void menuitemEnhance_MouseEnter(object sender, MouseEventArgs e)
        {
            // Opening the submenu on hover, together with the handled mouse-down below, lets the
            // user reach the enhance options without clicking the parent entry.
            menuitemEnhance.IsSubmenuOpen = true;
        }

        private void menuitemEnhance_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void menuitemEnhance_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Marks the press on the parent entry as handled, so the event routing goes no further
            // for that mouse-down.
            e.Handled = true;
        }

        private void menuitemDuration_Click(object sender, RoutedEventArgs e)
        {
            App.mvThumbManager.PauseThumbGenerating();

            CloseContextMenu();

            // The clicked entry's name chooses both the seconds value sent to the engine and the
            // enum stored on the visual.
            MenuItem selectedMenuItem                       = (MenuItem)sender;

            if (_mainWindowVisualListBox.SelectedItems.Count > 0)
            {
                // Every selected item gets the same duration, with the engine updated first and
                // then the visual's own value.
                foreach (VisualSource visual in _mainWindowVisualListBox.SelectedItems)
                {
                    switch (selectedMenuItem.Name)
                    {
                        case "menuitemDurationAuto":
                            // Auto sends 0.0 seconds to the engine and stores DEFAULT on the
                            // visual.
                            App.mvEngine.SetImageMinSegDur(visual.ID, 0.0);
                            visual.MinDurationPerPic    = MIN_DURATION_PER_PIC.DEFAULT;
                            break;

                        case "menuitemDuration1Sec":
                            App.mvEngine.SetImageMinSegDur(visual.ID, 1.0);
                            visual.MinDurationPerPic    = MIN_DURATION_PER_PIC.TYPE_ONE;
                            break;

                        case "menuitemDuration2Sec":
                            App.mvEngine.SetImageMinSegDur(visual.ID, 2.0);
                            visual.MinDurationPerPic    = MIN_DURATION_PER_PIC.TYPE_TWO;
                            break;

                        case "menuitemDuration3Sec":
                            App.mvEngine.SetImageMinSegDur(visual.ID, 3.0);
                            visual.MinDurationPerPic    = MIN_DURATION_PER_PIC.TYPE_THREE;
                            break;

                        case "menuitemDuration4Sec":
                            App.mvEngine.SetImageMinSegDur(visual.ID, 4.0);
                            visual.MinDurationPerPic    = MIN_DURATION_PER_PIC.TYPE_FOUR;
                            break;

                        case "menuitemDuration5Sec":
                            App.mvEngine.SetImageMinSegDur(visual.ID, 5.0);
                            visual.MinDurationPerPic    = MIN_DURATION_PER_PIC.TYPE_FIVE;
                            break;

                        case "menuitemDuration6Sec":
                            App.mvEngine.SetImageMinSegDur(visual.ID, 6.0);
                            visual.MinDurationPerPic    = MIN_DURATION_PER_PIC.TYPE_SIX;
                            break;

                        case "menuitemDuration7Sec":
                            App.mvEngine.SetImageMinSegDur(visual.ID, 7.0);
                            visual.MinDurationPerPic    = MIN_DURATION_PER_PIC.TYPE_SEVEN;
                            break;

                        case "menuitemDuration8Sec":
                            App.mvEngine.SetImageMinSegDur(visual.ID, 8.0);
                            visual.MinDurationPerPic    = MIN_DURATION_PER_PIC.TYPE_EIGHT;
                            break;

                        case "menuitemDuration9Sec":
                            App.mvEngine.SetImageMinSegDur(visual.ID, 9.0);
                            visual.MinDurationPerPic    = MIN_DURATION_PER_PIC.TYPE_NINE;
                            break;

                        case "menuitemDuration10Sec":
                            App.mvEngine.SetImageMinSegDur(visual.ID, 10.0);
                            visual.MinDurationPerPic    = MIN_DURATION_PER_PIC.TYPE_TEN;
                            break;

                        // An entry name that matches none of the cases changes nothing for that
                        // visual.
                        default:
                            break;
                    }
                }
            }

            App.mvThumbManager.ResumeThumbGenerating();
        }

        private void menuitemDuration_MouseEnter(object sender, MouseEventArgs e)
        {
            // Same hover behaviour as the enhance entry: the duration submenu opens without a
            // click.
            menuitemDuration.IsSubmenuOpen = true;
        }

        private void menuitemDuration_MouseLeave(object sender, MouseEventArgs e)
        {
        }

        private void menuitemDuration_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Same as the enhance entry: the press on the parent entry is marked handled and goes
            // no further.
            e.Handled = true;
        }

        private void menuitemShuffle_Click(object sender, RoutedEventArgs e)
        {
            // Logs the action, pauses thumbnail generation, and resumes it once the main window
            // has shuffled the selection.
            Utils.MVLOG("shuffle visual via context menu");
            App.mvThumbManager.PauseThumbGenerating();

            CloseContextMenu();
            _mainWindow.ShuffleSelectedVisuals();

            App.mvThumbManager.ResumeThumbGenerating();
        }

        private void menuitemRemove_Click(object sender, RoutedEventArgs e)
        {
            // Logs, closes the popup, then lets the main window remove the selected visual.
            Utils.MVLOG("remove visual via context menu");

            CloseContextMenu();
            _mainWindow.RemoveVisual();
        }

        private void menuitemRemoveAll_Click(object sender, RoutedEventArgs e)
        {
            // Pauses thumbnail generation while the main window removes all visuals, and resumes
            // it afterwards.
            Utils.MVLOG("remove all visual via context menu");
            App.mvThumbManager.PauseThumbGenerating();

            CloseContextMenu();
            _mainWindow.RemoveVisualAll();

            App.mvThumbManager.ResumeThumbGenerating();
        }

        private void menuitemLocate_Click(object sender, RoutedEventArgs e)
        {
            // Used for a single missing file, the only case in which SetButtonsVisibility shows
            // locate; thumbnail generation is paused during the main window's locate call.
            Utils.MVLOG("locate visual via context menu");
            App.mvThumbManager.PauseThumbGenerating();

            CloseContextMenu();
            _mainWindow.LocateVisual();

            App.mvThumbManager.ResumeThumbGenerating();
        }

    }
}
