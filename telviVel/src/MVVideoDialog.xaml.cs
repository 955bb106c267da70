/*
 * Previews a clip from the main window's list through the shared App.mvEngine, and lets the user
 * mark include, exclude and neutral segments, edit an on-video caption and split clips. Loaded
 * hooks the engine's evTimerUpdate callback and creates the overlay window and timers.
 * ContentRendered does the first full load; later list selections update the UI at once and put
 * off the engine load by 700 ms. Tab changes move one shared preview container and one highlight
 * seekbar between the tab grids. The engine callback drives analysis progress, playback position
 * and what happens after analysis, while _timer runs either splitting or the feature-limit prompt,
 * as _timerState selects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Resources;
using System.Windows.Threading;
using mvAppSDKLib;
using System.IO;
using Toolbox;

namespace telviVel
{
    public partial class MVVideoDialog : Dialog
    {
        /// <summary>
        /// Only stores the value; the tab control is not switched here. Set it before the dialog
        /// loads to choose the starting tab, since Loaded copies it into
        /// tabctrlVideo.SelectedIndex; afterwards tabctrlVideo_SelectionChanged keeps it in step
        /// with the selected tab item's position.
        /// </summary>
        public VIDEO_DIALOG_TAB CurrentTab
        {
            set { _curTab = value; }
            get { return _curTab; }
        }

        /// <summary>
        /// Dependency property so the XAML can bind to it. LoadVideoForUIOnly sets it from the
        /// clip's Is16x9 flag, true only when that flag is 1, and SubmitCaption sends it to the
        /// engine as 1 or 0 with each caption.
        /// </summary>
        public bool IsCurrentVideoWideScreen 
        {
            set { SetValue(IsCurrentVideoWideScreenProperty, value); }
            get { return (bool)GetValue(IsCurrentVideoWideScreenProperty); }
        }
        public static readonly DependencyProperty IsCurrentVideoWideScreenProperty =
            DependencyProperty.Register("IsCurrentVideoWideScreen", typeof(Boolean), typeof(MVVideoDialog), new UIPropertyMetadata(false));
        /// <summary>
        /// Selects what timer_Tick does with the shared _timer: SPLITTING performs one split step
        /// per tick, REVERTPREVTAB shows the upgrade form and may return to the previous tab.
        /// </summary>
        private enum TIMERSTATE { SPLITTING, REVERTPREVTAB }
        /// <summary>
        /// Warning popup timings: it stays open 5000 ms after growing, animates between 0 and a
        /// height of 60, and each grow or shrink takes 200 ms. warningTimer_Tick compares the
        /// height against the full value, so the grow animation's Completed handler must set it
        /// exactly.
        /// </summary>
        private const int _warningTimeoutDuration = 5000;
        private const double _warningPopupFullHeight = 60;
        private const double _warningPopupAnimDuration = 200;

        private MVMain _mainWindow;
        private VisualSource _curVideo;
        private VIDEO_DIALOG_TAB _curTab;
        private VIDEO_DIALOG_TAB _prevTab;
        private PREVIEW_STATE _previewState;
        /// <summary>
        /// List index of the video whose highlight UI was last refreshed; a cancelled analysis
        /// reselects it instead of closing the dialog.
        /// </summary>
        private int _prevVidIndex;
        /// <summary>
        /// Remaining-time estimate for analysis, together with the progress baseline
        /// (m_InitialProg), the last label refresh time, the start time, and m_bTimed marking that
        /// the baseline was taken; only the ANALYZING_HX branch of mvEngine_evTimerUpdate reads or
        /// writes them.
        /// </summary>
        private TimeSpan m_remainTime = TimeSpan.FromSeconds(0);
        private double m_InitialProg = 1.0;
        private DateTime m_prevTime, m_startTime;
        private bool m_bTimed = false;
        /// <summary>
        /// Cleared while code writes slider ranges or values, so the ValueChanged handlers return
        /// at once instead of seeking the engine to a position it has just reported.
        /// </summary>
        private bool _updateVideoPos = true;
        /// <summary>
        /// Set once any video's highlight UI has been drawn in this dialog. When an analysis is
        /// cancelled it decides between reselecting _prevVidIndex (true) and closing the dialog
        /// (false).
        /// </summary>
        private bool _isMagicMomentDirty = false;
        /// <summary>
        /// True from the first mark click during playback until DoHXHeldEnd; while set,
        /// UpdateSeekbarHXSeg only stretches the temporary bar instead of redrawing every bar.
        /// _nHXHeldType records which type started the held mark.
        /// </summary>
        private bool _isHXHeldDown = false;
        /// <summary>
        /// Chooses the split mode: true splits at every shot boundary, false splits once at
        /// _splitLoc. Read by timer_Tick and by the split that follows a finished analysis.
        /// </summary>
        private bool _bMultiSplit = true;
        private TIMERSTATE _timerState;
        /// <summary>
        /// Shared timer whose meaning comes from _timerState; each tick stops it and restarts it
        /// only to continue. Created at SystemIdle priority, so ticks wait until input and
        /// rendering are processed, which lets the progress bar repaint between split steps.
        /// </summary>
        private DispatcherTimer _timer;
        private FilterEventHandler _visualSourceFilter;
        private BlockingProgressBar _blkProgBar;
        /// <summary>
        /// True while the blocking progress bar is in gridMain: key presses are swallowed,
        /// LoadActualVideo leaves the video list disabled, and SetupBlockingProgressBar refuses to
        /// add a second bar.
        /// </summary>
        private bool _bBlocked = false;
        private MagicMomentBarType _nHXHeldType = MagicMomentBarType.UNKNOWN;
        /// <summary>
        /// Last position sent to the engine by a slider seek, or -1 when none is recorded; lets the
        /// thumb-release handler skip a seek that the debounce timer already made.
        /// </summary>
        private double _nLastSeekedSliderPos = -1;
        /// <summary>
        /// Last include or exclude segment found around the play position. GetCurLocHXInfo tests it
        /// before scanning the engine's lists; it is reset whenever bars are redrawn or a new video
        /// loads, because the engine's segments may have changed.
        /// </summary>
        private HXBar _cachedLastHXBar = new HXBar();
        /// <summary>
        /// Multi-split progress: _splitTotal is the shot boundary count used as the denominator,
        /// _splitIndex the count reached so far, and _vsSplitCache the newest piece, which the next
        /// step splits further.
        /// </summary>
        private int _splitTotal;
        private int _splitIndex;
        private VisualSource _vsSplitCache;
        private MVVideoDialogOverlay _videoOverlay;
        /// <summary>
        /// True while an analysis run reports progress; LoadHXCaption checks it so a second
        /// analysis is not started on top of a running one.
        /// </summary>
        private bool _isAnalyzing = false;
        /// <summary>
        /// Preview position captured when single split is clicked; used by timer_Tick and by the
        /// split branch that follows a finished analysis.
        /// </summary>
        private double _splitLoc = 0;
        private DispatcherTimer _warningTimer;
        private DispatcherTimer _timerResume;
        private DispatcherTimer _selectSrcTimer;
        /// <summary>
        /// Set after LoadActualVideo has handed a video to the engine. SaveCurVideoInfo checks it
        /// so the engine's edits are saved and its preview shut down once, before the next video is
        /// set up.
        /// </summary>
        private bool _bSelectedNotSaved = false;
        /// <summary>
        /// Debounce for slider seeks while paused or stopped: each value change restarts its 50 ms
        /// interval with the newest value in Tag, and SeekDragTimeout_Tick seeks only once the
        /// changes stop.
        /// </summary>
        private DispatcherTimer _seekingTimer;

        public MVVideoDialog()
        {
            Utils.MVLOG("video dialog constructor");
            InitializeComponent();
            // prevent .NET to create 'AllowsTransparency = False'
            // to avoid logo flickering
            // This needs to be called after InitializeComponent()
            if (this.AllowsTransparency == true)
            {
                this.AllowsTransparency = false;
            }
            this._mainWindow = (MVMain)App.Current.MainWindow;

            _timer = new DispatcherTimer(DispatcherPriority.SystemIdle);

            // Makes sure the main list has a video selected; Loaded copies that selection into
            // this dialog's list.
            SelectVideo();

            CollectionViewSource cvs = (CollectionViewSource)App.Current.Resources["VisualSourceCVS"];
            // Keeps only videos that are neither missing nor unsupported. The CollectionViewSource
            // is an app-wide resource, so the delegate is kept in _visualSourceFilter for Unloaded
            // to detach; otherwise the filter would stay on the shared view.
            cvs.Filter += _visualSourceFilter = delegate(object sender, FilterEventArgs ev)
                {
                    VisualSource vs = (VisualSource)ev.Item;
                    ev.Accepted = vs.IsVideo && !vs.IsMissing && !vs.IsUnsupported;
                };

            CustomConfiguration();
            Utils.MVLOG("- done");
        }

        private void CustomConfiguration()
        {
            // Netbook builds drop the Magic Moments tab and use another title. The IsForFamily(1u)
            // branch also drops the caption tab, hides Cancel and relabels OK as Close;
            // btnOK_Click skips SaveVideoInfo under the same check.
            if ( App.mvEngine.IsForNetbook() )
            {
                this.tabMagicMoment.Visibility = Visibility.Collapsed;
                this.Title = Properties.Resources.MVVideoDialogWindowTitle1;
            }
            else if ( App.mvEngine.IsForFamily(1u) )
            {
                this.tabMagicMoment.Visibility = Visibility.Collapsed;
                this.tabVidCaption.Visibility = Visibility.Collapsed;
                this.Title = Properties.Resources.MVVideoDialogWindowTitle2;
                btnCancel.Visibility = Visibility.Collapsed;
                btnOK.Content = Properties.Resources.MVGeneralBtnClose;
            }
        }

        /// <summary>
        /// Runs each time the dialog loads. It pauses background analysis, which Unloaded resumes,
        /// hooks the engine callback, points the engine at the native preview host, creates the
        /// overlay window and the two lazy timers, and copies the main window's selection and
        /// CurrentTab into the dialog. The engine load itself waits for ContentRendered.
        /// </summary>
        private void MVVideoDialog_Loaded(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("Loading video dialog, current tab=" + _curTab.ToString("G"));

            // stop analysing, if in progress
            App.mvEngine.PauseBGAnalysis();

            // register for timer
            App.mvEngine.evTimerUpdate -= mvEngine_evTimerUpdate;
            // Detaching first keeps a repeated Loaded from registering the callback twice, which
            // would process every engine update twice.
            App.mvEngine.evTimerUpdate += mvEngine_evTimerUpdate;

            App.mvEngine.SetPreviewWndHandle(ctrlhostHXPreview.Handler);

            SetupVideoOverlay();

            // Both timers are created only once; several handlers treat a null timer as still
            // initialising and ignore their events.
            if (null == _selectSrcTimer)
            {
                _selectSrcTimer = new DispatcherTimer(DispatcherPriority.SystemIdle);
                _selectSrcTimer.Interval = new TimeSpan(0, 0, 0, 0, 700);
                _selectSrcTimer.Tick += new EventHandler(SelectSrcTimeout_Tick);
            }

            if (null == _seekingTimer)
            {
                _seekingTimer = new DispatcherTimer(DispatcherPriority.SystemIdle);
                _seekingTimer.Interval = new TimeSpan(0, 0, 0, 0, 50);
                _seekingTimer.Tick += new EventHandler(SeekDragTimeout_Tick);
            }

            // On first load _curVideo is still null, so listboxVideoList_SelectionChanged ignores
            // this change and ContentRendered performs the load.
            listboxVideoList.SelectedItem = (VisualSource)_mainWindow.listboxMainVisual.SelectedItem;
            // IsLoaded is already true here, so a changed index runs tabctrlVideo_SelectionChanged
            // and the matching Switch method.
            tabctrlVideo.SelectedIndex = (int)_curTab;

            _timer.Tick -= new EventHandler(timer_Tick);
            // Detach-then-attach keeps a single Tick handler across repeated loads.
            _timer.Tick += new EventHandler(timer_Tick);
            Utils.MVLOG("- done");
        }

        /// <summary>
        /// Undoes Loaded in reverse: detaches the engine callback, the list filter and the overlay
        /// handler, stops _timer, shuts the engine preview down and resumes the background analysis
        /// paused in Loaded.
        /// </summary>
        private void MVVideoDialog_Unloaded(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("Unloading video dialog, current tab=" + _curTab.ToString("G"));

            App.mvEngine.evTimerUpdate -= mvEngine_evTimerUpdate;
            ((CollectionViewSource)App.Current.Resources["VisualSourceCVS"]).Filter -= _visualSourceFilter;

            _videoOverlay.RelocateDone -= videoOverlay_RelocateDone;

            _timer.Stop();
            App.mvEngine.ShutdownPreviewHX();

            App.mvEngine.ResumeBGAnalysis();
            Utils.MVLOG("- done");
        }

        /// <summary>
        /// Performs the first full load once content has rendered, when the preview host has an
        /// actual size for SetupPreviewUI to hand to the engine, then resumes the state the caller
        /// asked for through CurrentTab.
        /// </summary>
        private void MVVideoDialog_ContentRendered(object sender, EventArgs e)
        {
            // reload each time when the dialog is loaded
            LoadNewVideo();

            // then check who called us, then resume playing.
            switch (_curTab)
            {
                case VIDEO_DIALOG_TAB.PREVIEW:
                    // An HD clip that is not yet analysed is not played; LoadActualVideo has
                    // started its analysis through LoadHXCaption, and the HD branch of
                    // mvEngine_evTimerUpdate starts playback when that analysis finishes.
                    if (_curVideo.IsHD)
                    {
                        bool bAnalyzed = App.mvEngine.IsMediaAnalyzedHX(_curVideo.ID, _curVideo.FileDuration.TotalSeconds);
                        if (bAnalyzed == false)
                        {
                            return;
                        }
                    }

                    PlayPreview();
                    break;
                case VIDEO_DIALOG_TAB.MAGICMOMENT:
                    // CurMVPrvLoc holds a position to resume from; it is applied only when the
                    // engine has a video loaded (CurHXVidID is not -1), and cleared so it is used
                    // once.
                    if (App.mvEngine.CurHXVidID != -1 && _curVideo.CurMVPrvLoc != 0)
                    {
                        ShowPreviewHostWindow();
                        App.mvEngine.SeekPreviewToPosHX(_curVideo.CurMVPrvLoc);
                        UpdateHXCaptionUI();
                        UpdateMultiSplitButton();
                        _curVideo.CurMVPrvLoc = 0;
                    }
                    _previewState = PREVIEW_STATE.STOPPED;
                    break;
                case VIDEO_DIALOG_TAB.CAPTION:
                    // The caption tab outlines the caption box with the selection brush, matching
                    // gridTabVidCaption_LayoutUpdated.
                    _videoOverlay.rectVidCaption.Stroke = (Brush)App.Current.Resources["CommonSelectionForegroundBrush"];
                    _previewState = PREVIEW_STATE.STOPPED;
                    break;
            }
        }

        private void MVVideoDialog_LocationChanged(object sender, EventArgs e)
        {
            RelocateVideoOverlay();
        }

        /// <summary>
        /// Keyboard shortcuts. F1 is checked before the blocking test, so help still opens during
        /// analysis or splitting; every other key is swallowed while blocked and left alone while
        /// the caption text box has focus, so typing there never seeks or marks.
        /// </summary>
        private void MVVideoDialog_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F1)
            {
                OpenHelpFile();
            }

            // ignore ALL keyboard actions
            if (_bBlocked)
            {
                e.Handled = true;
                return;
            }

            // ignore caption UI hivjacking
            if (txtVidCaption.IsFocused)
            {
                return;
            }

            bool bCtrl = (Keyboard.Modifiers & ModifierKeys.Control) > 0;
            bool bShift = (Keyboard.Modifiers & ModifierKeys.Shift) > 0;
            switch (e.Key)
            {
                // Tab only moves focus from the video list to the current tab header; elsewhere
                // normal focus navigation runs.
                case Key.Tab:
                    // ignore when treelistbox doesn't have focus
                    if (listboxVideoList.IsFocused == false)
                    {
                        break;
                    }
                    SetFocusToTab();
                    e.Handled = true;
                break;

                // Only Shift+Esc stops the preview; plain Esc is left unhandled.
                case Key.Escape:
                    if (!bShift)
                    {
                        break;
                    }
                    StopPreview();
                    e.Handled = true;
                break;

                // Space toggles play and pause and moves focus to the current tab's seekbar; the
                // key is not marked handled.
                case Key.Space:
                    PlayPausePreview();
                    SetFocusToSeekbar();
                break;

                // Shift is tested before Ctrl, so Shift+Ctrl+Left seeks one second back rather
                // than one shot.
                case Key.Left:
                    if (bShift)
                    {
                        DoSeekPreview(SEEK_TO_TYPE.BY_SECOND, false);
                    }
                    else if (bCtrl)
                    {
                        DoSeekPreview(SEEK_TO_TYPE.BY_SNAPSHOT, false);
                    }
                    else
                    {
                        DoSeekPreview(SEEK_TO_TYPE.BY_FRAME, false);
                    }
                    e.Handled = true;
                break;

                // Home and End are marked handled even without Ctrl, but only Ctrl makes them seek
                // to the clip's start or end.
                case Key.Home:
                    if (bCtrl)
                    {
                        DoSeekPreview(SEEK_TO_TYPE.BY_EXTREME, false);
                    }
                    e.Handled = true;
                break;

                case Key.Right:
                    if (bShift)
                    {
                        DoSeekPreview(SEEK_TO_TYPE.BY_SECOND, true);
                    }
                    else if (bCtrl)
                    {
                        DoSeekPreview(SEEK_TO_TYPE.BY_SNAPSHOT, true);
                    }
                    else
                    {
                        DoSeekPreview(SEEK_TO_TYPE.BY_FRAME, true);
                    }
                    e.Handled = true;
                break;

                case Key.End:
                    if (bCtrl)
                    {
                        DoSeekPreview(SEEK_TO_TYPE.BY_EXTREME, true);
                    }
                    e.Handled = true;
                    break;

                // Up and Down act like the include and exclude buttons on the Magic Moments tab,
                // including Shift for a whole shot when not playing.
                case Key.Up:
                    // if current selection tab is not MagicMoment, do nothing
                    if (VIDEO_DIALOG_TAB.MAGICMOMENT != CurrentTab)
                        break; 
                    
                    btnHX_IncludeClick(null, null);
                break;

                case Key.Down:
                    // if current selection tab is not MagicMoment, do nothing
                    if (VIDEO_DIALOG_TAB.MAGICMOMENT != CurrentTab)
                        break;

                    btnHX_ExcludeClick(null, null);
                break;

                // Ctrl+Y and Ctrl+Z redo and undo highlight edits on any tab except Preview.
                case Key.Y:
                    if (CurrentTab == VIDEO_DIALOG_TAB.PREVIEW || !bCtrl)
                    {
                        break;
                    }
                    RedoHX();
                break;

                case Key.Z:
                    if (CurrentTab == VIDEO_DIALOG_TAB.PREVIEW || !bCtrl)
                    {
                        break;
                    }
                    UndoHX();
                break;

                case Key.I:
                    if (!bCtrl || VIDEO_DIALOG_TAB.MAGICMOMENT != CurrentTab)
                    {
                        break;
                    }
                    if ((Keyboard.Modifiers & ModifierKeys.Alt) > 0)
                    {
                        DoHXClick(MagicMomentBarType.INCLUDE);
                    }
                    else
                    {
                        DoHXClick(MagicMomentBarType.EXCLUDE);
                    }
                break;
                case Key.O:
                    if (!bCtrl || VIDEO_DIALOG_TAB.MAGICMOMENT != CurrentTab)
                    {
                        break;
                    }
                    if ((Keyboard.Modifiers & ModifierKeys.Alt) > 0)
                    {
                        DoHXHeldEnd(MagicMomentBarType.INCLUDE);
                    }
                    else
                    {
                        DoHXHeldEnd(MagicMomentBarType.EXCLUDE);
                    }
                break;
            }
        }

        /// <summary>
        /// The caption tab uses sldrHX as well, because SwitchToCaptionTab moves the highlight
        /// seekbar grid into that tab.
        /// </summary>
        private void SetFocusToSeekbar()
        {
            switch (CurrentTab)
            {
                case VIDEO_DIALOG_TAB.PREVIEW:
                    sldrPreview.Focus();
                    break;
                case VIDEO_DIALOG_TAB.MAGICMOMENT:
                case VIDEO_DIALOG_TAB.CAPTION:
                    sldrHX.Focus();
                    break;
            }
        }

        private void SetFocusToTab()
        {
            switch (CurrentTab)
            {
                case VIDEO_DIALOG_TAB.PREVIEW:
                    tabPreview.Focus();
                    break;
                case VIDEO_DIALOG_TAB.MAGICMOMENT:
                    tabMagicMoment.Focus();
                    break;
                case VIDEO_DIALOG_TAB.CAPTION:
                    tabVidCaption.Focus();
                    break;
            }
        }

        private void OpenHelpFile()
        {
            switch (_curTab)
            {
                case VIDEO_DIALOG_TAB.MAGICMOMENT:
                    App.mvEngine.openHelpFile(MV_HELP_DOC_TYPE.MAGICMOMENTS);
                    break;
                case VIDEO_DIALOG_TAB.CAPTION:
                    App.mvEngine.openHelpFile(MV_HELP_DOC_TYPE.VIDEO_CAPTION);
                    break;
                case VIDEO_DIALOG_TAB.PREVIEW:
                default:
                    App.mvEngine.openHelpFile(MV_HELP_DOC_TYPE.WELCOME);
                    break;
            }
        }

        /// <summary>
        /// Closes the bar tip once the dialog loses keyboard focus, so it does not stay open over
        /// other windows.
        /// </summary>
        private void MVVideoDialog_LostKeyboardFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (popupHXBarTip.IsOpen)
            {
                popupHXBarTip.IsOpen = false;
            }
        }

        /// <summary>
        /// Maps the removed and added tab items to VIDEO_DIALOG_TAB by their position in the tab
        /// control, so the tab order must match the enum's values. Changes before load are skipped;
        /// Loaded then sets the starting tab.
        /// </summary>
        private void tabctrlVideo_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (IsLoaded)
            {
                TabItem removedTab = (TabItem)e.RemovedItems[0];
                TabItem addedTab = (TabItem)e.AddedItems[0];
                _prevTab = (VIDEO_DIALOG_TAB)this.tabctrlVideo.Items.IndexOf(removedTab);
                CurrentTab = (VIDEO_DIALOG_TAB)this.tabctrlVideo.Items.IndexOf(addedTab);

                Utils.MVLOG("Tab change: old=" + _prevTab.ToString("G") + ", new=" + _curTab.ToString("G"));

                switch (CurrentTab)
                {
                    case VIDEO_DIALOG_TAB.PREVIEW:
                        SwitchToPreviewTab();
                        break;
                    case VIDEO_DIALOG_TAB.MAGICMOMENT:
                        SwitchToHXTab();
                        break;
                    case VIDEO_DIALOG_TAB.CAPTION:
                        SwitchToCaptionTab();
                        break;
                }

                Utils.MVLOG("- done");
            }

            // Marked handled so the selection change does not bubble on to ancestor elements.
            e.Handled = true;
        }

        /// <summary>
        /// bodrHXPreviewContainer is one element shared by the three tab grids; an element can have
        /// only one parent, so it is removed from whichever grid holds it before being added here.
        /// A one-shot LayoutUpdated handler then resizes the engine's preview to the new host size.
        /// </summary>
        private void SwitchToPreviewTab()
        {
            if (!gridTabPreview.Children.Contains(bodrHXPreviewContainer))
            {
                if (gridTabMagicMoment.Children.Contains(bodrHXPreviewContainer))
                {
                    gridTabMagicMoment.Children.Remove(bodrHXPreviewContainer);
                }
                else
                {
                    gridTabVidCaption.Children.Remove(bodrHXPreviewContainer);
                }
                gridTabPreview.Children.Add(bodrHXPreviewContainer);
                if (_curVideo != null)
                {
                    gridTabPreview.LayoutUpdated += new EventHandler(gridTabPreview_LayoutUpdated);
                }
            }

            // On the Preview tab the split buttons sit in column 1 of the preview panel, pulled 30
            // units left; SwitchToHXTab moves them back into the bottom grid.
            if (gridHXBottom.Children.Contains(stackSplitButtons))
            {
                stackSplitButtons.Margin = new Thickness(-30, 0, 0, 0);
                gridHXBottom.Children.Remove(stackSplitButtons);
                Grid.SetColumn(stackSplitButtons, 1);
                gridHXPreviewPanel.Children.Add(stackSplitButtons);
            }

            // Preview shows the caption and the highlight icon, but the caption box can't be moved
            // and has no outline.
            _videoOverlay.IsCaptionMovable = false;
            _videoOverlay.IsCaptionShown = true;
            _videoOverlay.IsMagicMomentsIconShown = true;
            _videoOverlay.rectVidCaption.Stroke = null;
            sldrPreview.Visibility = Visibility.Visible;
            stackSplitButtons.Visibility = Visibility.Visible;

            LoadHXCaption();
        }

        private void SwitchToHXTab()
        {
            // When the feature is limited nothing is moved or paused; 500 ms later timer_Tick, in
            // the REVERTPREVTAB state, shows the upgrade form and switches back to _prevTab unless
            // the limits were lifted.
            if (IsLimited(FEATURE_LIMIT.BLOCK_MAGICMOMENTS))
            {
                // use timer to delay the appearance of the locked dialog
                _timerState = TIMERSTATE.REVERTPREVTAB;
                _timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                _timer.Start();
                return;
            }

            if (!gridTabMagicMoment.Children.Contains(bodrHXPreviewContainer))
            {
                if (gridTabPreview.Children.Contains(bodrHXPreviewContainer))
                {
                    gridTabPreview.Children.Remove(bodrHXPreviewContainer);
                }
                else
                {
                    gridTabVidCaption.Children.Remove(bodrHXPreviewContainer);
                }
                gridTabMagicMoment.Children.Add(bodrHXPreviewContainer);

                if (_curVideo != null)
                {
                    gridTabMagicMoment.LayoutUpdated += new EventHandler(gridTabMagicMoment_LayoutUpdated);
                }
            }

            if (gridHXPreviewPanel.Children.Contains(stackSplitButtons))
            {
                stackSplitButtons.Margin = new Thickness(0, 0, 0, 0);
                gridHXPreviewPanel.Children.Remove(stackSplitButtons);
                Grid.SetColumn(stackSplitButtons, 0);
                gridHXBottom.Children.Add(stackSplitButtons);
            }

            // The highlight seekbar grid is shared with the caption tab and moves to whichever of
            // the two is active.
            if (gridTabVidCaption.Children.Contains(gridSldrHX))
            {
                gridTabVidCaption.Children.Remove(gridSldrHX);
                gridTabMagicMoment.Children.Add(gridSldrHX);
            }

            _videoOverlay.IsCaptionShown = false;
            _videoOverlay.IsMagicMomentsIconShown = true;
            _videoOverlay.rectVidCaption.Stroke = null;
            sldrPreview.Visibility = Visibility.Collapsed;
            stackSplitButtons.Visibility = Visibility.Visible;
            PausePreview();

            LoadHXCaption();
        }

        private void SwitchToCaptionTab()
        {
            if (IsLimited(FEATURE_LIMIT.BLOCK_VIDEOCAPTION))
            {
                // use timer to delay the appearance of the locked dialog
                _timerState = TIMERSTATE.REVERTPREVTAB;
                _timer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                _timer.Start();
                return;
            }

            if (!gridTabVidCaption.Children.Contains(bodrHXPreviewContainer))
            {
                if (gridTabPreview.Children.Contains(bodrHXPreviewContainer))
                {
                    gridTabPreview.Children.Remove(bodrHXPreviewContainer);
                }
                else
                {
                    gridTabMagicMoment.Children.Remove(bodrHXPreviewContainer);
                }
                gridTabVidCaption.Children.Add(bodrHXPreviewContainer);

                if (_curVideo != null)
                {
                    gridTabVidCaption.LayoutUpdated += new EventHandler(gridTabVidCaption_LayoutUpdated);
                }
            }

            if (gridTabMagicMoment.Children.Contains(gridSldrHX))
            {
                gridTabMagicMoment.Children.Remove(gridSldrHX);
                gridTabVidCaption.Children.Add(gridSldrHX);
            }

            // Only the caption tab lets the caption box be moved; the highlight icon is hidden and
            // the split buttons collapsed.
            _videoOverlay.IsCaptionMovable = true;
            _videoOverlay.IsCaptionShown = true;
            _videoOverlay.IsMagicMomentsIconShown = false;
            sldrHX.Visibility = Visibility.Visible;
            sldrPreview.Visibility = Visibility.Collapsed;
            stackSplitButtons.Visibility = Visibility.Collapsed;
            PausePreview();

            LoadHXCaption();
            // Refreshes the caption overlay from the engine for the current position.
            UpdateVideoOverlay();
        }

        /// <summary>
        /// One-shot: runs on the first layout pass after the reparenting, when the host has its new
        /// size. SetupPreviewUI resizes the engine window and clears the seekbar's bars, so
        /// LoadHXCaption redraws them. A new delegate for the same method removes the handler,
        /// because delegates compare by target and method.
        /// </summary>
        private void gridTabPreview_LayoutUpdated(object sender, EventArgs e)
        {
            SetupPreviewUI();
            LoadHXCaption();

            gridTabPreview.LayoutUpdated -= new EventHandler(gridTabPreview_LayoutUpdated);
        }

        /// <summary>
        /// Same one-shot pattern as the Preview tab handler, for the Magic Moments grid.
        /// </summary>
        private void gridTabMagicMoment_LayoutUpdated(object sender, EventArgs e)
        {
            SetupPreviewUI();
            LoadHXCaption();

            gridTabMagicMoment.LayoutUpdated -= new EventHandler(gridTabMagicMoment_LayoutUpdated);
        }

        private void gridTabVidCaption_LayoutUpdated(object sender, EventArgs e)
        {
            SetupPreviewUI();
            LoadHXCaption();
            // Also outlines the caption box, as on entering the caption tab.
            _videoOverlay.rectVidCaption.Stroke = (Brush)App.Current.Resources["CommonSelectionForegroundBrush"];

            gridTabVidCaption.LayoutUpdated -= new EventHandler(gridTabVidCaption_LayoutUpdated);
        }

        /// <summary>
        /// Loads the selected video in one pass: the UI-only part and the engine part run back to
        /// back, unlike a list selection change, which puts off LoadActualVideo through
        /// _selectSrcTimer. The panes stay frozen from PrepareToLoadVideo until the end.
        /// </summary>
        private void LoadNewVideo()
        {
            Utils.MVLOG("Load new video");

            PrepareToLoadVideo();

            _curVideo = (VisualSource)listboxVideoList.SelectedItem;

            LoadVideoForUIOnly();
            LoadActualVideo();
            FreezePanes(false); // unfreeze

            Utils.MVLOG("- done");
        }

        /// <summary>
        /// Switches the visible clip at once but puts off the engine load by 700 ms; every new
        /// selection stops and restarts the timer, so arrowing through three items within that time
        /// loads only the third. The panes stay frozen until SelectSrcTimeout_Tick runs.
        /// Reselecting the current item, and any change before ContentRendered has set _curVideo,
        /// is ignored.
        /// </summary>
        private void listboxVideoList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // ignore everything done by xaml init 
            if (!IsLoaded || _selectSrcTimer == null)
                return;

            if (e.AddedItems.Count <= 0)
            {
                return;
            }

            // ignore same selection
            if (_curVideo != null && _curVideo != (VisualSource)listboxVideoList.SelectedItem)  // != null for 1st time loading
            {
                Utils.MVLOG("Change video selection");
                StopAllTimers();
                PrepareToLoadVideo();

                _curVideo = (VisualSource)listboxVideoList.SelectedItem;

                LoadVideoForUIOnly();
                // delay actual video loading to avoid stacking up background analysis
                _selectSrcTimer.Start();
            }
        }

        /// <summary>
        /// StopAllTimers also stops this timer, so each settled selection causes one engine load.
        /// </summary>
        private void SelectSrcTimeout_Tick(object sender, EventArgs e)
        {
            // ignore everything done by xaml init 
            if (!IsLoaded || _selectSrcTimer == null)
                return;

            StopAllTimers();
            LoadActualVideo();
            FreezePanes(false); // unfreeze
        }

        /// <summary>
        /// _curVideo already refers to the newly selected item here, so it is only tested for null.
        /// The save and shutdown calls take no ID, and they run before LoadActualVideo calls
        /// SetupPreviewHX for the new clip.
        /// </summary>
        private void SaveCurVideoInfo()
        {
            if (_bSelectedNotSaved)
            {
                // save current hx if it had any and different from the selected video
                if (_curVideo != null && App.mvEngine.CurHXVidID != -1)
                {
                    App.mvEngine.SaveHXInfo();
                    App.mvEngine.ShutdownPreviewHX();
                    Utils.MVLOG("saved last selected video, now to load new one");
                }
                _bSelectedNotSaved = false;
            }
        }

        /// <summary>
        /// Pauses, freezes the panes, clears bars and ticks, zeroes the seekbars and drops the
        /// cached segment, which belonged to the old clip.
        /// </summary>
        private void PrepareToLoadVideo()
        {
            PausePreview();
            FreezePanes(true);
            ResetHXCaptionUI();
            _cachedLastHXBar.Reset();
        }

        /// <summary>
        /// Swaps DataContext so bindings show the new clip, and shows its thumbnail in place of the
        /// native preview until the engine has the clip.
        /// </summary>
        private void LoadVideoForUIOnly()
        {
            Focus();

            IsCurrentVideoWideScreen = _curVideo.Is16x9 == 1;
            DataContext = _curVideo;
            HidePreviewHostWindow();
        }

        /// <summary>
        /// Hands the current clip to the engine under a wait cursor, with the list disabled
        /// meanwhile. The list is re-enabled only if no blocking bar was raised, because
        /// LoadHXCaption may start an analysis that must keep it disabled.
        /// </summary>
        private void LoadActualVideo()
        {
            using (OverrideCursor oc = new OverrideCursor(Cursors.Wait))
            {
                listboxVideoList.IsEnabled = false;

                SaveCurVideoInfo();

                // Falls back to the list's selected item when no clip was set before this load.
                if (_curVideo == null)
                {
                    Utils.MVLOG("ASSERT: _curVideo is invalid");
                    _curVideo = (VisualSource)listboxVideoList.SelectedItem;
                }

                UpdateMultiSplitButton();

                // Loads the clip's info if it is not loaded yet, before SetupPreviewUI and the
                // engine setup read its times.
                if (!_curVideo.IsInfoLoaded)
                {
                    App.mvThumbManager.LoadVisual(_curVideo);
                }

                SetupPreviewUI();

                // Non-HD clips are set up for preview at once. An HD clip that is not analysed is
                // not; LoadHXCaption below starts its analysis, and the engine preview is set up
                // when that analysis ends.
                bool bAnalyzed = true;
                if (_curVideo.IsHD)
                {
                    bAnalyzed = App.mvEngine.IsMediaAnalyzedHX(_curVideo.ID, _curVideo.FileDuration.TotalSeconds);
                }
                if (bAnalyzed)
                {
                    App.mvEngine.SetupPreviewHX(_curVideo.ID, _curVideo.FileDuration.TotalSeconds, _curVideo.StartTime);
                    // Returns the state and seekbar to the start when the previous clip was
                    // playing or paused; in the stopped state it does nothing.
                    StopPreview();
                }

                LoadHXCaption();

                _videoOverlay.Show();

                _bSelectedNotSaved = true;

                if (!_bBlocked)
                {
                    listboxVideoList.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Disables or enables all three tabs and their grids together, and hides the overlay
        /// window while frozen, since it is a separate window.
        /// </summary>
        private void FreezePanes(bool bFreeze)
        {
            bool bUnfreeze = !bFreeze;

            if (bFreeze)
            {
                _videoOverlay.Hide();
            }
            else
            {
                _videoOverlay.Show();
            }

            tabMagicMoment.IsEnabled = bUnfreeze;
            tabVidCaption.IsEnabled = bUnfreeze;
            tabPreview.IsEnabled = bUnfreeze;
            gridTabMagicMoment.IsEnabled = bUnfreeze;
            gridTabVidCaption.IsEnabled = bUnfreeze;
            gridTabPreview.IsEnabled = bUnfreeze;

            if (bUnfreeze)
            {
                // unfreeze time. Sometimes focus is lost during the time when 
                // the panes are frozen into meaningless data, so we focus back
                // after unfreezing to restore it to the user.
                this.listboxVideoList.Focus();
            }
        }

        /// <summary>
        /// Stops only the selection and seek-debounce timers; _timer, _warningTimer and
        /// _timerResume keep running.
        /// </summary>
        private void StopAllTimers()
        {
            if (_selectSrcTimer != null)
            {
                _selectSrcTimer.Stop();
            }
            if (_seekingTimer != null)
            {
                _seekingTimer.Stop();
            }
        }

        /// <summary>
        /// Stops pending timers and playback, then saves highlight edits for every listed video
        /// that has undo history, except under the IsForFamily(1u) check, and closes.
        /// </summary>
        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("OK: close video dialog");
            StopAllTimers();
            App.mvEngine.StopPreviewHX();

            if ( !App.mvEngine.IsForFamily(1u) )
            {
                SaveVideoInfo();
            }

            this.Close();
            Utils.MVLOG("- done");
        }

        /// <summary>
        /// Only stops pending timers: nothing is saved and Close is not called here.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Utils.MVLOG("cancel: close video dialog");
            StopAllTimers();
            Utils.MVLOG("- done");
        }

        /// <summary>
        /// Sizes the engine's native preview to the host and resets both seekbar ranges to the
        /// clip's start and end, clearing bars and ticks; callers redraw them through
        /// LoadHXCaption.
        /// </summary>
        private void SetupPreviewUI()
        {
            if (_curVideo != null)
            {
                /* BEGIN PREVIEW */
                Point dpiScreen = Utils.GetDPI(this);
                // The engine window is sized in device pixels, while WPF sizes are in 1/96-inch
                // units, so sizes are scaled by DPI/96 and rounded up. At 144 DPI a 320 x 180 host
                // gives a factor of 1.5 and a 480 x 270 engine window.
                double dX = dpiScreen.X / 96.0;
                double dY = dpiScreen.Y / 96.0;
                App.mvEngine.SetPreviewWndHandle(ctrlhostHXPreview.Handler);
                ctrlhostHXPreview.UpdateLayout();
                App.mvEngine.PreviewWinX = 0;
                App.mvEngine.PreviewWinY = 0;
                App.mvEngine.PreviewWinW = (int)Math.Ceiling(ctrlhostHXPreview.ActualWidth * dX);
                App.mvEngine.PreviewWinH = (int)Math.Ceiling(ctrlhostHXPreview.ActualHeight * dY);
                App.mvEngine.RefreshPreviewWinHX();
                RelocateVideoOverlay();
                /* END PREVIEW */

                /* BEGIN ANALYZE */
                _updateVideoPos = false;
                // Changing Minimum and Maximum can coerce the slider values and raise
                // ValueChanged, which must not seek the engine.
                sldrPreview.Minimum = _curVideo.StartTime;
                sldrPreview.Maximum = _curVideo.EndTime;

                sldrHX.Minimum = _curVideo.StartTime;
                sldrHX.Maximum = _curVideo.EndTime;
                _updateVideoPos = true;

                sldrHX.ClearAllBars();
                sldrHX.Ticks.Clear();
                /* END ANALYZE */
            }
        }

        /// <summary>
        /// Locking is handled like a suspend and unlocking like a resume.
        /// </summary>
        private void MVVideoWin_SystemLock(object sender, RoutedEventArgs e)
        {
            MVVideoWin_SystemSuspending(sender, e);
        }

        private void MVVideoWin_SystemUnlock(object sender, RoutedEventArgs e)
        {
            MVVideoWin_SystemResuming(sender, e);
        }

        /// <summary>
        /// Starts a 100 ms poll, created once, that closes the dialog as soon as it is visible
        /// after the resume.
        /// </summary>
        private void MVVideoWin_SystemResuming(object sender, RoutedEventArgs e)
        {
            if (_timerResume == null)
            {
                _timerResume = new DispatcherTimer();
                _timerResume.Interval = new TimeSpan(0, 0, 0, 0, 100);
                _timerResume.Tick += new EventHandler(TimerResume_Tick);
            }
            _timerResume.Start();
        }

        /// <summary>
        /// Restarts itself every 100 ms until the dialog is visible, then closes it.
        /// </summary>
        private void TimerResume_Tick(object sender, EventArgs e)
        {
            _timerResume.Stop();
            if (IsVisible)
            {
                Utils.MVLOG("system resumed: close video dialog");
                this.Close();
                return;
            }
            _timerResume.Start();
        }

        /// <summary>
        /// Only a playing preview is shut down; paused or stopped previews keep their engine
        /// resources.
        /// </summary>
        private void MVVideoWin_SystemSuspending(object sender, RoutedEventArgs e)
        {
            StopAllTimers();
            if (_previewState == PREVIEW_STATE.PLAYING)
            {
                // this brings resource release via the msgQ
                // new experiment: leave it to windows to kill the
                // resources. Do the heavier resource cleanup on screensaver msg or suspended timer
                Utils.MVLOG("MVVideoWin_SystemSuspending");
                // stop playing and cleanup each time the PC goes suspend or locked
                App.mvEngine.ShutdownPreviewHX();
            }
        }

        private void PlayPausePreview()
        {
            if (_previewState == PREVIEW_STATE.PLAYING)
            {
                PausePreview();
            }
            else
            {
                PlayPreview();
            }
        }

        /// <summary>
        /// Starts playback only when the engine has a clip (CurHXVidID is not -1) and it is not
        /// already playing. A pending CurMVPrvLoc is applied after play starts and then cleared, so
        /// it is used once.
        /// </summary>
        private void PlayPreview()
        {
            if (_previewState != PREVIEW_STATE.PLAYING && App.mvEngine.CurHXVidID != -1)
            {
                App.mvEngine.PlayPreviewHX();
                if (_curVideo.CurMVPrvLoc != 0)
                {
                    App.mvEngine.SeekPreviewToPosHX(_curVideo.CurMVPrvLoc);
                    _curVideo.CurMVPrvLoc = 0;
                }
                pathPlay.Data = (Geometry)Application.Current.Resources["VideoPauseGeometry"];
                _previewState = PREVIEW_STATE.PLAYING;
            }
        }

        /// <summary>
        /// Only a playing preview pauses; other states are left unchanged.
        /// </summary>
        internal void PausePreview()
        {
            if (_previewState == PREVIEW_STATE.PLAYING)
            {
                App.mvEngine.PausePreviewHX();
                pathPlay.Data = (Geometry)Application.Current.Resources["VideoPlayGeometry"];
                _previewState = PREVIEW_STATE.PAUSED;
            }
        }

        /// <summary>
        /// Acts only from playing or paused. ResetSeekbarPos writes 0 rather than the clip start,
        /// and UpdateTimeLabel floors the elapsed time at zero, so a clip starting at 30 s shows
        /// zero elapsed.
        /// </summary>
        private void StopPreview()
        {
            if (_previewState == PREVIEW_STATE.PLAYING || _previewState == PREVIEW_STATE.PAUSED)
            {
                _previewState = PREVIEW_STATE.STOPPED;
                /* Engine has its own cleanup before sending stop to UI
                 * We remove the force here as had problems with crashing app*/
                ResetSeekbarPos(); // restore to start pos
                pathPlay.Data = (Geometry)Application.Current.Resources["VideoPlayGeometry"];
                App.mvEngine.StopPreviewHX();
            }
        }

        /// <summary>
        /// Shows the native host and updates the time label and single-split button for dNewPos.
        /// Only with seekPreview does it seek the engine, refresh the overlay and record the
        /// position for HandleSeekAtThumbLostCapture.
        /// </summary>
        private void UpdateToSliderPos(double dNewPos, bool seekPreview)
        {
            ShowPreviewHostWindow();
            UpdateTimeLabel(dNewPos);
            UpdateSingleSplitButton(dNewPos);
            if (seekPreview)
            {
                App.mvEngine.SeekPreviewToPosHX(dNewPos);
                UpdateVideoOverlay();
                _nLastSeekedSliderPos = dNewPos;
            }
        }

        /// <summary>
        /// Paints black while _previewState still has its default value, and asks the engine to
        /// redraw its frame when paused or stopped; while playing, the engine's updates repaint it.
        /// </summary>
        private void ctrlhostHXPreview_Paint(object sender, RoutedEventArgs e)
        {
            // Only blank the screen if there is no preview
             if (_previewState == default(PREVIEW_STATE))
            {
                ctrlhostHXPreview.PaintBlackScreen(this);
            }
             // repaint frame only after Paused or Stopped. Playing handled by the eTimerUpdate. This
             // prevents massive flickering back and fourth
             else if (_previewState == PREVIEW_STATE.PAUSED || _previewState == PREVIEW_STATE.STOPPED)
             {
                App.mvEngine.RefreshPreviewWinHX();
             }
        }

        private void btnHXPlay_Click(object sender, RoutedEventArgs e)
        {
            PlayPausePreview();
        }

        /// <summary>
        /// False while the slider or its thumb is not yet available; otherwise true while the thumb
        /// holds the mouse or the slider reports a seek.
        /// </summary>
        private bool IsPreviewDragSeeking()
        {
            if (sldrPreview == null || sldrPreview.Thumb == null)
            {
                return false;
            }

            return sldrPreview.Thumb.IsMouseCaptured
                || sldrPreview.IsSeeking;
        }

        /// <summary>
        /// While paused or stopped, each change restarts the 50 ms debounce with the newest value,
        /// so a drag seeks only when the thumb rests: ten changes 20 ms apart give one seek, 50 ms
        /// after the last. While playing, only a user drag updates the time label and split button;
        /// the engine seeks when the thumb is released.
        /// </summary>
        private void sldrPreview_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // always stop the timer on any user action
            if (_seekingTimer != null)
            {
                _seekingTimer.Stop();
            }

            // if _updateVideoPos is false, it means we're in the process of changing
            // the seekbar value due to seek done to the preview player. We don't want
            // to re-seek the player due to seek update to the seekbar, i.e. double seek.

            if (false == _updateVideoPos)
            {
                return;
            }

            // Only seek preview if paused or stopped (not 'currently' playing)
            if (_previewState == PREVIEW_STATE.PAUSED || _previewState == PREVIEW_STATE.STOPPED)
            {
                _seekingTimer.Tag = sldrPreview.Value;
                _seekingTimer.Start();
            }
            else if (_previewState == PREVIEW_STATE.PLAYING)
            {
                if (IsPreviewDragSeeking())  // dragging the thumb
                {
                    // seek preview when dragging the thumb, no need to wait

                    // caption and magic moment ruler is not dependent on seeking, no need to update
                    UpdateToSliderPos(sldrPreview.Value, false);
                }
            }
        }

        private void sldrPreview_ThumbLostCaptured(object sender, RoutedEventArgs e)
        {
            HandleSeekAtThumbLostCapture(sldrPreview.Value);
        }

        /// <summary>
        /// Seeks to the released thumb's position unless the debounce already did. Paused and
        /// dragged to 42.0, the debounce seeks and records 42.0, so a release at 42.0 returns
        /// early, while a release at 43.1 seeks. After a seek made here the marker becomes -1,
        /// which matches no real position.
        /// </summary>
        private void HandleSeekAtThumbLostCapture(double nNewPos)
        {
            if (_seekingTimer != null)
            {
                _seekingTimer.Stop();
            }

            // compare last seeked position with the
            // new seek position to avoid double seek.
            if (_nLastSeekedSliderPos == nNewPos)
            {
                return;
            }

            UpdateToSliderPos(nNewPos, true);

            // invalidate value to distinguish from normal value change event
            _nLastSeekedSliderPos = -1;
        }

        /// <summary>
        /// Sets up stepwise splitting at shot boundaries. The boundary count, 0 when there is no
        /// list, becomes the progress denominator, progress starts at 0%, and _timer fires every 5
        /// ms so timer_Tick splits one piece per tick with repaints in between. _timer is stopped
        /// before its Interval changes.
        /// </summary>
        private void SplitVideoByShots()
        {
            // setup initial blocking UI
            _splitTotal = (_curVideo.ShotBoundaryList == null ? 0 : _curVideo.ShotBoundaryList.Count);
            _splitIndex = 0;
            // After analysis triggered by a split, the analysis progress bar is still shown and is
            // reused here. A new one is created only when none is shown.
            if (_blkProgBar == null || !gridMain.Children.Contains(_blkProgBar))
            {
                SetupBlockingProgressBar();
            }

            double prog = 0;
            string label = string.Format(Properties.Resources.MVVideoDialogMsgSplitPercent, prog.ToString("P0"));
            _blkProgBar.SetProgressLabel(label);
            _blkProgBar.SetProgressBarValue(0);

            _timerState = TIMERSTATE.SPLITTING;
            _timer.Stop();
            _timer.Interval = new TimeSpan(0, 0, 0, 0, 5);
            _timer.Start();
        }

        /// <summary>
        /// Three paths. With highlights loaded, pending edits are saved before splitting. With
        /// analysis done but highlights not loaded, shot boundaries are loaded first. Otherwise the
        /// clip is analysed behind a blocking bar, and when that ends on the Preview tab for a
        /// non-HD clip, mvEngine_evTimerUpdate goes on with the split. A clip that is reported as
        /// not splittable gets a message and is not split.
        /// </summary>
        private void btnMultiSplit_Click(object sender, RoutedEventArgs e)
        {
            _bMultiSplit = true;

            // pause the preview just in case .. not sure
            PausePreview();

            if (_curVideo.IsHXLoaded)
            {
                if (!_curVideo.CanSplit)
                {
                    MessageBox.Show(Properties.Resources.MVMainMsgCantAutoSplit);
                    return;
                }

                int nCanUndo, nCanRedo;
                App.mvEngine.CanUndoRedoHX(out nCanUndo, out nCanRedo);
                if (nCanUndo == 1)
                {
                    // save hx
                    App.mvEngine.SaveHXInfo();
                }
                SplitVideoByShots();
            }
            else if (_curVideo.IsAnalysed)
            {
                LoadShotBoundary();
                if (!_curVideo.CanSplit)
                {
                    MessageBox.Show(Properties.Resources.MVMainMsgCantAutoSplit);
                    return;
                }
                SplitVideoByShots();
            }
            else
            {
                StopPreview();
                HidePreviewHostWindow();
                SetupBlockingProgressBar();
                App.mvEngine.AnalyseHXVid(_curVideo.ID);
            }
        }

        /// <summary>
        /// Captures the current play position for timer_Tick's single split and saves pending edits
        /// first. The bar runs indeterminate without a cancel button, and timer_Tick restores both.
        /// _timer keeps whatever Interval was last assigned to it.
        /// </summary>
        private void btnSingleSplit_Click(object sender, RoutedEventArgs e)
        {
            _bMultiSplit = false;

            // get current selection and save the values 
            // coz this is what we're gonna to use to split the video 
            // at the first possible point
            PausePreview(); // pause the preview, otherwise audio message voice continue playing when goes to background
            double dPos = 0;
            App.mvEngine.GetPreviewPosHX(out dPos);
            _splitLoc = dPos;

            int nCanUndo, nCanRedo;
            if (_curVideo.IsHXLoaded)
            {
                App.mvEngine.CanUndoRedoHX(out nCanUndo, out nCanRedo);
                if (nCanUndo == 1)
                {
                    // save hx
                    App.mvEngine.SaveHXInfo();
                }
            }

            // setup initial blocking UI
            if (_blkProgBar == null || !gridMain.Children.Contains(_blkProgBar))
            {
                SetupBlockingProgressBar();
            }

            // setup visuals for single split
            string label = string.Format(Properties.Resources.MVVideoDialogMsgSplitPercent, "");
            _blkProgBar.SetProgressLabel(label);
            _blkProgBar.SetProgressBarValue(0);
            _blkProgBar.EnableCancelBtn(false);
            _blkProgBar.SetProgressBarIndeterminate(true);

            // start the timer to transition into single split procedure
            _timerState = TIMERSTATE.SPLITTING;
            _timer.Start();
        }

        /// <summary>
        /// Asks the main window to cut vs at its first suitable boundary. On success the new piece
        /// becomes the next one to split and one step is counted. When vsNew is null or the index
        /// is -1, nothing is cached or counted; the index is returned as is for timer_Tick.
        /// </summary>
        private int SplitVidByShotBound(VisualSource vs)
        {
            int nBgnIdx;
            VisualSource vsNew = _mainWindow.SplitVideoAtFirstBestBoundary(vs, out nBgnIdx);
            if (vsNew == null || nBgnIdx == -1)
            {
                return nBgnIdx;
            }
            _vsSplitCache = vsNew;
            ++_splitIndex;

            return nBgnIdx;
        }

        /// <summary>
        /// Cuts the current clip at dblLoc, recomputes whether the remainder can still be split,
        /// and selects the new piece, which starts the deferred load in
        /// listboxVideoList_SelectionChanged.
        /// </summary>
        private void SplitVidByLoc(double dblLoc)
        {
            VisualSource vsNew = _mainWindow.SplitVideo(_curVideo, dblLoc, -1);
            _curVideo.CanSplit = App.mvEngine.HasSplittableBounds(_curVideo);
            listboxVideoList.SelectedItem = vsNew;
            listboxVideoList.ScrollIntoView(vsNew);
        }

        /// <summary>
        /// Shows highlights and captions for the current clip, loading shot boundaries when
        /// analysis exists. Without analysis it starts one behind a blocking bar, except for a
        /// non-HD clip on the Preview tab, which plays unanalysed. No analysis is started while one
        /// runs or while a bar is already shown.
        /// </summary>
        private void LoadHXCaption()
        {
            if (_curVideo == null)
            {
                return;
            }
            if (_curVideo.IsHXLoaded)
            {
                UpdateHXCaptionUI();
                UpdateMultiSplitButton();
            }
            else
            {
                bool bAnalyzed = App.mvEngine.IsMediaAnalyzedHX(_curVideo.ID, _curVideo.FileDuration.TotalSeconds);
                if (bAnalyzed)
                {
                    LoadShotBoundary();
                    UpdateHXCaptionUI();
                    UpdateMultiSplitButton();
                }
                else
                {
                    // The condition reduces to: not on the Preview tab, or the clip is HD.
                    if (CurrentTab != VIDEO_DIALOG_TAB.PREVIEW ||
                        (CurrentTab == VIDEO_DIALOG_TAB.PREVIEW && _curVideo.IsHD == true))
                    {
                        // start the analysis routine if one is not already started
                        if (false == _isAnalyzing && !gridMain.Children.Contains(_blkProgBar))
                        {
                            StopPreview();
                            HidePreviewHostWindow();
                            SetupBlockingProgressBar();
                            App.mvEngine.AnalyseHXVid(_curVideo.ID);
                        }
                    }
                }
            }
        }

        private void LoadShotBoundary()
        {
            if (_curVideo.IsHXLoaded)
            {
                return;
            }

            App.mvEngine.LoadShotBoundary(_curVideo);
        }

        private void ResetHXCaptionUI()
        {
            sldrHX.ClearAllBars();
            sldrHX.Ticks.Clear();
            ResetSeekbarPos();
        }

        private void UpdateHXCaptionUI()
        {
            UpdateHXCaptionUI(MagicMomentBarType.UNKNOWN);
        }

        /// <summary>
        /// Redraws bars, undo/redo state, seekbar position and overlay, but only once the clip's
        /// highlights are loaded. type goes to the overlay as a hint, so the icon need not be
        /// looked up. It also records that highlight UI was shown and for which list item, which a
        /// cancelled analysis uses.
        /// </summary>
        private void UpdateHXCaptionUI(MagicMomentBarType type)
        {
            if (_curVideo.IsHXLoaded)
            {
                UpdateSeekbarHXSeg();
                UpdateUndoRedoButtons();
                _cachedLastHXBar.Reset();
                UpdateSeekbarPos();
                UpdateVideoOverlay(type);

                _isMagicMomentDirty = true;
                _prevVidIndex = listboxVideoList.SelectedIndex;
            }
        }

        /// <summary>
        /// While a mark is held during playback, only the temporary bar is stretched to the current
        /// play position and the caption bars are redrawn; include and exclude bars stay as they
        /// were. Otherwise everything is redrawn in the order includes, excludes, captions,
        /// matching the counts that GetSegmentStartEnd subtracts from a slider index.
        /// </summary>
        private void UpdateSeekbarHXSeg()
        {
            if (_isHXHeldDown)
            {
                double dStart;
                App.mvEngine.GetPreviewPosHX(out dStart);
                sldrHX.UpdateTempBar(dStart);
                sldrHX.ClearCaptionBar();
                DrawBar(MagicMomentBarType.CAPTION);
            }
            else
            {
                sldrHX.ClearAllBars();

                // draw tick first so it doesnt cover other bars
                if (_curVideo.ShotBoundaryList != null && _curVideo.ShotBoundaryList.Count > 0)
                {
                    sldrHX.Ticks = _curVideo.ShotBoundaryList.Clone();
                }

                DrawBar(MagicMomentBarType.INCLUDE);
                DrawBar(MagicMomentBarType.EXCLUDE);
                DrawBar(MagicMomentBarType.CAPTION);
            }
        }

        /// <summary>
        /// Draws each engine entry of one type clipped to the clip's start and end. Entries wholly
        /// outside, entries that shrink to zero length and inverted entries are skipped. For a clip
        /// from 10 to 40, an entry 5-12 draws as 10-12, 40-50 clamps to 40-40 and is skipped, and
        /// 50-60 is skipped outright.
        /// </summary>
        private void DrawBar(MagicMomentBarType type)
        {
            uint nItemCount = 0;
            if (type == MagicMomentBarType.INCLUDE || type == MagicMomentBarType.EXCLUDE)
            {
                nItemCount = App.mvEngine.GetHXInfoCount((uint)type);
            }
            else if (type == MagicMomentBarType.CAPTION)
            {
                nItemCount = App.mvEngine.GetVideoCaptionCount();
            }

            for (uint nIdx = 0; nIdx < nItemCount; nIdx++)
            {
                Brush brush = null;
                double dblStart = 0;
                double dblEnd = 0;
                string strCaption = "";

                // Highlights
                if (type == MagicMomentBarType.INCLUDE || type == MagicMomentBarType.EXCLUDE)
                {
                    App.mvEngine.GetHXInfoByIdx((uint)type, nIdx, out dblStart, out dblEnd);
                }
                else if (type == MagicMomentBarType.CAPTION)
                {
                    App.mvEngine.GetVideoCaption(nIdx, out strCaption, out dblStart, out dblEnd);
                }

                if (dblStart > _curVideo.EndTime || dblEnd < _curVideo.StartTime)
                {
                    continue;
                }
                if (dblStart < _curVideo.StartTime)
                {
                    dblStart = _curVideo.StartTime;
                }
                if (dblEnd > _curVideo.EndTime)
                {
                    dblEnd = _curVideo.EndTime;
                }
                if (dblStart == dblEnd)
                {
                    continue;
                }
                if (dblStart > dblEnd)
                {
                    Utils.MVLOG("Error: Painting for type-" + type + "start and end timings are invalid! [" + dblStart + "-" + dblEnd + "]");
                    continue;
                }

                switch (type)
                {
                    case MagicMomentBarType.INCLUDE: brush = (Brush)FindResource("MagicMomentsHighlightBarBrush"); break;
                    case MagicMomentBarType.EXCLUDE: brush = (Brush)FindResource("MagicMomentsExcludeBarBrush"); break;
                    case MagicMomentBarType.CAPTION: brush = (Brush)FindResource("MagicMomentsCaptionBarBrush"); break;
                }

                sldrHX.CreateBar(dblStart, dblEnd, type, brush);
            }
        }

        /// <summary>
        /// Syncs both seekbars, the time label and the split button to the engine's current
        /// position.
        /// </summary>
        private void UpdateSeekbarPos()
        {
            double nCurPreviewPos;
            App.mvEngine.GetPreviewPosHX(out nCurPreviewPos);

            // update slider and labels with current time info
            SetSeekbarPos(nCurPreviewPos);
            UpdateTimeLabel(nCurPreviewPos);
            UpdateSingleSplitButton(nCurPreviewPos);
        }

        private void ResetSeekbarPos()
        {
            SetSeekbarPos(0);
            UpdateTimeLabel(0);
            UpdateSingleSplitButton(0);
        }

        /// <summary>
        /// Writes both seekbars with _updateVideoPos cleared, so neither ValueChanged handler seeks
        /// the engine back.
        /// </summary>
        private void SetSeekbarPos(double newPos)
        {
            _updateVideoPos = false;
            sldrHX.Value = newPos;
            sldrPreview.Value = newPos;
            
            _updateVideoPos = true;
        }

        /// <summary>
        /// The engine reports 1 for each action that is available.
        /// </summary>
        private void UpdateUndoRedoButtons()
        {
            int nCanUndo, nCanRedo;
            App.mvEngine.CanUndoRedoHX(out nCanUndo, out nCanRedo);

            btnHXUndo.IsEnabled = (nCanUndo == 1);
            btnHXRedo.IsEnabled = (nCanRedo == 1);
        }

        /// <summary>
        /// An overlap is reported ahead of a too-long highlight. The popup opens only when the text
        /// changes, so a warning already shown is not animated again; CloseHXWarningPopup clears
        /// the text once hidden, so the same warning can appear again later.
        /// </summary>
        private void CheckHiliteWarning()
        {
            int nErrOverlap = 0;
            int nErrExceedShotLen = 0;
            App.mvEngine.CheckLastHiliteStatus(out nErrExceedShotLen, out nErrOverlap);

            if (nErrOverlap != 0)  // overlap error takes precendence
            {
                if (txtMMomentWarning.Text != Properties.Resources.MVVideoDialogMsgCrossshot)
                {
                    txtMMomentWarning.Text = Properties.Resources.MVVideoDialogMsgCrossshot;
                    OpenHXWarningPopup();
                }
            }
            else if (nErrExceedShotLen != 0)
            {
                if (txtMMomentWarning.Text != Properties.Resources.MVVideoDialogMsgToolong)
                {
                    txtMMomentWarning.Text = Properties.Resources.MVVideoDialogMsgToolong;
                    OpenHXWarningPopup();
                }
            }
        }

        /// <summary>
        /// Shows time since the clip's start, never negative: at position 95.5 in a clip starting
        /// at 30 s it shows 65.5 s, and positions before the start show zero.
        /// </summary>
        private void UpdateTimeLabel(double dPos)
        {
            if (_curVideo == null)
            {
                return;
            }

            double elapsedSecs = Math.Max(0, dPos - _curVideo.StartTime);
            TimeSpan time = TimeSpan.FromSeconds(elapsedSecs);
            lblHXDur.Content = Utils.FormatDuration(time);
        }

        /// <summary>
        /// sldrHX carries the clip's start and end from SetupPreviewUI, so the check holds on the
        /// Preview tab as well.
        /// </summary>
        private void UpdateSingleSplitButton(double dPos)
        {
            // do not allow single split if pos too close to the start or end
            btnSingleSplit.IsEnabled = !App.mvEngine.IsWithinNoSplitMargin(dPos, sldrHX.Minimum, sldrHX.Maximum);
        }

        private void UpdateMultiSplitButton()
        {
            if (_curVideo.IsHXLoaded)
            {
                btnMultiSplit.Visibility = (_curVideo.CanSplit ? Visibility.Visible : Visibility.Collapsed);
            }
            else
            {
                // will not be able to tell until analysis is done. This will get turned on/off later in LoadHXCaption
                btnMultiSplit.Visibility = Visibility.Visible;
            }
        }

        private void UpdateVideoOverlay()
        {
            UpdateVideoOverlay(MagicMomentBarType.UNKNOWN);
        }

        /// <summary>
        /// Refreshes the caption, then the highlight icon. A type whose integer value is -1 carries
        /// no hint, so the segment under the play position is looked up.
        /// </summary>
        private void UpdateVideoOverlay(MagicMomentBarType type)
        {
            UpdateCaptionOverlay();
            if (-1 == (int)type)
            {
                type = GetCurLocHXInfo();
            }
            
            _videoOverlay.ShowMagicMomentIcon(type);
        }

        /// <summary>
        /// Reads the caption at the current engine position; if the engine returns no text or no
        /// font, the overlay is left as is. Empty text means no caption there, so the global format
        /// is used, with the style last chosen in the font dialog, kept on the main window, when
        /// one exists.
        /// </summary>
        private void UpdateCaptionOverlay()
        {
            string str;
            uint uiColor;
            string logFont;
            double dblX, dblY, dblW, dblH;
            uint uiAlign, uiSync;
            App.mvEngine.GetCurVideoCaption(out str, out uiColor, out logFont,
                out dblX, out dblY, out dblW, out dblH, out uiAlign, out uiSync);
            if (str == null || logFont == null)
            {
                return;
            }

            if (str == "")
            {
                App.mvEngine.GetGlobalTextFormat(out uiColor, out logFont, out dblX, out dblY, out dblW, out dblH, out uiAlign);
                if (_mainWindow._globalCaptionColor != uint.MaxValue || _mainWindow._globalCaptionLogFont != null)
                {
                    uiColor = _mainWindow._globalCaptionColor;
                    logFont = _mainWindow._globalCaptionLogFont;
                }
            }

            // The overlay text is set before the text box, so txtVidCaption_TextChanged finds them
            // equal and does not send the loaded caption back to the engine.
            _videoOverlay.tbkVidCaption.Text = str;
            txtVidCaption.Text = str;
            _videoOverlay.CaptionColor = uiColor;
            _videoOverlay.CaptionLogFont = logFont;
            _videoOverlay.CaptionOffsetX = dblX;
            _videoOverlay.CaptionOffsetY = dblY;
            _videoOverlay.CaptionWidth = dblW;
            _videoOverlay.CaptionHeight = dblH;
            _videoOverlay.CaptionAlign = uiAlign;

            _videoOverlay.SetImageCaptionPropertiesToUI();
        }

        /// <summary>
        /// Finds which segment the play position is in: the cached segment first, then each include
        /// entry, then each exclude entry, with inclusive bounds. An include wins where both hold
        /// the position, and a hit is cached; outside all entries the answer is NEUTRAL.
        /// </summary>
        private MagicMomentBarType GetCurLocHXInfo()
        {
            double curLoc;
            App.mvEngine.GetPreviewPosHX(out curLoc);

            if (_cachedLastHXBar.IsWithin(curLoc))
            {
                return _cachedLastHXBar.hxType;
            }

            // check if current loc is within an include bar
            uint nCount = App.mvEngine.GetHXInfoCount((uint)MagicMomentBarType.INCLUDE);
            double start, end;
            for (uint idx = 0; idx < nCount; idx++)
            {
                App.mvEngine.GetHXInfoByIdx((uint)MagicMomentBarType.INCLUDE, idx, out start, out end);
                if (curLoc >= start && curLoc <= end)
                {
                    _cachedLastHXBar.Set(start, end, MagicMomentBarType.INCLUDE);
                    return MagicMomentBarType.INCLUDE;
                }
            }

            // check if current loc is within an exclude bar
            nCount = App.mvEngine.GetHXInfoCount((uint)MagicMomentBarType.EXCLUDE);
            for (uint idx = 0; idx < nCount; idx++)
            {
                App.mvEngine.GetHXInfoByIdx((uint)MagicMomentBarType.EXCLUDE, idx, out start, out end);
                if (curLoc >= start && curLoc <= end)
                {
                    _cachedLastHXBar.Set(start, end, MagicMomentBarType.EXCLUDE);
                    return MagicMomentBarType.EXCLUDE;
                }
            }

            // outside of bars, undecided
            return MagicMomentBarType.NEUTRAL;
        }

        /// <summary>
        /// Turns a slider bar index into engine start and end times. The index is taken to run
        /// across all bars, includes then excludes then captions, so the counts of earlier kinds
        /// are subtracted, and the index of the first entry DrawBar would draw is added. With
        /// includes 2-5, 12-20, 25-30 on a clip 10-40, entry 1 is the first drawable one, so slider
        /// index 0 maps to 12-20.
        /// </summary>
        private void GetSegmentStartEnd(MagicMomentBarType type, int index, out double start, out double end)
        {
            start = 0;
            end = 0;
            if (type == MagicMomentBarType.EXCLUDE)
            {
                int nIncludeCount = sldrHX.GetBarCount(MagicMomentBarType.INCLUDE);
                index -= nIncludeCount;
            }
            else if (type == MagicMomentBarType.CAPTION)
            {
                int nIncludeCount = sldrHX.GetBarCount(MagicMomentBarType.INCLUDE);
                int nExcludeCount = sldrHX.GetBarCount(MagicMomentBarType.EXCLUDE);
                index -= nIncludeCount + nExcludeCount;
            }

            // get the index of the first item that lies within the video start and end
            // this is because sometimes, there will some invalid bars not between start and end.
            if (type == MagicMomentBarType.INCLUDE)
            {
                uint nItemCount = App.mvEngine.GetHXInfoCount((uint)MagicMomentBarType.INCLUDE);
                double startValidIncChkBar = 0;
                double endValidIncChkBar = 0;
                uint nStartValidIncBarIdx = 0;

                for (uint nIdx = 0; nIdx < nItemCount; nIdx++)
                {
                    // Highlights
                    App.mvEngine.GetHXInfoByIdx((uint)type, nIdx, out startValidIncChkBar, out endValidIncChkBar);
                    // An entry counts when DrawBar would draw it: it overlaps the clip by more
                    // than a single point. If nothing matches, the offset stays 0.
                    if (startValidIncChkBar < endValidIncChkBar &&
                        startValidIncChkBar < _curVideo.EndTime && endValidIncChkBar > _curVideo.StartTime)
                    {
                        nStartValidIncBarIdx = nIdx;
                        break;
                    }
                } // end for nIdx

                App.mvEngine.GetHXInfoByIdx((uint)type, (uint)(index + nStartValidIncBarIdx), out start, out end);
            }
            else if (type == MagicMomentBarType.EXCLUDE)
            {
                uint nItemCount = App.mvEngine.GetHXInfoCount((uint)MagicMomentBarType.EXCLUDE);
                double startValidExcChkBar = 0;
                double endValidExcChkBar = 0;
                uint nStartValidExcBarIdx = 0;

                for (uint nIdx = 0; nIdx < nItemCount; nIdx++)
                {
                    // Highlights
                    App.mvEngine.GetHXInfoByIdx((uint)type, nIdx, out startValidExcChkBar, out endValidExcChkBar);
                    if (startValidExcChkBar < endValidExcChkBar &&
                        startValidExcChkBar < _curVideo.EndTime && endValidExcChkBar > _curVideo.StartTime)
                    {
                        nStartValidExcBarIdx = nIdx;
                        break;
                    }
                } // end for nIdx

                App.mvEngine.GetHXInfoByIdx((uint)type, (uint)(index + nStartValidExcBarIdx), out start, out end);
            }
            else if (type == MagicMomentBarType.CAPTION)
            {
                string strCaption;
                uint nItemCount = App.mvEngine.GetVideoCaptionCount();
                double startValidCaptChkBar = 0;
                double endValidCaptChkBar = 0;
                uint nStartValidCaptBarIdx = 0;

                for (uint nIdx = 0; nIdx < nItemCount; nIdx++)
                {
                    // Highlights
                    App.mvEngine.GetVideoCaption(nIdx, out strCaption, out startValidCaptChkBar, out endValidCaptChkBar);
                    // Captions use the same first-drawable test; the text that GetVideoCaption
                    // returns is not used here.
                    if (startValidCaptChkBar < endValidCaptChkBar &&
                        startValidCaptChkBar < _curVideo.EndTime && endValidCaptChkBar > _curVideo.StartTime)
                    {
                        nStartValidCaptBarIdx = nIdx;
                        break;
                    }
                } // end for nIdx

                App.mvEngine.GetVideoCaption((uint)(index + nStartValidCaptBarIdx), out strCaption, out start, out end);
            }
        }

        /// <summary>
        /// Shows the tip for the bar under the mouse, or closes it when the mouse is over no bar
        /// (index -1).
        /// </summary>
        private void sldrHX_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            MagicMomentBarType type;
            int index;
            sldrHX.GetMouseOverBarType(out type, out index);

            if (-1 == index)
            {
                popupHXBarTip.IsOpen = false;
                return;
            }

            OpenHXBarPopup(index, type);
        }

        /// <summary>
        /// Passes the dragged bar's stored bounds to the engine's adjust-start call and redraws;
        /// changes to includes are checked for overlap or length warnings.
        /// </summary>
        private void sldrHX_AdjustStart(object sender, AdjustEventArgs e)
        {
            double start, end;
            switch (e.BarType)
            {
                case MagicMomentBarType.INCLUDE:
                case MagicMomentBarType.EXCLUDE:
                    GetSegmentStartEnd(e.BarType, e.Index, out start, out end);
                    App.mvEngine.DoHXAdjustStart((uint)e.BarType, start, end);
                    UpdateHXCaptionUI(e.BarType);
                    if (e.BarType == MagicMomentBarType.INCLUDE)
                    {
                        CheckHiliteWarning();
                    }
                    break;
                case MagicMomentBarType.CAPTION:
                    GetSegmentStartEnd(e.BarType, e.Index, out start, out end);
                    App.mvEngine.DoCaptionAdjustStart(start, end);
                    UpdateHXCaptionUI(e.BarType);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Works like sldrHX_AdjustStart, but afterwards nudges sldrHX forward by 0.01 so
        /// ValueChanged fires and, when paused or stopped, the debounce seeks the preview to a
        /// refreshed frame.
        /// </summary>
        private void sldrHX_AdjustEnd(object sender, AdjustEventArgs e)
        {
            double start, end;
            switch (e.BarType)
            {
                case MagicMomentBarType.INCLUDE:
                case MagicMomentBarType.EXCLUDE:
                    GetSegmentStartEnd(e.BarType, e.Index, out start, out end);
                    App.mvEngine.DoHXAdjustEnd((uint)e.BarType, start, end);
                    UpdateHXCaptionUI(e.BarType);
                    if (e.BarType == MagicMomentBarType.INCLUDE)
                    {
                        CheckHiliteWarning();
                    }
                    IncrementSldrHXValue(); // static value increment
                    break;
                case MagicMomentBarType.CAPTION:
                    GetSegmentStartEnd(e.BarType, e.Index, out start, out end);
                    App.mvEngine.DoCaptionAdjustEnd(start, end);
                    UpdateHXCaptionUI(e.BarType);
                    IncrementSldrHXValue(); // static value increment
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Swaps the thumbnail for the native preview host and paints it black until the engine
        /// draws; it does nothing unless the host is hidden.
        /// </summary>
        private void ShowPreviewHostWindow()
        {
            if (ctrlhostHXPreview.Visibility == Visibility.Hidden)
            {
                ctrlhostHXPreview.Visibility = Visibility.Visible;
                imgHXPreviewThumbnail.Visibility = Visibility.Collapsed;
                ctrlhostHXPreview.RefreshToBlackScreen(this);
            }
        }

        private void HidePreviewHostWindow()
        {
            if (ctrlhostHXPreview.Visibility == Visibility.Visible)
            {
                ctrlhostHXPreview.Visibility = Visibility.Hidden;
                imgHXPreviewThumbnail.Visibility = Visibility.Visible;
            }
        }

        private bool IsHXDragSeeking()
        {
            if (sldrHX == null || sldrHX.Thumb == null)
            {
                return false;
            }

            return sldrHX.Thumb.IsMouseCaptured
                || sldrHX.IsSeeking;
        }

        /// <summary>
        /// Same debounce and drag handling as sldrPreview_ValueChanged, for the highlight seekbar.
        /// </summary>
        private void sldrHX_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // always stop the timer on any user action
            if (_seekingTimer != null)
            {
                _seekingTimer.Stop();
            }

            // if _updateVideoPos is false, it means we're in the process of changing
            // the seekbar value due to seek done to the preview player. We don't want
            // to re-seek the player due to seek update to the seekbar, i.e. double seek.

            if (false == _updateVideoPos)
            {
                return;
            }

            // Only seek preview if paused or stopped (not 'currently' playing)
            if (_previewState == PREVIEW_STATE.PAUSED || _previewState == PREVIEW_STATE.STOPPED)
            {
                _seekingTimer.Tag = sldrHX.Value;
                _seekingTimer.Start();
            }
            else if (_previewState == PREVIEW_STATE.PLAYING)
            {
                if (IsHXDragSeeking())  // dragging the thumb
                {
                    // seek preview when dragging the thumb, no need to wait
                    UpdateToSliderPos(sldrHX.Value, false);
                }
            }
        }

        private void sldrHX_ThumbLostCaptured(object sender, RoutedEventArgs e)
        {
            HandleSeekAtThumbLostCapture(sldrHX.Value);
        }

        /// <summary>
        /// Seeks to the value that the last ValueChanged stored in the timer's Tag; the timer is
        /// stopped, so it fires once for each pause in changes.
        /// </summary>
        private void SeekDragTimeout_Tick(object sender, EventArgs e)
        {
            // ignore everything done by xaml init 
            if (!IsLoaded || _seekingTimer == null)
                return;

            _seekingTimer.Stop();
            object timerTag = ((DispatcherTimer)sender).Tag;

            if (timerTag != null)
            {
                UpdateToSliderPos((double)timerTag, true);
            }
        }

        /// <summary>
        /// The step is 0.01 in slider units, which are seconds of the source, as UpdateTimeLabel
        /// reads them. It is skipped when it would reach Maximum: at 39.995 with a maximum of 40
        /// the value stays.
        /// </summary>
        private void IncrementSldrHXValue()
        {
            // the seek timer tag does not work with minor value adjustment e.g. +/- 1 frame only
            // when the + / - 1 frame is out of the timer tag setter's event catching ability
            // so instead, we add our own static value
            double staticIncrementValue = 0.01;

            // do not increment value if that results in sldr value out of range
            if ((sldrHX.Value + staticIncrementValue) < sldrHX.Maximum)
            {
                sldrHX.Value += staticIncrementValue;
            }
        }

        private void btnHX_IncludePreviewMouseDown(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shift while not playing marks the whole current shot; otherwise a normal or held mark is
        /// made. Key.Up calls this with null arguments, so Shift+Up does the same.
        /// </summary>
        private void btnHX_IncludeClick(object sender, RoutedEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0 &&
                _previewState != PREVIEW_STATE.PLAYING)
            {
                HiliteShot();
            }
            else
            {
                DoHXClick(MagicMomentBarType.INCLUDE);
            }
        }

        /// <summary>
        /// Releasing the button ends a held include mark; DoHXHeldEnd does nothing if none is held.
        /// </summary>
        private void btnHX_IncludePreviewMouseUp(object sender, RoutedEventArgs e)
        {
            DoHXHeldEnd(MagicMomentBarType.INCLUDE);
        }

        private void btnHX_NeutralPreviewMouseDown(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Shift while not playing neutralises the segment at the position through
        /// DoHXNeutralizeCurrent, called with both 0 and 1; otherwise a normal or held neutral mark
        /// is made.
        /// </summary>
        private void btnHX_NeutralClick(object sender, RoutedEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0 &&
                _previewState != PREVIEW_STATE.PLAYING)
            {
                NeutralCurHX();
            }
            else
            {
                DoHXClick(MagicMomentBarType.NEUTRAL);
            }
        }

        private void btnHX_NeutralPreviewMouseUp(object sender, RoutedEventArgs e)
        {
            DoHXHeldEnd(MagicMomentBarType.NEUTRAL);
        }

        private void btnHX_ExcludePreviewMouseDown(object sender, RoutedEventArgs e)
        {
        }

        private void btnHX_ExcludeClick(object sender, RoutedEventArgs e)
        {
            if ((Keyboard.Modifiers & ModifierKeys.Shift) > 0 &&
                _previewState != PREVIEW_STATE.PLAYING)
            {
                ExcludeShot();
            }
            else
            {
                DoHXClick(MagicMomentBarType.EXCLUDE);
            }
        }

        private void btnHX_ExcludePreviewMouseUp(object sender, RoutedEventArgs e)
        {
            DoHXHeldEnd(MagicMomentBarType.EXCLUDE);
        }

        private void btnHX_PrevFrameClick(object sender, RoutedEventArgs e)
        {
            DoSeekPreview(SEEK_TO_TYPE.BY_FRAME, false);
        }

        private void btnHX_NextFrameClick(object sender, RoutedEventArgs e)
        {
            DoSeekPreview(SEEK_TO_TYPE.BY_FRAME, true);
        }

        private void btnHX_PrevShotClick(object sender, RoutedEventArgs e)
        {
            DoSeekPreview(SEEK_TO_TYPE.BY_SNAPSHOT, false);
        }

        private void btnHX_NextShotClick(object sender, RoutedEventArgs e)
        {
            DoSeekPreview(SEEK_TO_TYPE.BY_SNAPSHOT, true);
        }

        private void btnHXExAll_Click(object sender, RoutedEventArgs e)
        {
            ExcludeShot();
        }

        private void btnHXRedo_Click(object sender, RoutedEventArgs e)
        {
            RedoHX();
        }

        private void btnHXUndo_Click(object sender, RoutedEventArgs e)
        {
            UndoHX();
        }

        private bool IsValidHXAction(MagicMomentBarType type)
        {
            return 
                MagicMomentBarType.NEUTRAL == type
                || MagicMomentBarType.EXCLUDE == type
                || MagicMomentBarType.INCLUDE == type;
        }

        /// <summary>
        /// Returns null for types other than the three mark kinds; DoHXClick then draws no
        /// temporary bar.
        /// </summary>
        private Brush GetHXBarBrush(MagicMomentBarType type)
        {
            if (type == MagicMomentBarType.NEUTRAL)
            {
                return (Brush)FindResource("MagicMomentsNeutralBarBrush");
            }
            else if (type == MagicMomentBarType.EXCLUDE)
            {
                return (Brush)FindResource("MagicMomentsExcludeBarBrush");
            }
            else if (type == MagicMomentBarType.INCLUDE)
            {
                return (Brush)FindResource("MagicMomentsHighlightBarBrush");
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// While playing, the first click starts a held mark: the engine is asked for the held
        /// interval, and a temporary bar 0.000001 wide is drawn so it has non-zero length until it
        /// is stretched. Later clicks before DoHXHeldEnd extend it with DoHXHeldDown. When not
        /// playing, a brief mark is made at the current frame. The UI is then redrawn with type as
        /// the icon hint.
        /// </summary>
        private void DoHXClick(MagicMomentBarType type)
        {
            if (_previewState == PREVIEW_STATE.PLAYING)
            {
                if (IsValidHXAction(type))
                {
                    if (!_isHXHeldDown)
                    {
                        _isHXHeldDown = true;
                        _nHXHeldType = type;
                        // Just in case is not at zero - required for engine to pickup the new zero range (0 to 0)
                        App.mvEngine.DoHXHeldStart((uint)type, 0);
                        double dStart, dEnd;
                        App.mvEngine.GetHXHeldInterval((uint)type, out dStart, out dEnd);
                        Brush brush = GetHXBarBrush(type);
                        if (null != brush)
                        {
                            sldrHX.CreateTempBar(dStart, dStart + 0.000001, type, brush);
                        }
                    }
                    else
                    {
                        App.mvEngine.DoHXHeldDown((uint)type);
                    }
                }
            }
            else
            {
                ShowPreviewHostWindow();
                App.mvEngine.DoHXBrief((uint)type);
            }

            UpdateHXCaptionUI(type);

            if (type == MagicMomentBarType.INCLUDE)
            {
                CheckHiliteWarning();
            }
        }

        /// <summary>
        /// Ends a held mark only if one is active. The engine's end call is made only for the type
        /// that started it; a different type is logged, but the held state is cleared and the
        /// temporary bar removed either way.
        /// </summary>
        private void DoHXHeldEnd(MagicMomentBarType type)
        {
            if (_isHXHeldDown)
            {
                if (_nHXHeldType == type)
                {
                    App.mvEngine.DoHXHeldEnd((uint)type);
                }
                else
                {
                    Utils.MVLOG("WARNING: HX held-end is for a different type! started-by: " + _nHXHeldType.ToString("G") + " ended-with: " + type.ToString("G"));
                }
                _isHXHeldDown = false;
                sldrHX.RemoveTempBar();
                _nHXHeldType = MagicMomentBarType.UNKNOWN;
                UpdateHXCaptionUI(type);
                if (type == MagicMomentBarType.INCLUDE)
                {
                    CheckHiliteWarning();
                }
            }
        }

        // next: Go to next frame or next second or next shot or end
        private void DoSeekPreview(SEEK_TO_TYPE nType, bool bNext)
        {
            ShowPreviewHostWindow();

            double nCurPreviewPos, nPosDelta;
            // Frame and shot seeks leave bounds to the engine; second seeks are clamped to the
            // clip, so 39.6 + 1 on a clip ending at 40 goes to 40. Every kind of seek is followed
            // by syncing the seekbars and overlay to the engine's resulting position.
            switch (nType)
            {
                case SEEK_TO_TYPE.BY_FRAME:
                    App.mvEngine.SeekHXFrame(bNext ? 1 : 0);
                    break;
                case SEEK_TO_TYPE.BY_SECOND:
                    nCurPreviewPos = 0;
                    App.mvEngine.GetPreviewPosHX(out nCurPreviewPos);
                    nPosDelta = bNext ? 1 : -1;
                    BoundedSeekPlayLoc(nCurPreviewPos + nPosDelta);
                    break;
                case SEEK_TO_TYPE.BY_SNAPSHOT:
                    App.mvEngine.SeekHXSnappoint(bNext ? 1 : 0);
                    break;
                case SEEK_TO_TYPE.BY_EXTREME:
                    if (_curVideo != null)
                    {
                        App.mvEngine.SeekPreviewToPosHX(bNext ? _curVideo.EndTime : _curVideo.StartTime);
                    }
                    break;
                default:
                    Utils.MVLOG("DoSeekPreview type unknown:" + nType);
                    break;
            }
            UpdateSeekbarPos();
            UpdateVideoOverlay();
        }

        /// <summary>
        /// Clamps to the clip's start and end when a clip is loaded; without one the position is
        /// passed on as given.
        /// </summary>
        private void BoundedSeekPlayLoc(double dNewPos)
        {
            if (_curVideo != null)
            {
                if (dNewPos < _curVideo.StartTime)
                {
                    dNewPos = _curVideo.StartTime;
                }
                else if (dNewPos > _curVideo.EndTime)
                {
                    dNewPos = _curVideo.EndTime;
                }
            }

            App.mvEngine.SeekPreviewToPosHX(dNewPos);
        }

        private void ExcludeShot()
        {
            App.mvEngine.DoHXShot(1);
            UpdateHXCaptionUI(MagicMomentBarType.EXCLUDE);
        }

        private void HiliteShot()
        {
            App.mvEngine.DoHXShot(0);
            UpdateHXCaptionUI(MagicMomentBarType.INCLUDE);
        }

        private void NeutralCurHX()
        {
            App.mvEngine.DoHXNeutralizeCurrent(0);
            App.mvEngine.DoHXNeutralizeCurrent(1);
            UpdateHXCaptionUI(MagicMomentBarType.NEUTRAL);
        }

        private void RedoHX()
        {
            App.mvEngine.RedoHX();
            UpdateHXCaptionUI();
        }

        private void UndoHX()
        {
            App.mvEngine.UndoHX();
            UpdateHXCaptionUI();
        }
        /// <summary>
        /// Sets the tip text and colour for the hovered bar type and places the tip centred on the
        /// mouse at the seekbar grid's top, in screen coordinates with absolute placement. For
        /// captions, index is offset by the first caption that overlaps the clip, where touching
        /// either end counts, before the text is read.
        /// </summary>
        private void OpenHXBarPopup(int index, MagicMomentBarType type)
        {
            if (type == MagicMomentBarType.INCLUDE)
            {
                tbkHXBarTip.Text = Properties.Resources.MVVideoDialogMsgIncluded;
                Color inclBrush = (Color)FindResource("CommonIncludeGreen");
                tbkHXBarTip.Foreground = new SolidColorBrush(inclBrush);
            }
            else if (type == MagicMomentBarType.EXCLUDE)
            {
                tbkHXBarTip.Text = Properties.Resources.MVVideoDialogMsgExcluded;
                Color exclBrush = (Color)FindResource("CommonExcludeRed");
                tbkHXBarTip.Foreground = new SolidColorBrush(exclBrush);
            }
            else if (type == MagicMomentBarType.CAPTION)
            {
                string strCaption;
                double start, end;
                uint nItemCount = App.mvEngine.GetVideoCaptionCount();
                uint nStartValidCaptBarIdx = 0;

                for (uint nIdx = 0; nIdx < nItemCount; nIdx++)
                {
                    // Highlights
                    App.mvEngine.GetVideoCaption(nIdx, out strCaption, out start, out end);
                    if ((_curVideo.StartTime >= start && _curVideo.StartTime <= end) ||
                        (_curVideo.EndTime >= start && _curVideo.EndTime <= end) ||
                        (_curVideo.StartTime <= start && _curVideo.EndTime >= end))
                    {
                        nStartValidCaptBarIdx = nIdx;
                        break;
                    }
                } // end for nIdx
                App.mvEngine.GetVideoCaption((uint)(index + nStartValidCaptBarIdx), out strCaption, out start, out end);
                tbkHXBarTip.Text = Properties.Resources.MVVideoDialogMsgCaptionFormat(strCaption);
                Color captBrush = (Color)FindResource("CommonCaptionGreen");
                tbkHXBarTip.Foreground = new SolidColorBrush(captBrush);
            }

            Point pt = Mouse.GetPosition(sldrHX);
            Point ptOnScreen = sldrHX.PointToScreen(pt);
            Point relativeToGrid = new Point(0, 0);
            Point ptGridOnScreen = gridSldrHX.PointToScreen(relativeToGrid);

            popupHXBarTip.Placement = PlacementMode.Absolute;
            popupHXBarTip.VerticalOffset = ptGridOnScreen.Y - 5; // 20 pixel height + 5
            popupHXBarTip.HorizontalOffset = ptOnScreen.X - (bodrHXBarTip.ActualWidth / 2);
            popupHXBarTip.IsOpen = true;
        }

        /// <summary>
        /// Grows the warning border from 0 to full height. FillBehavior.Stop releases the animated
        /// value when done, so Completed sets Height itself, leaving the exact value that
        /// warningTimer_Tick compares against, and enables scrolling. A new 5 s timer then closes
        /// it.
        /// </summary>
        private void OpenHXWarningPopup()
        {
            DoubleAnimation da = new DoubleAnimation(0, _warningPopupFullHeight, TimeSpan.FromMilliseconds(_warningPopupAnimDuration));
            da.FillBehavior = FillBehavior.Stop;
            da.Completed += delegate(object o, EventArgs i)
                {
                    bodrHXWarning.Height = _warningPopupFullHeight;
                    scrollviewerHXWarning.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                };
            bodrHXWarning.BeginAnimation(HeightProperty, da);

            _warningTimer = new DispatcherTimer(DispatcherPriority.SystemIdle);
            _warningTimer.Interval = new TimeSpan(0, 0, 0, 0, _warningTimeoutDuration);
            _warningTimer.Tick += new EventHandler(warningTimer_Tick);
            _warningTimer.Start();
        }

        /// <summary>
        /// Closes only a fully grown popup; if it was dismissed or is still growing it is left
        /// alone. Either way the timer runs once.
        /// </summary>
        private void warningTimer_Tick(object sender, EventArgs e)
        {
            if (bodrHXWarning.Height == _warningPopupFullHeight)
            {
                CloseHXWarningPopup();
            }

            if (_warningTimer != null)
            {
                _warningTimer.Stop();
                _warningTimer = null;
            }
        }

        /// <summary>
        /// Shrinks from the current height to 0, since an animation given only a target starts from
        /// the current value, and clears the text when done, so CheckHiliteWarning's text
        /// comparison lets the same warning show again.
        /// </summary>
        private void CloseHXWarningPopup()
        {
            if (_warningTimer != null)
            {
                _warningTimer.Stop();
                _warningTimer = null;
            }
            scrollviewerHXWarning.VerticalScrollBarVisibility = ScrollBarVisibility.Disabled;

            // shrink only if expanded
            if (bodrHXWarning.Height > 0)
            {
                DoubleAnimation da = new DoubleAnimation(0, TimeSpan.FromMilliseconds(_warningPopupAnimDuration));
                da.FillBehavior = FillBehavior.Stop;
                da.Completed += delegate(object o, EventArgs i)
                    {
                        bodrHXWarning.Height = 0;
                        txtMMomentWarning.Text = ""; // clear it once hidden
                    };
                bodrHXWarning.BeginAnimation(HeightProperty, da);
            }
        }

        private void bodrHXWarning_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            CloseHXWarningPopup();
        }

        /// <summary>
        /// Sends the caption to the engine on each edit that differs from the overlay.
        /// UpdateCaptionOverlay sets both to the same text first, so loaded captions are not sent
        /// back.
        /// </summary>
        private void txtVidCaption_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (_videoOverlay.tbkVidCaption.Text != txtVidCaption.Text)
            {
                _videoOverlay.tbkVidCaption.Text = txtVidCaption.Text;
                SubmitCaption();
            }
        }

        private void txtVidCaption_GotFocus(object sender, RoutedEventArgs e)
        {
            PausePreview();
        }

        private void btnVidCaptionFont_Click(object sender, RoutedEventArgs e)
        {
            OpenFontDialog();
        }

        /// <summary>
        /// Opens the font dialog modally on the overlay's caption text, scaled by the overlay's
        /// current height over 349.2; the apply handler is detached once the dialog closes. The
        /// optional preview background is read only when TryFindResource finds it, so a missing key
        /// is skipped rather than thrown.
        /// </summary>
        internal void OpenFontDialog()
        {
            double fontScaleFactor = _videoOverlay.ActualHeight / 349.2; // 1 = at HD720P (349.2 == videooverlay height, 175.2Height of the preview)
            if (_mainWindow.AspectRatio == (16.0 / 9.0))
            {
                fontScaleFactor = _videoOverlay.ActualHeight / 349.2;
            }

            BasicFontDialog fontDlg = new BasicFontDialog(_videoOverlay.tbkVidCaption, fontScaleFactor);
            fontDlg.DialogApplied += new DialogAppliedEventHandler(fontDlg_DialogApplied);

            if (Application.Current.TryFindResource("FontPreviewBoxBackgroundColor") != null)
            {
                Color colorBg = (Color)Application.Current.Resources["FontPreviewBoxBackgroundColor"];
                fontDlg.SetSampleBoxBackgroundColor(colorBg);
            }

            fontDlg.Owner = this;
            fontDlg.ShowDialog();
            fontDlg.DialogApplied -= new DialogAppliedEventHandler(fontDlg_DialogApplied);
            fontDlg = null;
        }

        /// <summary>
        /// Converts the chosen colour and font to the overlay's uint and LOGFONT string and sends
        /// the caption. It also stores the style on the main window, where UpdateCaptionOverlay
        /// uses it for positions without a caption.
        /// </summary>
        private void fontDlg_DialogApplied(object sender, DialogAppliedEventsArgs e)
        {
            _videoOverlay.CaptionColor = Utils.GetHexFromColor(e.FontItem.Foreground.Color);
            LOGFONT lf = new LOGFONT(e.FontItem);
            _videoOverlay.CaptionLogFont = lf.ToString();
            SubmitCaption();
            txtVidCaption.Focus();

            _mainWindow._globalCaptionColor = _videoOverlay.CaptionColor;
            _mainWindow._globalCaptionLogFont = _videoOverlay.CaptionLogFont;
        }

        /// <summary>
        /// Reads position and size back from the overlay, where the user may have moved the box,
        /// sends text, style, geometry and the widescreen flag to the engine, and redraws so the
        /// caption bars reflect the change. Called on text edits, font changes and overlay
        /// relocation.
        /// </summary>
        internal void SubmitCaption()
        {
            _videoOverlay.GetImageCaptionPropertiesFromUI();
            App.mvEngine.DoHXCaption(
                txtVidCaption.Text, _videoOverlay.CaptionColor, _videoOverlay.CaptionLogFont,
                _videoOverlay.CaptionOffsetX, _videoOverlay.CaptionOffsetY,
                _videoOverlay.CaptionWidth, _videoOverlay.CaptionHeight, _videoOverlay.CaptionAlign,
                (uint)(IsCurrentVideoWideScreen ? 1 : 0));

            UpdateHXCaptionUI();
        }

        /// <summary>
        /// Creates the caption overlay as a separate window owned by the dialog, so it stays above
        /// it and closes with it; each load creates a new one. When the user finishes moving the
        /// caption, RelocateDone submits it.
        /// </summary>
        private void SetupVideoOverlay()
        {
            _videoOverlay = new MVVideoDialogOverlay();
            _videoOverlay.Owner = this;
            _videoOverlay.RelocateDone += new RoutedEventHandler(videoOverlay_RelocateDone);
            _videoOverlay.Show();
        }

        private void videoOverlay_RelocateDone(object sender, RoutedEventArgs e)
        {
            SubmitCaption();
        }

        /// <summary>
        /// Lays the overlay over the preview host: same size, placed at the dialog's Left and Top
        /// plus the host's offset inside the dialog. Called on dialog moves and whenever
        /// SetupPreviewUI resizes the preview.
        /// </summary>
        private void RelocateVideoOverlay()
        {
            if (_videoOverlay != null)
            {
                GeneralTransform t = ctrlhostHXPreview.TransformToAncestor(this);
                Point p = t.Transform(new Point(0, 0));
                _videoOverlay.Width = ctrlhostHXPreview.ActualWidth;
                _videoOverlay.Height = ctrlhostHXPreview.ActualHeight;
                _videoOverlay.Left = this.Left + p.X;
                _videoOverlay.Top = this.Top + p.Y;
            }
        }

        /// <summary>
        /// Keeps the main list's selection if it is a video, otherwise selects the first video;
        /// with no videos the selection is left as it was.
        /// </summary>
        private void SelectVideo()
        {
            // check if current selection is valid
            if (_mainWindow.listboxMainVisual.SelectedIndex != -1 &&
                (_mainWindow.listboxMainVisual.SelectedItem as VisualSource).IsVideo)
            {
                return;
            }

            // Select first video in visual source source for item selection
            foreach (VisualSource vs in _mainWindow.listboxMainVisual.Items)
            {
                if (vs.IsVideo)
                {
                    _mainWindow.listboxMainVisual.SelectedItem = vs;
                    break;
                }
            }
        }

        /// <summary>
        /// Saves each listed video that has undo history, asking the engine by ID, so videos other
        /// than the one loaded are included.
        /// </summary>
        private void SaveVideoInfo()
        {
            // Save all modified (need to save hx) videos
            int nCanUndo;
            int nCanRedo;
            foreach (VisualSource vs in listboxVideoList.Items)
            {
                App.mvEngine.CanUndoRedoHX(vs.ID, out nCanUndo, out nCanRedo);
                if (nCanUndo == 1)
                {
                    App.mvEngine.SaveHXInfo(vs.ID);
                }
            }
        }

        /// <summary>
        /// Handles each engine update. Analysis errors close the dialog. ANALYZING_HX updates the
        /// progress bar and time estimate, handles cancel, and at 100% goes on with the pending
        /// split, starts the HD preview or redraws highlights. PLAYING_HX moves the seekbars unless
        /// the user is dragging, and detects the end of playback.
        /// </summary>
        private void mvEngine_evTimerUpdate(ENGINE_STATE engineState)
        {
            switch (engineState)
            {
            case ENGINE_STATE.ERR_GET_ANALYSE_PROGRESS:
            case ENGINE_STATE.ERR_ANALYSE_MEDIA:
                StopAllTimers();
                MessageBox.Show(Properties.Resources.MVGeneralFailedAnalyzeMsg);
                Utils.MVLOG("analysis failed: close video dialog");
                this.Close();
                break;

            case ENGINE_STATE.ANALYZING_HX:
                if (App.mvEngine.MainUIProgress < 1.0)
                {
                    // Block power management during the analysis
                    if (!PreventXPPowerManagement)
                    {
                        PreventXPPowerManagement = true;
                    }
                    _isAnalyzing = true;

                    // Without a bar the update is ignored and the analysis is not tracked as
                    // running.
                    if (_blkProgBar == null)
                    {
                        _isAnalyzing = false;
                        return;
                    }
                    // Cancel stops the analysis and removes the bar. If highlights were already
                    // shown for some video, the list returns to that one; otherwise the dialog
                    // closes.
                    if (_blkProgBar.IsCancelled)
                    {
                        App.mvEngine.CancelAnalyseHXVid();
                        RemoveBlockingProgressBar();
                        if (_isMagicMomentDirty)
                        {
                            listboxVideoList.SelectedIndex = _prevVidIndex;
                        }
                        else
                        {
                            Utils.MVLOG("cancel analysis: close video dialog");
                            this.Close();
                        }
                        _isAnalyzing = false;
                        break;
                    }
                    // The first progress update records the baseline time and progress, so the
                    // estimate uses only the progress made from then on.
                    if (false == m_bTimed)
                    {
                        // init on 1st timed run
                        m_prevTime = DateTime.Now;
                        m_startTime = DateTime.Now;
                        m_remainTime = TimeSpan.FromSeconds(0);
                        m_InitialProg = App.mvEngine.MainUIProgress;
                        m_bTimed = true;
                    }

                    // timer stuff to lower the the refresh rate
                    DateTime curTime = DateTime.Now;
                    TimeSpan prevRemain = m_remainTime;

                    _blkProgBar.SetProgressBarValue(App.mvEngine.MainUIProgress);

                    string label = Properties.Resources.MVVideoDialogMsgAnalysingPercentFormat(
                                        App.mvEngine.MainUIProgress.ToString("P0"));

                    // 1 second refresh rate, only refresh label if not 0 and elapsed more than 1 second
                    if (App.mvEngine.MainUIProgress > m_InitialProg && curTime > m_prevTime.AddSeconds(1.0))
                    {
                        // The estimate is refreshed at most once a second, and only after progress
                        // passed the baseline: elapsed time times the remaining fraction over the
                        // progress made. Baseline 0.10, then 20 s later at 0.30, gives 20 × 0.70 /
                        // 0.20 = 70 s. A larger estimate replaces the shown one only below 40%
                        // progress.
                        m_prevTime = curTime;
                        double dblSecs = (curTime - m_startTime).TotalSeconds;
                        TimeSpan ts = TimeSpan.FromSeconds(dblSecs * (1.0 - App.mvEngine.MainUIProgress) / (App.mvEngine.MainUIProgress - m_InitialProg));

                        if (m_remainTime == TimeSpan.FromSeconds(0))
                        {
                            // Init on first time only
                            m_remainTime = ts;
                        }
                        else if (ts < m_remainTime)
                        {
                            // only allow remaining to become smaller, prevents jumpy time
                            m_remainTime = ts;
                        }
                        else if (App.mvEngine.MainUIProgress < 0.4)
                        {
                            // jumpy early stage, allow rough estimates first. This needs to be after if (ts < m_remainTime)
                            m_remainTime = ts;
                        }
                    }
                    // append the estimated time remaining
                    label += " ( " + Properties.Resources.MVGeneralEstTime;
                    // Until the first estimate exists the label shows an ellipsis.
                    if (m_remainTime == TimeSpan.FromSeconds(0))
                    {
                        label += "...";
                    }
                    else
                    {
						label += Utils.FormatDuration(m_remainTime);
                    }
                    label += " ) ";
                    _blkProgBar.SetProgressLabel(label);
                }
                else
                {
                    // Analysis finished: the baseline is cleared for the next run, and the clip is
                    // marked analysed and its shot boundaries loaded before one of three
                    // follow-ups.
                    m_bTimed = false;
                    _curVideo.IsAnalysed = true;
                    LoadShotBoundary();
                    // On the Preview tab a non-HD clip goes on with a split, by shots or at
                    // _splitLoc as _bMultiSplit selects; a clip without splittable boundaries gets
                    // a message and the bar is removed.
                    if (CurrentTab == VIDEO_DIALOG_TAB.PREVIEW && !_curVideo.IsHD)
                    {
                        // can split if able to split after analysis
                        if (_curVideo.CanSplit)
                        {
                            // start split by shots for multi
                            if (_bMultiSplit)
                            {
                                SplitVideoByShots();
                            }
                            else
                            {
                                SplitVidByLoc(_splitLoc);
                            }
                        }
                        else
                        {
                            MessageBox.Show(Properties.Resources.MVMainMsgCantAutoSplit);
                            RemoveBlockingProgressBar();
                            return;
                        }
                    }
                    else if (CurrentTab == VIDEO_DIALOG_TAB.PREVIEW && _curVideo.IsHD)
                    {
                        // Completes the HD preview that ContentRendered held back: the engine
                        // preview is rebuilt for the clip and playback starts.
                        RemoveBlockingProgressBar();
                        
                        App.mvEngine._bReady2Split = true;

                        /* BUG FIX
                         * Use the popup after analysis then select split
                         * Current Issue: the preview does not move to the branched video until the main window
                         *	is clicked thus blank preview screen on the popup
                         * Root cause: PlayPreview() executed after bringing up the dialog somehow messes up
                         * ctrlhostHXPreview.Height = 0 and prog = 1 in the engine meaning that the App.mvEngine.PlayPreviewHX();
                         * does not get executed until some wndproc messages execution elsewhere which makes "Resume" logic.
                         * Fix: re-calling SetupPreviewHX to re-initialize the engine and ctrlhostHXPreview.Height
                         */
                        App.mvEngine.ShutdownPreviewHX();
                        App.mvEngine.SetupPreviewHX(this._curVideo.ID, this._curVideo.FileDuration.TotalSeconds, this._curVideo.StartTime);

                        PlayPreview();
                    }
                    else
                    {
                        // On other tabs the engine preview is rebuilt now that the clip is
                        // analysed, and the bars, shot ticks and split button are redrawn.
                        App.mvEngine.ShutdownPreviewHX();
                        App.mvEngine.SetupPreviewHX(this._curVideo.ID, this._curVideo.FileDuration.TotalSeconds, this._curVideo.StartTime);
                        RemoveBlockingProgressBar();
                        // update shot boundaries with 1st analysis
                        UpdateHXCaptionUI();
                        UpdateMultiSplitButton();
                    }
                    _isAnalyzing = false;
                }
                break;

            case ENGINE_STATE.PLAYING_HX:
                // Block power management while playing
                if (!PreventXPPowerManagement)
                {
                    PreventXPPowerManagement = true;
                }
                // Each update marks the preview as playing. The seekbars follow the engine unless
                // the user is dragging one; then only its IsSeeking flag is cleared, and the
                // ValueChanged and thumb-release handlers do the seek.
                ShowPreviewHostWindow();
                _previewState = PREVIEW_STATE.PLAYING;
                // Don't update position if dragging
                if (IsPreviewDragSeeking())
                {
                    sldrPreview.IsSeeking = false;
                }
                else if (sldrHX.Thumb != null && (sldrHX.Thumb.IsMouseCaptured || sldrHX.IsSeeking))
                {
                    // update will be done in ValueChanged and ThumbChange methods above
                    sldrHX.IsSeeking = false;
                }
                else
                {
                    UpdateSeekbarPos();
                }
                // The end of playback returns to the stopped state and the seekbar start.
                if (App.mvEngine.PreviewStopped)
                {
                    _previewState = PREVIEW_STATE.STOPPED;
                    pathPlay.Data = (Geometry)Application.Current.Resources["VideoPlayGeometry"];
                    ResetSeekbarPos(); // restore to start pos
                }
                UpdateVideoOverlay();
                break;
            case ENGINE_STATE.ERR_PLAYINGMV_FILEMISSING:
                // File missing
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Runs one step for _timerState; each branch stops _timer first and restarts it only to
        /// take another step.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            switch (_timerState)
            {
            case TIMERSTATE.SPLITTING:
                _timer.Stop();

                if (_blkProgBar == null)
                {
                    return;
                }

                // The first tick cuts _curVideo and adds the returned boundary index to the count;
                // later ticks cut the newest piece, until a cut fails or the user cancels. With 8
                // boundaries, a first cut at boundary 2 gives _splitIndex 1 + 2 = 3 and progress
                // 0.375. A failed first cut sets the count to the total.
                if (_bMultiSplit)
                {
                    if (0 == _splitIndex)
                    {
                        // need to output 1st video division
                        int nBgnIdx = SplitVidByShotBound(_curVideo);
                        if (-1 != nBgnIdx)
                        {
                            _splitIndex += nBgnIdx;
                            _timer.Start();
                            return;
                        }

                        // bail if failed to output 1st video division
                        _splitIndex = _splitTotal;
                    }

                    if (false == _blkProgBar.IsCancelled)
                    {
                        double prog = ((double)_splitIndex) / ((double)_splitTotal);
                        string label = string.Format(Properties.Resources.MVVideoDialogMsgSplitPercent, prog.ToString("P0"));
                        _blkProgBar.SetProgressBarValue(prog);
                        _blkProgBar.SetProgressLabel(label);

                        if (_vsSplitCache != null && -1 != SplitVidByShotBound(_vsSplitCache))
                        {
                            _timer.Start();
                            return;
                        }
                    }

                    // Splitting is done: the counters are reset, the bar is removed and dropped so
                    // the next split creates a fresh one, and the current clip is reloaded in
                    // full.
                    _splitIndex = 0;
                    _splitTotal = 0;
                    RemoveBlockingProgressBar();
                    _blkProgBar = null;

                    LoadNewVideo();
                    break;
                }

            
                // Single split: one cut at _splitLoc, then the cancel button and determinate mode
                // that btnSingleSplit_Click changed are restored before the bar is removed.
                SplitVidByLoc(_splitLoc);

                _blkProgBar.SetProgressBarValue(1); // 100%
                string label2 = string.Format(Properties.Resources.MVVideoDialogMsgSplitPercent, "");
                _blkProgBar.SetProgressLabel(label2);
                _blkProgBar.EnableCancelBtn(true);
                _blkProgBar.SetProgressBarIndeterminate(false);

                RemoveBlockingProgressBar();
                _blkProgBar = null;
                break;
            case TIMERSTATE.REVERTPREVTAB:
                {
                    _timer.Stop();

                    // Shows the upgrade form for the blocked tab, picking the PERSONALIZE page
                    // when IsForWhom(33u) holds. If the engine then reports the limits still in
                    // place, the previous tab is reselected, which runs
                    // tabctrlVideo_SelectionChanged again.
                    TYPE_OF_HTML nPersVersion = TYPE_OF_HTML.NORMAL;
                    if (App.mvEngine.IsForWhom(33u))
                    {
                        nPersVersion = TYPE_OF_HTML.PERSONALIZE;
                    }

                    UpgradeWinForm updlg = new UpgradeWinForm(nPersVersion);
                    updlg.SetOwnerForEnterKeyDialog(this);
                    Utils.ShowWinForm(updlg, this);

                    // switch to prev tab
                    int canUseAfterLifting = 0;
                    App.mvEngine.IsLimitsLifted(out canUseAfterLifting);
                    if (0 == canUseAfterLifting)
                    {
                        Utils.MVLOG("selected tab is blocked, revert to previous=" + _prevTab.ToString("G"));
                        tabctrlVideo.SelectedIndex = (int)_prevTab;
                    }
                }
                break;
            default:
                break;
            }
        }

        /// <summary>
        /// Covers the whole main grid with a blocking progress bar spanning every row and column,
        /// and disables the list; _bBlocked and the name lookup keep a second bar from being added.
        /// </summary>
        private void SetupBlockingProgressBar()
        {
            if (gridMain.FindName("m_BlkProgBar") != null || _bBlocked)
            {
                return;
            }
            listboxVideoList.IsEnabled = false;

            _blkProgBar = new BlockingProgressBar();
            double blkPrgTopMargin = (double)Application.Current.Resources["BlockingProgInVideoDialogTopMargin"];
            _blkProgBar.DialogMargin = new Thickness(0, blkPrgTopMargin, 0, 0);
            _blkProgBar.Name = "m_BlkProgBar";
            Grid.SetColumnSpan(_blkProgBar, gridMain.ColumnDefinitions.Count);
            Grid.SetRowSpan(_blkProgBar, gridMain.RowDefinitions.Count);
            gridMain.Children.Add(_blkProgBar);
            _bBlocked = true;
        }

        private void RemoveBlockingProgressBar()
        {
            listboxVideoList.IsEnabled = true;
            // as a side effect of hiding the blocking UI, the focus goes away from
            // the video list. Set the focus explicitly.
            listboxVideoList.Focus();
            // _blkProgBar is not cleared here. The split path clears it itself, and
            // SplitVideoByShots reuses a bar only while it is shown.
            gridMain.Children.Remove(_blkProgBar);
            _bBlocked = false;
        }

        /// <summary>
        /// The engine reports 1 for a limited feature; any other value counts as not limited.
        /// </summary>
        private bool IsLimited(FEATURE_LIMIT featurelimit)
        {
            int limited = 0;
            App.mvEngine.IsLimited((int)featurelimit, out limited);
            return 1 == limited;
        }
    }
}
