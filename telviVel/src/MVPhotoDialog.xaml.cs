/*
 * Lets the user step through the still pictures of the main window's visual list and, for each
 * one, preview it, set its pan-and-zoom (magic spot) frames and edit a caption. Picking a picture
 * saves the previous picture's pending edits, freezes the panes and starts a 300 ms debounce
 * timer. That timer hands off to a state-machine timer that loads the thumbnail, runs analysis
 * behind a blocking progress bar if needed, and then applies the picture's stored settings to the
 * UI. A tab switch saves the leaving tab's edits to the engine and moves shared visuals between
 * the tab grids, deferring their setup to the next layout pass. Closing saves the current tab,
 * resumes background analysis and detaches the list filter that the constructor added.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

using Toolbox;
using telviVel;

namespace telviVel
{
    /// <summary>
    /// Interaction logic for MVPhotoDialog.xaml
    /// </summary>
    public partial class MVPhotoDialog : Dialog
    {
        /// <summary>
        /// Duration handed to MagicSpotControl.ShowPreview by PlayPreview.
        /// </summary>
        private const double _magicSpotPreviewDur = 4000.0;	// play 4 seconds in magic spot window
        /// <summary>
        /// Fallback caption font string. InitCaption uses it when the engine returns no font, and
        /// SetImageCaptionPropertiesToUI uses it when parsing the stored string throws.
        /// </summary>
        private const String DEFAULT_CAPTION_LOGFONT = "-29,0,0,0,400,0,0,0,0,3,2,1,34,Arial";
        /// <summary>
        /// Chooses what timer_Tick does. Its only state is set by SwitchToCaptionTab, which may
        /// need to undo a tab change when the caption feature is limited.
        /// </summary>
        private enum TIMERSTATE
        {
            REVERTPREVTAB = 0
        }

        /// <summary>
        /// Main window, taken from Application.Current.MainWindow. It shares the selected visual,
        /// rotation, enhancement and the global caption color and font with this dialog.
        /// </summary>
        private MVMain _mainWindow;
        /// <summary>
        /// Read by Loaded to choose the opening tab, then kept in step by
        /// tabctrlPicture_SelectionChanged. The enum value is cast to and from the tab control's
        /// index, so its order must match the order of the tab items.
        /// </summary>
        public PHOTO_DIALOG_TAB CurrentTab
        {
            get { return _curTab; }
            set { _curTab = value; }
        }
        private PHOTO_DIALOG_TAB _curTab;
        /// <summary>
        /// Tab that was left in the last tab change. timer_Tick reselects it when the caption
        /// feature stays limited.
        /// </summary>
        private PHOTO_DIALOG_TAB _prevTab;
        /// <summary>
        /// Picture whose settings the panes show and into which every save writes. SelectNewPicture
        /// replaces it, and several methods resync it from the list box when it is null or
        /// different.
        /// </summary>
        private VisualSource _curPicture;
        /// <summary>
        /// True between the KenBurns started and ended events. PlayPreview uses it to toggle play
        /// and stop, and the radio handlers use it to avoid storing preview frames as user frames.
        /// </summary>
        private bool _isPreviewPlaying;

        /// <summary>
        /// Drag state recorded on mouse down: window-relative mouse point plus the caption's
        /// starting Top margin (in _startDragHeight) and Left margin (in _startDragWidth). Each
        /// move is computed from this start rather than accumulated step by step.
        /// </summary>
        private bool _isStartDragCaption;
        private Point _startDragCaptionPoint;
        private double _startDragHeight;
        private double _startDragWidth;
        //captions color and logfont
        private uint _captionColor;
        /// <summary>
        /// Caption font as a log-font string that LOGFONT parses and rebuilds; the color beside it
        /// is a hex RGB value converted with Utils.GetColorFromHex.
        /// </summary>
        private String _captionLogFont = "";
        //captions position X and Y
        private double _captionOffsetX;
        /// <summary>
        /// Offsets, width and height are fractions of the caption container's size. For example, an
        /// X offset of 0.1 on a 640-pixel-wide container places the caption 64 pixels from the
        /// left.
        /// </summary>
        private double _captionOffsetY;
        //captions width, height, aligment and for Apect Ratio. NOTE captions aligmnet not implemented yet.
        private double _captionWidth;
        private double _captionHeight;
        private uint _captionAlign;
        /// <summary>
        /// Set in the constructor to 0 when the output aspect ratio is exactly 4:3 and 1 otherwise.
        /// InitCaption never overwrites it.
        /// </summary>
        private uint _captionForAR;
        /// <summary>
        /// True only while the caption tab is active. It gates caption dragging in the mouse
        /// handlers.
        /// </summary>
        private bool _isCaptionMovable;
        /// <summary>
        /// Replaced in the constructor by the main window's ratio. It is compared by exact equality
        /// with 4/3 and 16/9.
        /// </summary>
        private double _outputAspectRatio = 1.3333333333333333; // defaults to 4:3
        //for change in caption
        private String _originalCaption = "";
        /// <summary>
        /// Snapshot taken in InitCaption. IsCaptionChanged compares the working values against it,
        /// so CaptionSubmit writes to the engine only when something differs.
        /// </summary>
        private uint _originalCaptionColor;
        private String _originalCaptionLogFont = "";
        private double _originalCaptionOffsetX;
        private double _originalCaptionOffsetY;
        private double _originalCaptionWidth;
        private double _originalCaptionHeight;
        private uint _originalCaptionAlign;
        private uint _originalCaptionForAR;

        /// <summary>
        /// Debounce timer. Each new selection stops and restarts it, so rapid arrow-key movement
        /// through the list only loads the picture the user rests on for 300 ms.
        /// </summary>
        private DispatcherTimer _selectTimer;
        /// <summary>
        /// Set by ApplyPicInfo once a picture's settings are on screen. SavePicInfo and Closing
        /// save only while it is true, so a picture still loading never receives the frozen,
        /// cleared pane values.
        /// </summary>
        private bool _bSelectedNotSaved;
        /// <summary>
        /// Drives the CHANGE_STATE machine in _changeSrcTimer_Tick. Its interval is 100 ms when it
        /// first starts and 300 ms while polling analysis.
        /// </summary>
        private DispatcherTimer _changeSrcTimer;
        /// <summary>
        /// Stages of loading a newly selected picture: begin, load thumbnail and info and maybe
        /// start analysis, poll until analysis is done, apply to the UI, then idle.
        /// </summary>
        private enum CHANGE_STATE
        {
            CHANGE_IDLE = 0,
            CHANGE_BEGIN,
            LOAD_SELECTED,
            WAIT_ANALYSIS,
            APPLY_SELECTED
        }
        private CHANGE_STATE _changeState;
        private TIMERSTATE _timerState;
        /// <summary>
        /// Idle-priority one-shot timer used only for the REVERTPREVTAB action.
        /// </summary>
        private DispatcherTimer _timer;
        /// <summary>
        /// Kept so that Closing can remove the same delegate from the application-wide
        /// VisualSourceCVS resource.
        /// </summary>
        private FilterEventHandler _visualSourceFilter;
        /// <summary>
        /// Rotated bitmap that SetPicDisplayToPreview puts on all three image surfaces.
        /// </summary>
        private TransformedBitmap _picDisplay;

        /// <summary>
        /// Created on the first analysis and reused afterwards. _bBlocked is true while the bar is
        /// in gridMain, and the key handlers swallow input during that time.
        /// </summary>
        private BlockingProgressBar _blkProgBar;
        private Boolean _bBlocked;

        // -------- image enhance ------
        private bool _bEnableImageEnhance = true;
        /// <summary>
        /// Per-feature flags filled by CustomConfiguration from the engine. SetupEnhanceMenu
        /// collapses the menu items whose flag is false.
        /// </summary>
        private bool _bEnableRedEye = true;
        private bool _bEnableAutoEnhance = true;
        private bool _bEnableNoiseRemove = true;

        /// <summary>
        /// constructor
        /// </summary>
        public MVPhotoDialog()
        {
            // set ui
            Utils.MVLOG("video dialog constructor");
            // XAML elements must exist before the following lines touch MagicSpotControl,
            // tabMagicSpot or btnEnhance.
            InitializeComponent();

            // The cast requires the application's main window to be an MVMain.
            _mainWindow = (MVMain)Application.Current.MainWindow;
            _timer = new DispatcherTimer(DispatcherPriority.SystemIdle);

            // Filters the shared VisualSourceCVS so the picture list only accepts items that are
            // not video, missing or unsupported. The filter is attached to an application-level
            // resource, so Closing must detach it.
            CollectionViewSource visualsrc = (CollectionViewSource)Application.Current.Resources["VisualSourceCVS"];
            visualsrc.Filter += _visualSourceFilter = new FilterEventHandler(
                delegate(object sender, FilterEventArgs ev)
                {                    
                    VisualSource vis = (VisualSource)ev.Item;
                    ev.Accepted = (!vis.IsVideo && !vis.IsMissing && !vis.IsUnsupported);
                });

            // Both the magic spot control and the caption logic follow the main window's output
            // aspect ratio.
            MagicSpotControl.AspectRatio = _mainWindow.AspectRatio;
            _outputAspectRatio = _mainWindow.AspectRatio;
            // Exact comparison with 4/3: a 16:9 ratio of about 1.778 gives 1, and 4:3 gives 0.
            _captionForAR = (uint)(_outputAspectRatio == 1.3333333333333333 ? 0 : 1);
            //NOTE change UI here for custom for classic
            CustomConfiguration();
            Utils.MVLOG("- done");
        }

        private void CustomConfiguration()
        {
            // When the engine reports family 1, the magic spot tab is collapsed and an alternate
            // window title is used.
            if (App.mvEngine.IsForFamily(1))
            {
                //for Classic hide MagicSpot
                tabMagicSpot.Visibility = Visibility.Collapsed;
                //change the title
                this.Title = telviVel.Properties.Resources.MVPhotoDialogWindowTitle1;
            }

            //for image enhance
            App.mvEngine.GetImageEnhanceConfig(out _bEnableRedEye, out _bEnableAutoEnhance, out _bEnableNoiseRemove);
            // The enhance button is hidden only when all three enhancement features are off. If
            // any one is on, the button stays and SetupEnhanceMenu trims the menu.
            _bEnableImageEnhance = _bEnableRedEye || _bEnableAutoEnhance || _bEnableNoiseRemove;
            if (!_bEnableImageEnhance)
            {
                // hide image enhance button
                btnEnhance.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// window_Loaded()
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MVPhotoDialog_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded runs before ContentRendered. The first picture is loaded from
            // ContentRendered, after the window has rendered once.
            Utils.MVLOG("Loading photo dialog, current tab=" + CurrentTab.ToString("G"));

            // Background analysis stays paused for the dialog's lifetime so the analysis started
            // in _changeSrcTimer_Tick is the engine's focus. Closing resumes it.
            App.mvEngine.PauseBGAnalysis();

            // Timers are created and hooked only once, so a repeated Loaded does not attach second
            // Tick handlers.
            if (_selectTimer == null)
            {
                _selectTimer = new DispatcherTimer(DispatcherPriority.SystemIdle);
                _selectTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
                _selectTimer.Tick += new EventHandler(SelectPicTimeout_Tick);
            }
            if (_changeSrcTimer == null)
            {
                _changeSrcTimer = new DispatcherTimer(DispatcherPriority.SystemIdle);
                _changeSrcTimer.Tick += new EventHandler(_changeSrcTimer_Tick);
            }
            // Starts on the same picture as the main window's selection.
            listboxPictureList.SelectedItem = (VisualSource)_mainWindow.listboxMainVisual.SelectedItem;
            // The enum value of CurrentTab is the tab index, so this opens the requested tab.
            tabctrlPicture.SelectedIndex = (int)CurrentTab;

            // Removing before adding keeps exactly one timer_Tick subscription. Delegates compare
            // equal by target and method, so the new delegate removes the earlier one.
            _timer.Tick -= new EventHandler(timer_Tick);
            _timer.Tick += new EventHandler(timer_Tick);
            Utils.MVLOG("- done");
        }

        void MVPhotoDialog_ContentRendered(object sender, EventArgs e)
        {
            // SelectNewPicture needs the timers that Loaded created, and it reads the list box
            // selection set there.
            SelectNewPicture();
            // Preview tab visuals are only arranged by SwitchToPreviewTab. Tab selection changes
            // are ignored before load, so the opening preview tab is set up here.
            if (CurrentTab == PHOTO_DIALOG_TAB.PREVIEW) // Show the preview tab containers as they are not visible on load
            {
                SwitchToPreviewTab();
            }
        }

        private void MVPhotoDialog_KeyDown(object sender, KeyEventArgs e)
        {
            // F1 opens help for the current tab and is handled even while the progress bar blocks
            // input.
            switch (e.Key)
            {
                case Key.F1:
                    if (CurrentTab == PHOTO_DIALOG_TAB.MAGICSPOT)
                    {
                        App.mvEngine.openHelpFile(MV_HELP_DOC_TYPE.MAGICSPOT);
                    }
                    else if (CurrentTab == PHOTO_DIALOG_TAB.CAPTION)
                    {
                        App.mvEngine.openHelpFile(MV_HELP_DOC_TYPE.PICTURE_CAPTION);
                    }
                    else
                    {
                        App.mvEngine.openHelpFile(MV_HELP_DOC_TYPE.WELCOME);
                    }
                    break;
            }

            // While analysis blocks the dialog, every other key is marked handled so it does not
            // reach the controls.
            if (_bBlocked)
            {
                e.Handled = true;
                return;
            }

            // Alt arrives as a system key, so it is read from SystemKey rather than Key. Holding
            // it on the magic spot tab makes frame resizing symmetrical until KeyUp clears it.
            switch (e.SystemKey)
            {
                case Key.LeftAlt:
                case Key.RightAlt:
                    if (CurrentTab == PHOTO_DIALOG_TAB.MAGICSPOT)
                    {
                        MagicSpotControl.IsSymmetricalResized = true;
                    }
                    break;
            }
        }

        private void MVPhotoDialog_KeyUp(object sender, KeyEventArgs e)
        {
            // Unlike KeyDown, KeyUp does not mark blocked keys handled; it just skips the Alt
            // release logic.
            if (_bBlocked)
            {
                return;
            }
            switch (e.SystemKey)
            {
                case Key.LeftAlt:
                case Key.RightAlt:
                    if (CurrentTab == PHOTO_DIALOG_TAB.MAGICSPOT)
                    {
                        MagicSpotControl.IsSymmetricalResized = false;
                    }
                    break;
            }
        }

        /// <summary>
        /// window_Closing()
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MVPhotoDialog_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            Utils.MVLOG("Closing photo dialog, current tab=" + CurrentTab.ToString("G"));

            // The if governs the whole switch. Nothing is saved unless ApplyPicInfo has put the
            // current picture's settings on screen.
            if (_bSelectedNotSaved)
            switch (CurrentTab)
            {
                case PHOTO_DIALOG_TAB.MAGICSPOT:
                    SaveMSpotPictureInfo(_curPicture, false);
                    break;
                case PHOTO_DIALOG_TAB.CAPTION:
                    CaptionSubmit(_curPicture);
                    break;
                case PHOTO_DIALOG_TAB.PREVIEW:
                    //nothing to do when closing the preview
                    break;
            }

            // Undoes the pause from Loaded.
            App.mvEngine.ResumeBGAnalysis();
            ((CollectionViewSource)Application.Current.Resources["VisualSourceCVS"]).Filter -= _visualSourceFilter;
            Utils.MVLOG("- done");
        }

        /// <summary>
        /// handling the selection of a new photo
        /// </summary>
        private void SelectNewPicture()
        {
            Utils.MVLOG("Change photo selection");

            // Stopping both timers and returning to CHANGE_BEGIN abandons any load still in
            // progress. A selection made during analysis polling therefore restarts the machine
            // for the new picture.
            _selectTimer.Stop();
            _changeSrcTimer.Stop();
            _changeState = CHANGE_STATE.CHANGE_BEGIN;

            // SavePicInfo must run before _curPicture is replaced, because it writes the panes'
            // current values into the outgoing picture.
            SavePicInfo();
            FreezePanes(true);
            _curPicture = (VisualSource)listboxPictureList.SelectedItem;
            // Keeps the main window's selection in step, because rotate and enhance act on the
            // main window's selected item.
            _mainWindow.listboxMainVisual.SelectedItem = _curPicture;
            // Shows the cached thumbnail at once. UpdatePictureDisplay later replaces it in
            // APPLY_SELECTED.
            _picDisplay = _curPicture.ThumbTransImg;
            SetPicDisplayToPreview();
            DataContext = _curPicture;

            // The load continues in SelectPicTimeout_Tick once the selection has been stable for
            // 300 ms.
            _selectTimer.Start();
        }

        private void listboxPictureList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Ignores changes before load or before the timers exist, and changes that only remove
            // items, such as a deselection.
            if (this.IsLoaded && (_selectTimer != null) && (_changeSrcTimer != null) && e.AddedItems.Count > 0)
            {
                // Reselecting the picture already shown does not restart a load.
                if (_curPicture != (VisualSource)listboxPictureList.SelectedItem)
                {
                    SelectNewPicture();
                }
            }
        }

        private void SelectPicTimeout_Tick(object sender, EventArgs e)
        {
            if (this.IsLoaded && (_selectTimer != null) && (_changeSrcTimer != null))
            {
                _selectTimer.Stop();
                // The list stays disabled until APPLY_SELECTED, so the picture cannot change
                // mid-load after the debounce has passed.
                listboxPictureList.IsEnabled = false;
                _changeSrcTimer.Stop();
                _changeSrcTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                _changeSrcTimer.Start();
            }
        }

        private void _changeSrcTimer_Tick(object sender, EventArgs e)
        {
            // Runs the states in a loop, so states that can finish at once fall through within one
            // tick. Only the analysis branches restart the timer and return. For an analysed
            // picture, BEGIN goes to LOAD, then APPLY, then IDLE in one tick. For an unanalysed
            // one, LOAD starts analysis and returns, WAIT rechecks every 300 ms, and then APPLY
            // runs.
            _changeSrcTimer.Stop();

            //working thru the states until idle
            while (_changeState != CHANGE_STATE.CHANGE_IDLE)
            {
                switch (_changeState)
                {
                    case CHANGE_STATE.CHANGE_BEGIN:
                        _changeState = CHANGE_STATE.LOAD_SELECTED;//continue all the way down
                        break;
                    case CHANGE_STATE.LOAD_SELECTED:
                        // Loads the thumbnail and info only when either is still missing.
                        if (!_curPicture.IsThumbLoaded || !_curPicture.IsInfoLoaded)
                        {
                            App.mvThumbManager.LoadVisual(_curPicture);
                        }
                        if (!App.mvEngine.IsMediaAnalyzed(_curPicture.ID))
                        {
                            // The blocking bar appears only when analysis has to run.
                            SetupBlockingProgressBar();
                            App.mvEngine.AnalysePic(_curPicture.ID);
                            _changeSrcTimer.Interval = new TimeSpan(0, 0, 0, 0, 300);
                            _changeState = CHANGE_STATE.WAIT_ANALYSIS;
                            _changeSrcTimer.Start();
                            Utils.MVLOG("change photo - going for analysis");
                            return;
                        }
                        _changeState = CHANGE_STATE.APPLY_SELECTED;//continue all the way down
                        break;
                    case CHANGE_STATE.WAIT_ANALYSIS:
                        // Not done yet: the timer is restarted with the same 300 ms interval and
                        // the state stays WAIT_ANALYSIS.
                        if (!App.mvEngine.IsDoneAnalyzePic(_curPicture.ID))
                        {
                            _changeSrcTimer.Start();
                            return;
                        }
                        // The bar is removed but kept for reuse by the next analysis.
                        if (_blkProgBar != null)
                        {
                            gridMain.Children.Remove(_blkProgBar);
                            _bBlocked = false;
                        }
                        // Analysis results are copied into the picture before APPLY_SELECTED reads
                        // them through InitMagicSpot.
                        GetTargetRectsFromDscrp();
                        _changeState = CHANGE_STATE.APPLY_SELECTED;//continue all the way down
                        Utils.MVLOG("change photo - applying to UI");
                        break;
                    case CHANGE_STATE.APPLY_SELECTED:
                        // Panes are unfrozen only after the display and settings are applied, so
                        // the user never edits a half-loaded picture.
                        UpdatePictureDisplay();
                        ApplyPicInfo();
                        listboxPictureList.IsEnabled = true;
                        FreezePanes(false);
                        _changeState = CHANGE_STATE.CHANGE_IDLE;//job is done
                        Utils.MVLOG("change photo - loaded");
                        break;
                    default:
                        break;
                }
            }
        }

        private void FreezePanes(Boolean bFreeze)
        {
            //panes will be disabled if freezing
            Boolean enableFlag = (!bFreeze);
            // Freezing on the magic spot tab swaps the editable control for the plain preview
            // image. On the caption tab it hides the caption grid and clears the text so the
            // previous picture's caption does not linger.
            if (bFreeze)
            {
                // hide image content when freezing
                if (CurrentTab == PHOTO_DIALOG_TAB.MAGICSPOT)
                {
                    MagicSpotControl.Visibility = Visibility.Hidden;
                    imgPreview.Visibility = Visibility.Visible;
                }
                else if (CurrentTab == PHOTO_DIALOG_TAB.CAPTION)
                {
                    gridPictureCaption.Visibility = Visibility.Hidden;
                    txtPictureCaption.Text = "";
                }
            }
            else
            {
                // show image content when unfreezing
                if (CurrentTab == PHOTO_DIALOG_TAB.MAGICSPOT)
                {
                    // Unfreezing reverses the swap. The caption text itself is refilled by
                    // InitCaption, not here.
                    MagicSpotControl.Visibility = Visibility.Visible;
                    imgPreview.Visibility = Visibility.Collapsed;
                }
                else if (CurrentTab == PHOTO_DIALOG_TAB.CAPTION)
                {
                    gridPictureCaption.Visibility = Visibility.Visible;
                }
            }

            //freeze tabs
            tabPreview.IsEnabled = enableFlag;
            tabMagicSpot.IsEnabled = enableFlag;
            tabPictureCaption.IsEnabled = enableFlag;

            txtPictureCaption.IsEnabled = enableFlag;

            rdoAutoMSpot.IsEnabled = enableFlag;
            rdoManualMSpot.IsEnabled = enableFlag;
            rdoTurnOffMSpot.IsEnabled = enableFlag;

            //icon buttons
            btnRotate.IsEnabled = enableFlag;
            btnEnhance.IsEnabled = enableFlag;
            btnPreview.IsEnabled = enableFlag;
            btnPictureCaptionFont.IsEnabled = enableFlag;

            //back to list
            if (enableFlag)
            {
                this.listboxPictureList.Focus();
            }
        }

        private void tabctrlPicture_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {            
            //don't process tab selection changes on window initialization
            if (IsLoaded)
            {
                // A running Ken Burns preview is hidden before the tab changes.
                if (_isPreviewPlaying)
                {
                    MagicSpotControl.HidePreview();
                }
                // Resyncs the current picture from the list box if it has drifted or is null.
                if (_curPicture != (VisualSource)listboxPictureList.SelectedItem)
                {
                    Utils.MVLOG("ASSERT: picture selection is different!");
                    _curPicture = (VisualSource)listboxPictureList.SelectedItem;
                }
                if (_curPicture == null)
                {
                    _curPicture = (VisualSource)listboxPictureList.SelectedItem;
                }

                // The removed tab item's index in the tab control gives the previous tab's enum
                // value.
                TabItem prevTab = (TabItem)e.RemovedItems[0];
                _prevTab = (PHOTO_DIALOG_TAB)tabctrlPicture.Items.IndexOf(prevTab);
                CurrentTab = (PHOTO_DIALOG_TAB)(tabctrlPicture.SelectedIndex);

                Utils.MVLOG("Tab change: old=" + _prevTab.ToString("G") + ", new=" + CurrentTab.ToString("G"));

                // The leaving tab's edits are written before the new tab initializes, because
                // InitMagicSpot and InitCaption read back what was saved.
                if (e.RemovedItems[0] == tabMagicSpot)
                {
                    SaveMSpotPictureInfo(_curPicture, false);
                }
                else if (e.RemovedItems[0] == tabPictureCaption)
                {
                    CaptionSubmit(_curPicture);
                }

                switch (CurrentTab)
                {
                    case PHOTO_DIALOG_TAB.PREVIEW:
                        SwitchToPreviewTab();
                        break;
                    case PHOTO_DIALOG_TAB.MAGICSPOT:
                        SwitchToMagicSpotTab();
                        break;
                    case PHOTO_DIALOG_TAB.CAPTION:
                        SwitchToCaptionTab();
                        break;
                    default:
                        break;
                }
                Utils.MVLOG("- done");
            }
        }

        private void SwitchToPreviewTab()
        {            
            // The Ken Burns preview on this tab plays through MagicSpotControl, so the control is
            // hidden rather than collapsed.
            MagicSpotControl.Visibility = Visibility.Hidden;// Just hide it, we still need to access its source        
            btnRotate.Visibility = Visibility.Visible;
            if (_bEnableImageEnhance)
            {
                btnEnhance.Visibility = Visibility.Visible;
            }
            imgPreview.Visibility = Visibility.Visible;
            gridPictureCaptionContainer.Visibility = Visibility.Hidden;
            imgPictureCaption.Visibility = Visibility.Hidden; 

            //to prevent the user from moving the mouse and insert the textbox (and the title safe guides) into the Ken Burns preview page
            gridPictureCaption.Cursor = Cursors.Arrow;
            rectPictureCaption.Stroke = null;
            _isCaptionMovable = false;


            // bodrMSpot is a single element shared by the magic spot and preview tabs, and it is
            // moved between their grids. InitMagicSpot is deferred to its next LayoutUpdated so
            // the control is sized in its new parent. If it is already here, setup runs at once.
            if (gridtabMSpot.Children.Contains(bodrMSpot))
            {
                gridtabMSpot.Children.Remove(bodrMSpot);
                gridtabPreview.Children.Insert(0, bodrMSpot);
                bodrMSpot.LayoutUpdated += new EventHandler(bodrMSpot_LayoutUpdated);
            }
            else
            {
                InitMagicSpot();
            }

            //this removes the textbox for captions
            if (bodrPicCaptionContainer.Child == gridPictureCaptionContainer)
            {
                bodrPicCaptionContainer.Child = null;
                gridMSpot.Children.Add(gridPictureCaptionContainer);
            }

            // InitCaption runs on the next layout pass, once the container has a size.
            gridPictureCaptionContainer.LayoutUpdated += new EventHandler(gridPictureCaptionContainer_LayoutUpdated);
        }


        private void SwitchToMagicSpotTab()
        {
            btnRotate.Visibility = Visibility.Collapsed;
            if (_bEnableImageEnhance)
            {
                btnEnhance.Visibility = Visibility.Collapsed;
            }
            imgPreview.Visibility = Visibility.Collapsed;
            gridPictureCaptionContainer.Visibility = Visibility.Collapsed;

            MagicSpotControl.Visibility = Visibility.Visible;

            // Mirror of the preview-tab move: bodrMSpot returns to the magic spot grid and is set
            // up after layout.
            if (gridtabPreview.Children.Contains(bodrMSpot))
            {
                gridtabPreview.Children.Remove(bodrMSpot);
                gridtabMSpot.Children.Add(bodrMSpot);
                bodrMSpot.LayoutUpdated += new EventHandler(bodrMSpot_LayoutUpdated);
            }
            else
            {
                InitMagicSpot();
            }
        }

        private void SwitchToCaptionTab()
        {
            // With the caption feature limited, the tab still switches now. After 500 ms,
            // timer_Tick shows the upgrade form and may switch back.
            if (IsLimited(mvAppSDKLib.FEATURE_LIMIT.FEATURE_CAPTION))
            {
                _timerState = TIMERSTATE.REVERTPREVTAB;
                _timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                _timer.Start();
            }

            gridPictureCaptionContainer.Visibility = Visibility.Visible;
            imgPictureCaption.Visibility = Visibility.Visible;

            //enable mouse control of captions by turning on the black outline
            gridPictureCaption.Cursor = Cursors.SizeAll;
            // Move cursor, selection outline and the movable flag together enable dragging the
            // caption on this tab.
            rectPictureCaption.Stroke = (SolidColorBrush)Application.Current.Resources["CommonSelectionForegroundBrush"];
            _isCaptionMovable = true;

            //remove captions from preview tab, insert title safe guides and captions textbox
            if (gridMSpot.Children.Contains(gridPictureCaptionContainer))
            {
                gridMSpot.Children.Remove(gridPictureCaptionContainer);
                bodrPicCaptionContainer.Child = gridPictureCaptionContainer;
            }

            gridPictureCaptionContainer.LayoutUpdated += new EventHandler(gridPictureCaptionContainer_LayoutUpdated);
        }

        /// <summary>
        /// The handler removes itself, so InitMagicSpot runs once per move of bodrMSpot rather than
        /// on every layout pass.
        /// </summary>
        void bodrMSpot_LayoutUpdated(object sender, EventArgs e)
        {
            bodrMSpot.LayoutUpdated -= new EventHandler(bodrMSpot_LayoutUpdated);
            InitMagicSpot();
        }

        /// <summary>
        /// One-shot like bodrMSpot_LayoutUpdated. Both tab switches subscribe again, so each switch
        /// runs InitCaption once after layout.
        /// </summary>
        void gridPictureCaptionContainer_LayoutUpdated(object sender, EventArgs e)
        {
            gridPictureCaptionContainer.LayoutUpdated -= new EventHandler(gridPictureCaptionContainer_LayoutUpdated);
            InitCaption();
        }

        void btnClose_Click(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("save and close photo dialog");
            // Close raises Closing, which saves the current tab's edits.
            Close();
        }


        /// <summary>
        /// Synchronize UI if thumbnail changed in main window
        /// </summary>
        private void UpdatePictureDisplay()
        {
            // Picks the bitmap in three ways. A low-resolution thumbnail gets a new transformed
            // image that is also cached on the picture. An existing cached image is reused.
            // Otherwise the raw thumbnail is cloned and rotated by RotateOrder × 90 degrees; for
            // example, RotateOrder 3 gives 270.
            if (_curPicture.IsLoresThumb)//needs to download the thumbnail
            {
                _picDisplay = _curPicture.CreateTransformImg(true);
                _curPicture.ThumbTransImg = _picDisplay;
            }
            else if (_curPicture.ThumbTransImg != null)
            {
                _picDisplay = _curPicture.ThumbTransImg;
            }
            else
            {
                TransformedBitmap interBMP = new TransformedBitmap();
                interBMP.BeginInit();
                interBMP.Source = _curPicture.ThumbImg.Clone();
                interBMP.Transform = new RotateTransform(_curPicture.RotateOrder * 90);
                interBMP.EndInit();

                _picDisplay = interBMP;
            }
            // All three display surfaces are updated from the same bitmap.
            SetPicDisplayToPreview();
        }

        /// <summary>
        /// will save the current picture's properties
        /// </summary>
        private void SavePicInfo()
        {
            //check if it's the first initialization
            if (_bSelectedNotSaved)
            {
                // A picture is saved only if its settings were applied. The flag is cleared even
                // when there is no current picture, so the next picture starts unsaved.
                if (_curPicture != null)
                {
                    switch (CurrentTab)
                    {
                        case PHOTO_DIALOG_TAB.MAGICSPOT:
                            SaveMSpotPictureInfo(_curPicture, false);
                            break;
                        case PHOTO_DIALOG_TAB.CAPTION:
                            CaptionSubmit(_curPicture);
                            break;
                        default:
                            break;
                    }
                }
                _bSelectedNotSaved = false;
            }
        }

        /// <summary>
        /// Apply all properties to the dialog elements
        /// </summary>
        private void ApplyPicInfo()
        {
            if (_curPicture == null)
            {
                Utils.MVLOG("ASSERT: _curPicture is invalid");
                _curPicture = (VisualSource)listboxPictureList.SelectedItem;
            }
            // DataContext must be set before the two initializers, because the XAML bindings are
            // expected to show the same picture.
            DataContext = _curPicture;
            InitMagicSpot();
            InitCaption();
            //set save tag
            _bSelectedNotSaved = true;
        }

        private void SetupBlockingProgressBar()
        {
            // Returns if the bar is already in the grid or the dialog is already blocked, so
            // repeated analyses never add it twice.
            if (gridMain.FindName("m_BlkProgBar") != null || _bBlocked)
            {
                return;
            }

            if (_blkProgBar == null)
            {
                _blkProgBar = new BlockingProgressBar();
                _blkProgBar.DialogMargin = new Thickness(0, 80.0, 0, 0);
                _blkProgBar.Name = "m_BlkProgBar";
                _blkProgBar.SetProgressLabel(telviVel.Properties.Resources.MVRTLMsgAnalysingMedia);
                _blkProgBar.SetProgressBarIndeterminate(true);
                // The cancel button is hidden, so analysis cannot be cancelled from this dialog.
                Button cancelButton = (Button)_blkProgBar.FindName("btnCancel");
                if (cancelButton != null)
                {
                    cancelButton.Visibility = Visibility.Hidden;
                }

                // Spanning every row and column lets the bar cover the whole dialog.
                Grid.SetColumnSpan(_blkProgBar, gridMain.ColumnDefinitions.Count);
                Grid.SetRowSpan(_blkProgBar, gridMain.RowDefinitions.Count);
            }
            gridMain.Children.Add(_blkProgBar);
            _bBlocked = true;
        }

        private void GetTargetRectsFromDscrp()
        {
            // Has the engine load this picture's stored target rects before GetImageTargetRects
            // reads them back.
            App.mvEngine.LoadDscrpTargetRects(_curPicture.ID, 1, 1);

            Rect autoRect;
            Rect usrCropRect;
            Rect usrFixedRect;
            Rect usrStartRect;
            Rect usrEndRect;
            mvAppSDKLib.TARGET_TYPE mSpotType;

            App.mvEngine.GetImageTargetRects(_curPicture.ID, out autoRect, out usrCropRect, out usrFixedRect, out usrStartRect, out usrEndRect, out mSpotType);

            _curPicture.AutoRect = autoRect;
            _curPicture.UsrCropRect = usrCropRect;
            _curPicture.UsrStartRect = usrStartRect;
            _curPicture.UsrEndRect = usrEndRect;
            _curPicture.MSpotType = mSpotType;
            // Marks the picture analysed once its rects have been copied in.
            _curPicture.IsAnalysed = true;
        }

        private void btnPreview_Click(object sender, RoutedEventArgs e)
        {
            //start Ken Burn preview - use Magic Spot control
            PlayPreview();
        }

        private void PlayPreview()
        {
            // One button toggles: it starts the preview when none is playing and hides it
            // otherwise.
            if (!_isPreviewPlaying)
            {
                //gotta switch to manual mode preview if in auto mode (NOT no-zoom)
                if (MagicSpotControl.Mode == MagicSpotMode.MANUAL2AUTO || MagicSpotControl.Mode == MagicSpotMode.AUTOMATIC)
                {
                    // In the auto modes, the current end frame is first stored as UsrCropRect. The
                    // engine then derives begin and end rects from that crop, and the preview
                    // plays between them. PreviewKenBurnsEnded puts the auto frames back through
                    // SetAutoModeFrames.
                    SaveAutoModeFrames(_curPicture, false);
                    MagicSpotControl.Mode = MagicSpotMode.MANUAL2AUTO;
                    Rect filteredFrame;
                    Rect finFrame;
                    App.mvEngine.GetMockPreviewRects(_curPicture.ID, _curPicture.UsrCropRect, out filteredFrame, out finFrame);
                    MagicSpotControl.SetNormalizedFrameBegin(filteredFrame);
                    MagicSpotControl.SetNormalizedFrameEnd(finFrame);
                }

                // NOZOOM and MANUAL keep their current frames for the preview.
                MagicSpotControl.ShowPreview(_magicSpotPreviewDur);
            }
            else
            {
                MagicSpotControl.HidePreview();
            }
        }

        private void btnRotate_Click(object sender, RoutedEventArgs e)
        {
            // The main window rotates its selected item, which SelectNewPicture made equal to
            // _curPicture.
            _mainWindow.RotateClockWise(_mainWindow.listboxMainVisual);
            //never mind the above rotation since the source bitmap has changed
            TransformedBitmap interBMP = new TransformedBitmap();
            interBMP.BeginInit();
            // The new bitmap wraps the previous bitmap's Source rather than the previous bitmap
            // itself, so the old rotation is replaced, not stacked. RotateOrder 2 always yields
            // 180 degrees from that source.
            interBMP.Source = _picDisplay.Source.Clone();
            interBMP.Transform = new RotateTransform(_curPicture.RotateOrder * 90);
            interBMP.EndInit();
            _picDisplay = interBMP;

            SetPicDisplayToPreview();
        }

        private void SetPicDisplayToPreview()
        {
            // The preview image, magic spot control and caption backdrop always show the same
            // bitmap.
            imgPreview.Source = _picDisplay;
            MagicSpotControl.Source = _picDisplay;
            imgPictureCaption.Source = _picDisplay;
        }

        private void btnEnhance_Click(object sender, RoutedEventArgs e)
        {
            contextmenuEnhance.PlacementTarget = btnEnhance;
            _mainWindow.m_bPopupEnhanceFlag = true;
            // The menu is rebuilt before each opening so its checks match the picture's current
            // values.
            SetupEnhanceMenu();
            contextmenuEnhance.IsOpen = true;
        }

        private void SetupEnhanceMenu()
        {
            // Items for disabled features are collapsed.
            if (!_bEnableRedEye)
            {
                miEnhanceRedEye.Visibility = Visibility.Collapsed;
            }

            if (!_bEnableAutoEnhance)
            {
                miEnhanceAuto.Visibility = Visibility.Collapsed;
            }

            if (!_bEnableNoiseRemove)
            {
                miEnhanceNoise.Visibility = Visibility.Collapsed;
            }

            // Check marks come from the main window's selected item, where 1 means on.
            VisualSource visual = (VisualSource)_mainWindow.listboxMainVisual.SelectedItem;
            miEnhanceRedEye.IsChecked = (visual.RedEye == 1);
            miEnhanceAuto.IsChecked = (visual.AutoEnhance == 1);
            miEnhanceNoise.IsChecked = (visual.NoiseRemove == 1);
        }

        private void miEnhance_Click(object sender, RoutedEventArgs e)
        {
            VisualSource visual = (VisualSource)_mainWindow.listboxMainVisual.SelectedItem;

            MenuItem senderItem = sender as MenuItem;
            // The clicked item's check state becomes 1 or 0, and its name decides which
            // enhancement property receives it.
            int checkState = senderItem.IsChecked ? 1 : 0;
            switch (senderItem.Name)
            {
                case "miEnhanceRedEye":
                    visual.RedEye = checkState;
                    break;
                case "miEnhanceAuto":
                    visual.AutoEnhance = checkState;
                    break;
                case "miEnhanceNoise":
                    visual.NoiseRemove = checkState;
                    break;
            }

            // EnhanceImage takes a list, so the single picture is wrapped in one.
            VisualSourceList selectedList = new VisualSourceList();
            selectedList.Add(visual);

            _mainWindow.EnhanceImage(selectedList);
            // Re-reads the picture's bitmap so the enhancement result is shown.
            UpdatePictureDisplay();
        }

        private void InitMagicSpot()
        {
            if (_curPicture == null)
            {
                Utils.MVLOG("ASSERT: _curPicture is invalid");
                _curPicture = (VisualSource)listboxPictureList.SelectedItem;
            }

            // Maps the stored type to a radio button. Person detect and smart crop map to auto,
            // none to manual, and user to no-zoom. Any other type leaves the radios untouched.
            // Each Checked handler is unhooked while IsChecked is set, because the handler would
            // save the control's current frames, possibly still the previous picture's, into this
            // picture.
            switch (_curPicture.MSpotType)
            {
                case mvAppSDKLib.TARGET_TYPE.TARGET_TYPE_PERSON_DETECT:
                case mvAppSDKLib.TARGET_TYPE.TARGET_TYPE_SMART_CROP:
                    // The Checked handler is unhooked while IsChecked is set.
                    rdoAutoMSpot.Checked -= rdoAutoMSpot_Checked;
                    rdoAutoMSpot.IsChecked = true;
                    CheckAutoMode();
                    rdoAutoMSpot.Checked += rdoAutoMSpot_Checked;
                    break;
                case mvAppSDKLib.TARGET_TYPE.TARGET_TYPE_NONE:
                    // The Checked handler is unhooked while IsChecked is set.
                    rdoManualMSpot.Checked -= rdoManualMSpot_Checked;
                    rdoManualMSpot.IsChecked = true;
                    CheckManualMode();
                    rdoManualMSpot.Checked += rdoManualMSpot_Checked;
                    break;
                case mvAppSDKLib.TARGET_TYPE.TARGET_TYPE_USER:
                    // The Checked handler is unhooked while IsChecked is set.
                    rdoTurnOffMSpot.Checked -= rdoTurnOffMSpot_Checked;
                    rdoTurnOffMSpot.IsChecked = true;
                    CheckNoZoomMode();
                    rdoTurnOffMSpot.Checked += rdoTurnOffMSpot_Checked;
                    break;
            }
        }

        private void MagicSpotControl_PreviewKenBurnsStarted(object sender, System.Windows.RoutedEventArgs e)
        {
            // During playback, list, rotate and enhance are disabled and the play icon becomes a
            // stop icon.
            listboxPictureList.IsEnabled = false;

            pathPlay.Data = (Geometry)Application.Current.Resources["VideoStopGeometry"];
            btnRotate.IsEnabled = false;
            btnEnhance.IsEnabled = false;

            MagicSpotControl.Visibility = Visibility.Visible; // Just make sure magic spot is visible
            // On the preview tab, the caption overlay is shown only while the preview plays.
            if (CurrentTab == PHOTO_DIALOG_TAB.PREVIEW)
            {
                gridPictureCaptionContainer.Visibility = Visibility.Visible;
            }
            _isPreviewPlaying = true;
        }

        private void MagicSpotControl_PreviewKenBurnsEnded(object sender, System.Windows.RoutedEventArgs e)
        {
            //restore frames to before-play states
            SetAutoModeFrames();
            // SetAutoModeFrames only resets frames in MANUAL2AUTO or AUTOMATIC mode. In other
            // modes it just runs the inside-frame check.
            listboxPictureList.IsEnabled = true;
            pathPlay.Data = (Geometry)Application.Current.Resources["VideoPlayGeometry"];
            btnRotate.IsEnabled = true;
            btnEnhance.IsEnabled = true;
            // On the preview tab, the control is hidden again and the plain preview image shows.
            if (CurrentTab == PHOTO_DIALOG_TAB.PREVIEW)
            {
                MagicSpotControl.Visibility = Visibility.Hidden;
            }
            if (gridPictureCaptionContainer.Visibility == Visibility.Visible)
            {
                gridPictureCaptionContainer.Visibility = Visibility.Hidden;
            }
            _isPreviewPlaying = false;
        }

        private void rdoAutoMSpot_Checked(object sender, RoutedEventArgs e)
        {
            //don't save the source that is leaving before the preview is done
            if (MagicSpotControl.Mode == MagicSpotMode.MANUAL)
            {
                // Leaving manual mode stores its begin and end frames in UsrStartRect and
                // UsrEndRect, so choosing manual again restores them through SetManualModeFrames.
                SaveManualModeFrames(_curPicture, false);
            }
            CheckAutoMode();
        }

        private void rdoManualMSpot_Checked(object sender, RoutedEventArgs e)
        {
            //only take source in auto/nozoom that isn't being previewed
            if (MagicSpotControl.Mode == MagicSpotMode.MANUAL2AUTO ||
                (MagicSpotControl.Mode == MagicSpotMode.AUTOMATIC && _curPicture.AutoRect != MagicSpotControl.GetNormalizedFrameEnd(false)))
            {
                MagicSpotControl.Mode = MagicSpotMode.MANUAL2AUTO;
                if (!_isPreviewPlaying)
                {
                    SaveAutoModeFrames(_curPicture, false);
                }
            }
            // Manual frames then come from the saved begin and end rects, else the crop, else
            // AutoRect.
            CheckManualMode();
        }

        private void rdoTurnOffMSpot_Checked(object sender, RoutedEventArgs e)
        {
            //only take source in auto/nozoom that isn't being previewed
            if (MagicSpotControl.Mode == MagicSpotMode.MANUAL2AUTO ||
                (MagicSpotControl.Mode == MagicSpotMode.AUTOMATIC && _curPicture.AutoRect != MagicSpotControl.GetNormalizedFrameEnd(false)))
            {
                MagicSpotControl.Mode = MagicSpotMode.MANUAL2AUTO;
                if (!_isPreviewPlaying)
                {
                    SaveAutoModeFrames(_curPicture, false);
                }
            }
            else if (MagicSpotControl.Mode == MagicSpotMode.MANUAL)// don't take frame from manual control since its automatic
            {
                SaveManualModeFrames(_curPicture, false);
            }

            CheckNoZoomMode();
        }

        private void CheckAutoMode()
        {
            Rect usrCropRect = _curPicture.UsrCropRect;
            // A crop rect with positive width and height means the picture has a person-detect or
            // user-adjusted crop, which gives MANUAL2AUTO mode. An empty 0 × 0 rect falls back to
            // AUTOMATIC mode with the smart-crop AutoRect.
            if (usrCropRect.Width > 0 && _curPicture.UsrCropRect.Height > 0)//this picture has been analysed for person detect
            {
                MagicSpotControl.Mode = MagicSpotMode.MANUAL2AUTO;
                _curPicture.MSpotType = mvAppSDKLib.TARGET_TYPE.TARGET_TYPE_PERSON_DETECT;
            }
            else//no person detect. just use smartcrop rect
            {
                MagicSpotControl.Mode = MagicSpotMode.AUTOMATIC;
                _curPicture.MSpotType = mvAppSDKLib.TARGET_TYPE.TARGET_TYPE_SMART_CROP;
            }

            SetAutoModeFrames();
        }

        private void CheckManualMode()
        {
            MagicSpotControl.Mode = MagicSpotMode.MANUAL;

            SetManualModeFrames();
        }

        private void CheckNoZoomMode()
        {//just lock the rectangles down to see the whole picture
            MagicSpotControl.Mode = MagicSpotMode.NOZOOM;
            SetNoZoomModeFrames();
        }

        /// <summary>
        /// This function sets the UI to Magic Spot auto mode
        /// </summary>
        private void SetAutoModeFrames()
        {
            // The mode chooses the source rect: UsrCropRect for MANUAL2AUTO and AutoRect for
            // AUTOMATIC.
            if (MagicSpotControl.Mode == MagicSpotMode.MANUAL2AUTO)
            {
                MagicSpotControl.SetDefaultBestFitFrames(_curPicture.UsrCropRect, 1, 0.75);
            }
            else if (MagicSpotControl.Mode == MagicSpotMode.AUTOMATIC)
            {
                MagicSpotControl.SetDefaultBestFitFrames(_curPicture.AutoRect, 1, 0.75);
            }
            MagicSpotControl.CheckFrameInsideFrame();
        }

        /// <summary>
        /// This function sets the UI to Magic Spot manual mode
        /// </summary>
        private void SetManualModeFrames()
        {
            // Priority order: saved begin and end rects when both widths are positive, then a crop
            // rect with positive size, then AutoRect.
            if (_curPicture.UsrStartRect.Width > 0 && _curPicture.UsrEndRect.Width > 0)
            {
                MagicSpotControl.SetNormalizedFrameBegin(_curPicture.UsrStartRect);
                MagicSpotControl.SetNormalizedFrameEnd(_curPicture.UsrEndRect);
            }
            else if (_curPicture.UsrCropRect.Width > 0 && _curPicture.UsrCropRect.Height > 0)
            {
                MagicSpotControl.SetDefaultBestFitFrames(_curPicture.UsrCropRect, 1, 0.75);
            }
            else
            {
                MagicSpotControl.SetDefaultBestFitFrames(_curPicture.AutoRect, 1, 0.75);
            }
            MagicSpotControl.CheckFrameInsideFrame();
        }

        /// <summary>
        /// This function sets the UI to Magic Spot no zoom mode
        /// (its really just a fixed rect at 100% of the image)
        /// </summary>
        private void SetNoZoomModeFrames()
        {
            // Both frames cover the whole image, so playback neither pans nor zooms.
            MagicSpotControl.SetFrameBeginFull();
            MagicSpotControl.SetFrameEndFull();
            MagicSpotControl.CheckFrameInsideFrame();
        }

        private void MagicSpotControl_FrameMoved(object sender, System.Windows.RoutedEventArgs e)
        {
            // Moving a frame in smart-crop mode marks the picture as person detect.
            // SaveMSpotPictureInfo stores auto-mode frames only for that type, so the moved frame
            // is kept as UsrCropRect.
            if (_curPicture.MSpotType == mvAppSDKLib.TARGET_TYPE.TARGET_TYPE_SMART_CROP)
            {
                _curPicture.MSpotType = mvAppSDKLib.TARGET_TYPE.TARGET_TYPE_PERSON_DETECT;
            }
        }

        private void SaveMSpotPictureInfo(VisualSource selectedPicture, Boolean IsPrevious)
        {
            // The checked radio decides what is saved. Auto mode keeps the picture's type and
            // saves the end frame only for person detect. Manual mode sets type none and saves
            // begin and end. Turn-off mode sets type user and saves the fixed rect.
            if (rdoAutoMSpot.IsChecked.Value)//auto mode
            {
                if (selectedPicture.MSpotType == mvAppSDKLib.TARGET_TYPE.TARGET_TYPE_PERSON_DETECT)
                {
                    SaveAutoModeFrames(selectedPicture, IsPrevious);
                }
            }
            else if (rdoManualMSpot.IsChecked.Value)//manual mode
            {
                selectedPicture.MSpotType = mvAppSDKLib.TARGET_TYPE.TARGET_TYPE_NONE;

                SaveManualModeFrames(selectedPicture, IsPrevious);
            }
            else if (rdoTurnOffMSpot.IsChecked.Value)//turn off mode
            {
                selectedPicture.MSpotType = mvAppSDKLib.TARGET_TYPE.TARGET_TYPE_USER;

                SaveFixedModeFrames(selectedPicture, IsPrevious);
            }
            // Every rect and the type are sent to the engine whichever mode is active, including
            // rects left unchanged.
            App.mvEngine.SetTargetRectInfo(
                selectedPicture.ID,
                selectedPicture.UsrCropRect,
                selectedPicture.UsrFixedRect,
                selectedPicture.UsrStartRect,
                selectedPicture.UsrEndRect,
                (uint)(selectedPicture.MSpotType));
        }

        /// <summary>
        /// Store magic spot picture info in auto mode
        /// </summary>
        /// <param name="selectedPicture"></param>
        private void SaveAutoModeFrames(VisualSource selectedPicture, Boolean IsPrevious)
        {
            // Only the end frame is kept; in auto modes it is the crop that the engine works from.
            selectedPicture.UsrCropRect = MagicSpotControl.GetNormalizedFrameEnd(IsPrevious);
        }

        /// <summary>
        /// Store magic spot picture info in manual mode
        /// </summary>
        /// <param name="selectedPicture"></param>
        private void SaveManualModeFrames(VisualSource selectedPicture, Boolean IsPrevious)
        {
            // Begin and end frames are both kept for manual mode.
            selectedPicture.UsrStartRect = MagicSpotControl.GetNormalizedFrameBegin(IsPrevious);
            selectedPicture.UsrEndRect = MagicSpotControl.GetNormalizedFrameEnd(IsPrevious);
        }

        /// <summary>
        /// Store magic spot picture info in fixed mode
        /// </summary>
        /// <param name="selectedPicture"></param>
        private void SaveFixedModeFrames(VisualSource selectedPicture, Boolean IsPrevious)
        {
            // Turn-off mode stores the end frame as the fixed rect.
            selectedPicture.UsrFixedRect = MagicSpotControl.GetNormalizedFrameEnd(IsPrevious);
        }

        private void InitCaption()
        {
            //set UI based on visual source
            if (_curPicture == null)
            {
                Utils.MVLOG("ASSERT: _curPicture is invalid");
                _curPicture = (VisualSource)listboxPictureList.SelectedItem;
            }
            String caption = "";
            UInt32 captionColor = 0;
            String captionLogFont = "";
            double captionOffsetX = 0;
            double captionOffsetY = 0;
            double captionWidth = 0;
            double captionHeight = 0;
            UInt32 captionAlign = 0;
            UInt32 captionForAR = 0;

            // Reads the stored caption and its layout from the engine for this picture.
            App.mvEngine.GetImageCaption(_curPicture.ID, out caption, out captionColor, out captionLogFont, out captionOffsetX, out captionOffsetY, out captionWidth, out captionHeight, out captionAlign, out captionForAR);
            // A stored color of 0 is treated as unset and becomes 0xffffff.
            if (captionColor == 0)
            {
                captionColor = 0xffffff;
            }
            if (captionLogFont == null || captionLogFont == "")
            {
                captionLogFont = DEFAULT_CAPTION_LOGFONT;
            }
            // A value of -1 marks an unset position or size. The defaults place a band 80% wide
            // and 10% high, 10% in from the left and 80% down from the top.
            if (captionOffsetX == -1)
            {
                captionOffsetX = 0.1;
            }
            if (captionOffsetY == -1)
            {
                captionOffsetY = 0.8;
            }
            if (captionWidth == -1)
            {
                captionWidth = 0.8;
            }
            if (captionHeight == -1)
            {
                captionHeight = 0.1;
            }

            //Apply the default caption properties to the current caption if it is empty
            if (caption == "" && (_mainWindow._globalCaptionColor != UInt32.MaxValue || _mainWindow._globalCaptionLogFont != null))
            {
                _captionColor = _mainWindow._globalCaptionColor;
                _originalCaptionColor = _mainWindow._globalCaptionColor;
                _captionLogFont = _mainWindow._globalCaptionLogFont;
                _originalCaptionLogFont = _mainWindow._globalCaptionLogFont;
            }
            else
            {
                _captionColor = captionColor;
                _originalCaptionColor = captionColor;
                _captionLogFont = captionLogFont;
                _originalCaptionLogFont = captionLogFont;
            }
            txtPictureCaption.Text = caption;
            _originalCaption = caption;

            _captionOffsetX = captionOffsetX;
            _originalCaptionOffsetX = captionOffsetX;
            _captionOffsetY = captionOffsetY;
            _originalCaptionOffsetY = captionOffsetY;
            _captionWidth = captionWidth;
            _originalCaptionWidth = captionWidth;
            _captionHeight = captionHeight;
            _originalCaptionHeight = captionHeight;
            _captionAlign = captionAlign;
            _originalCaptionAlign = captionAlign;
            // Only the original aspect-ratio flag comes from the engine. The working flag keeps
            // the output ratio's value, so a caption stored for the other ratio counts as changed
            // and is written again on submit.
            _originalCaptionForAR = captionForAR;

            // Pushes the values into the caption visuals.
            SetImageCaptionPropertiesToUI();
        }

        private void SetImageCaptionPropertiesToUI()
        {
            // Before layout the container has no height, so the scale and margins would be zero.
            // The LayoutUpdated hooks in the tab switches call InitCaption again once it is sized.
            if (gridPictureCaptionContainer.ActualHeight == 0)
            {
                return;
            }

            //Textbox Size must be set AFTER the text. Otherwise, the textbox will be resized by the size of the text
            SolidColorBrush tbxCaptionFgColor = new SolidColorBrush(Utils.GetColorFromHex(_captionColor));
            // A font string that fails to parse is replaced by the default and parsed again. A
            // failure on that second parse is not caught here.
            try
            {
                LOGFONT.SetFontFromLogFontString(_captionLogFont, tbxCaptionFgColor, tbkPictureCaption);
            }
            catch (Exception e)
            {
                Utils.MVLOG("Exception caught at loading logfont!\n\nDetails:\n" + e.Message + " logfont=" + _captionLogFont);
                _captionLogFont = DEFAULT_CAPTION_LOGFONT;
                LOGFONT.SetFontFromLogFontString(_captionLogFont, tbxCaptionFgColor, tbkPictureCaption);
            }

            //Resize the FONT so as to fit the aspect ratio
            //Calculate the scale factor of the container surface size in the Settings Dialog vs that in actual size
            double scaleFactor = gridPictureCaptionContainer.ActualHeight / 349.2;
            //The aspectRatio is the actual aspect ratio that was shown to mask the preview surface in the Settings dialog
            //So, if the AR's are the same, the scale factor is the same too
            if (_outputAspectRatio == 16.0 / 9.0)
            {
                // The font size is multiplied by the container height over 349.2 on the next line.
                // For example, a 698.4-pixel-high container doubles it.
                scaleFactor = gridPictureCaptionContainer.ActualHeight / 349.2;
            }

            //resize the font size by the scale factor
            tbkPictureCaption.FontSize = tbkPictureCaption.FontSize * scaleFactor;


            //when caption position in the dialog differs from the caption in Preview, apply the offsets here.
            //default is 10% from the left, 80% from the top
            double captionOffsetX = _captionOffsetX * gridPictureCaptionContainer.ActualWidth;
            // Converts fractions to pixels. With a 640 × 360 container, offsets 0.1 and 0.8 give a
            // margin of 64 left and 288 top.
            double captionOffsetY = _captionOffsetY * gridPictureCaptionContainer.ActualHeight;
            gridPictureCaption.Margin = new Thickness(captionOffsetX, captionOffsetY, 0, 0);

            // The current color and font become the global defaults that later empty captions
            // inherit.
            _mainWindow._globalCaptionColor = _captionColor;
            _mainWindow._globalCaptionLogFont = _captionLogFont;
        }

        private void GetImageCaptionPropertiesFromUI()
        {
            // Inverse of SetImageCaptionPropertiesToUI: pixels to fractions. For example, a Left
            // margin of 64 in a 640-wide container gives 0.1. Width and height come from the
            // caption grid's rendered size.
            _captionOffsetX = gridPictureCaption.Margin.Left / gridPictureCaptionContainer.ActualWidth;
            _captionOffsetY = gridPictureCaption.Margin.Top / gridPictureCaptionContainer.ActualHeight;
            _captionWidth = gridPictureCaption.ActualWidth / gridPictureCaptionContainer.ActualWidth;
            _captionHeight = gridPictureCaption.ActualHeight / gridPictureCaptionContainer.ActualHeight;
        }

        private bool IsCaptionChanged()
        {
            // Any single difference from the InitCaption snapshot counts as a change. Doubles are
            // compared exactly.
            if (txtPictureCaption.Text != _originalCaption ||
                _captionColor != _originalCaptionColor ||
                _captionLogFont != _originalCaptionLogFont ||
                _captionOffsetX != _originalCaptionOffsetX ||
                _captionOffsetY != _originalCaptionOffsetY ||
                _captionWidth != _originalCaptionWidth ||
                _captionHeight != _originalCaptionHeight ||
                _captionAlign != _originalCaptionAlign ||
                _captionForAR != _originalCaptionForAR)
            {
                return true;
            }
            return false;
        }


        private void CaptionSubmit(VisualSource visualSource)
        {
            // Position and size are read from the UI first, so a drag since the last mouse-up is
            // included in the comparison.
            GetImageCaptionPropertiesFromUI();

            // Nothing is written while the font string is empty or nothing changed.
            if (_captionLogFont != "" && IsCaptionChanged())
            {
                App.mvEngine.SetImageCaption(visualSource.ID,
                                txtPictureCaption.Text,
                                _captionColor,
                                _captionLogFont,
                                _captionOffsetX,
                                _captionOffsetY,
                                _captionWidth,
                                _captionHeight,
                                _captionAlign,
                                _captionForAR);
            }
        }

        private void btnPictureCaptionFont_Click(object sender, RoutedEventArgs e)
        {
            OpenFontDialog();
        }

        private void OpenFontDialog()
        {
            //Calculate the scale factor of the container surface size in the Settings Dialog vs that in actual size
            double scaleFactor = gridPictureCaptionContainer.ActualHeight / 349.2;
            //The aspectRatio is the actual aspect ratio that was shown to mask the preview surface in the Settings dialog
            //So, if the AR's are the same, the scale factor is the same too
            if (_outputAspectRatio == 16.0 / 9.0)
            {
                scaleFactor = gridPictureCaptionContainer.ActualHeight / 349.2;
            }

            // The dialog edits tbkPictureCaption and receives the same height-based scale factor
            // used for display.
            BasicFontDialog fontDlg = new BasicFontDialog(tbkPictureCaption, scaleFactor);
            fontDlg.DialogApplied += new DialogAppliedEventHandler(fontDlg_DialogApplied);

            // The sample box background is set only when the application defines that resource.
            if (Application.Current.TryFindResource("FontPreviewBoxBackgroundColor") != null)
            {
                Color sampleBoxBackgroundColor = (Color)Application.Current.Resources["FontPreviewBoxBackgroundColor"];
                fontDlg.SetSampleBoxBackgroundColor(sampleBoxBackgroundColor);
            }
            fontDlg.Owner = this;
            // ShowDialog is modal. The DialogApplied handler is therefore attached only while the
            // dialog is open and detached right after.
            fontDlg.ShowDialog();
            fontDlg.DialogApplied -= new DialogAppliedEventHandler(fontDlg_DialogApplied);
            fontDlg = null;
        }

        private void fontDlg_DialogApplied(object sender, DialogAppliedEventsArgs e)
        {            
            // Applied choices become the hex color and log-font string that CaptionSubmit sends to
            // the engine.
            _captionColor = Utils.GetHexFromColor(e.FontItem.Foreground.Color);

            //store the information in the fontitem to independant datatype to communicate with the video adapters
            LOGFONT captionLogFontItem = new LOGFONT(e.FontItem);
            _captionLogFont = captionLogFontItem.ToString();
            // Focus goes back to the caption text box after applying.
            txtPictureCaption.Focus();

            // The chosen font and color also become the global defaults for captions not yet
            // written.
            _mainWindow._globalCaptionColor = _captionColor;
            _mainWindow._globalCaptionLogFont = _captionLogFont;
        }

        private void gridPictureCaption_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

            if (_isCaptionMovable)
            {
                // On the caption tab, the start point and margins are recorded and the mouse is
                // captured, so moves keep arriving even when the pointer leaves the caption.
                _isStartDragCaption = true;
                _startDragCaptionPoint = Mouse.GetPosition(this);
                _startDragHeight = gridPictureCaption.Margin.Top;
                _startDragWidth = gridPictureCaption.Margin.Left;
                Mouse.Capture(gridPictureCaption);
            }

            // A double-click cancels the drag that its first click began, releases capture and
            // opens the font dialog.
            if (e.ClickCount == 2)
            {
                _isStartDragCaption = false;
                Mouse.Capture(null);
                OpenFontDialog();
            }
        }

        private void gridPictureCaption_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            if (_isCaptionMovable && _isStartDragCaption && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Point mousePoint = Mouse.GetPosition(this);
                // New margin equals the start margin plus the mouse delta, clamped between 0 and
                // the container size minus the caption size. For example, a start Left of 50 and a
                // move of 30 to the right gives 80. With a 640-wide container and a 512-wide
                // caption, the maximum is 128, so a move of 100 gives 128.
                double mouseOffsetSumX = _startDragCaptionPoint.X - mousePoint.X;
                double newOffsetX = _startDragWidth - mouseOffsetSumX;
                double maxOffsetX = gridPictureCaptionContainer.ActualWidth - gridPictureCaption.ActualWidth;

                double mouseOffsetSumY = _startDragCaptionPoint.Y - mousePoint.Y;
                double newOffsetY = _startDragHeight - mouseOffsetSumY;
                double maxOffsetY = gridPictureCaptionContainer.ActualHeight - gridPictureCaption.ActualHeight;

                Thickness newPositionDelta = new Thickness();
                newPositionDelta.Left = newOffsetX < 0 ? 0 : newOffsetX > maxOffsetX ? maxOffsetX : newOffsetX;
                newPositionDelta.Top = newOffsetY < 0 ? 0 : newOffsetY > maxOffsetY ? maxOffsetY : newOffsetY;
                gridPictureCaption.Margin = newPositionDelta;
            }
        }

        /// <summary>
        /// Snaps a proposed margin onto rectTitleSafeArea's edge when it lies just outside, between
        /// that edge and 40% of the margin. For example, with a left margin of 50, Left values from
        /// 20 to 50 snap to 50, and values below 20 stay put. The right and bottom checks mirror
        /// this using the caption's far edge.
        /// </summary>
        private Thickness SnapToTitleSafeArea(Thickness newPositionDelta)
        {
            //the amount of freedom the mouse has when outside the title safe area
            double freeness = 0.4;

            //if the caption is to the left of the title safe area, but not too far away, snap it back
            if (newPositionDelta.Left <= rectTitleSafeArea.Margin.Left && (newPositionDelta.Left >= rectTitleSafeArea.Margin.Left * freeness))
            {
                newPositionDelta.Left = rectTitleSafeArea.Margin.Left;
            }
            //.. or to the right
            else if ((newPositionDelta.Left + gridPictureCaption.ActualWidth >= gridPictureCaptionContainer.ActualWidth - rectTitleSafeArea.Margin.Right) &&
                (newPositionDelta.Left + gridPictureCaption.ActualWidth <= gridPictureCaptionContainer.ActualWidth - rectTitleSafeArea.Margin.Right * freeness))
            {
                newPositionDelta.Left = gridPictureCaptionContainer.ActualWidth - gridPictureCaption.ActualWidth - rectTitleSafeArea.Margin.Right;
            }

            //if the caption is above the title safe area but not too far away, snap it back
            if (newPositionDelta.Top <= rectTitleSafeArea.Margin.Top && (newPositionDelta.Top >= rectTitleSafeArea.Margin.Top * freeness))
            {
                newPositionDelta.Top = rectTitleSafeArea.Margin.Top;
            }
            //.. or below
            else if ((newPositionDelta.Top + gridPictureCaption.ActualHeight >= gridPictureCaptionContainer.ActualHeight - rectTitleSafeArea.Margin.Bottom) &&
                (newPositionDelta.Top + gridPictureCaption.ActualHeight <= gridPictureCaptionContainer.ActualHeight - rectTitleSafeArea.Margin.Bottom * freeness))
            {
                newPositionDelta.Top = gridPictureCaptionContainer.ActualHeight - gridPictureCaption.ActualHeight - rectTitleSafeArea.Margin.Bottom;
            }

            return newPositionDelta;
        }

        private void gridPictureCaption_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The final position is stored as fractions when the drag ends. Capture is released in
            // every case.
            if (_isCaptionMovable && _isStartDragCaption)
            {
                _isStartDragCaption = false;
                GetImageCaptionPropertiesFromUI();
            }
            Mouse.Capture(null);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            switch (_timerState)
            {
                case TIMERSTATE.REVERTPREVTAB:
                    // Stopping first makes this a one-shot action.
                    _timer.Stop();
                    // Popup upgrade site for non-registered users
                    UpgradeWinForm upgrade = new UpgradeWinForm(TYPE_OF_HTML.PERSONALIZE);
                    upgrade.SetOwnerForEnterKeyDialog(this);
                    Utils.ShowWinForm(upgrade, this);

                    // Check again if still limited
                    int limit = 0;
                    // The upgrade form may lift the limit. If the limit is still 0, the previous
                    // tab is reselected, which runs the normal tab-change logic.
                    App.mvEngine.IsLimitsLifted(out limit);
                    if (limit == 0)
                    {
                        tabctrlPicture.SelectedIndex = (int)_prevTab;
                    }
                    break;
            }
        }

        private Boolean IsLimited(mvAppSDKLib.FEATURE_LIMIT featurelimit)
        {
            int LimitType = 0;
            // The engine reports a limit type, and only a value of 1 counts as limited.
            App.mvEngine.IsLimited((int)featurelimit, out LimitType);
            return (LimitType == 1);
        }
    }
}
