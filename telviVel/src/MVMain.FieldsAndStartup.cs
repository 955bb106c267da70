/*
 * Builds MVMain's shared state. The constructor binds the visual, music and style lists from
 * application resources and creates the main timer. StartUp then picks a theme layout, reads the
 * launch count and window placement from the engine, and fills the MRU menu. Long jobs run on
 * m_timer: each tick reads m_timerState and handles one queued item, with m_lCounter as the cursor
 * and m_lFileCount and m_lProjVisCount as the bounds. The same file holds the music trim slider
 * handlers, which turn slider fractions into seconds of the track for the engine, as well as the
 * super style settings dialog and the MRU helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Toolbox;

namespace telviVel
{
    /// <summary>
    /// MVMain's construction and start-up, the main timer (m_timer) that works through the queued
    /// jobs one item a tick, and the state the other MVMain files share.
    /// </summary>
    public partial class MVMain : PowerAwareWindow
    {
        #region constants

        /// <summary>Community page; GetBasicURLParams is appended.</summary>
        private const string STRCOMMUNITYURI = "http://localhost/community";
        /// <summary>Logs of a session started with logging after a crash (also the AppListener's -logdir).</summary>
        private const string MVDEBUG_FOLDER = "C:\\talmedorDebug";
        private const string APPTRACE_LOG = "apptrace.log";
        /// <summary>Crash log uploader, beside telviVel.exe.</summary>
        private const string APPLISTENER = "AppListener.exe";
        /// <summary>Names no file: no file may pass the licence check of btnComputer_Click.</summary>
        private const string BASIC_COMPUTER_HD = "";
        /// <summary>Folder name of the project copy used to tell whether the project changed.</summary>
        private const string DIRTYCOMPARE = "dirtycompare";
        /// <summary>Snap range of the music trim slider (a fraction of the track), also the acceleration of the visual panel's animation.</summary>
        private const double MUSIC_SNAP_PROXIMITY = 0.05;
        private const double ExpandedStylePreviewRatioHeight = 0.5;
        private const double MaxStylePreviewHeight = 240;
        /// <summary>
        /// Read as the rotation step by AddRotateAdorner and VisualListBoxItem_Loaded
        /// (RotateOrder * this): a quarter turn, as VisualSource uses it.
        /// </summary>
        private const int netMinStylePreviewWidth = 90;

        /// <summary>Style parameter types of GetStyleBasicParam (nParaType).</summary>
        private enum STYLE_PARAM_TYPE : uint { CHECKBOX = 1, COMBO, CONTINUOUS_SLIDER, DISCRETE_SLIDER, COLOR, RADIO }

        #endregion

        #region fields

        // Files that can be added; an extension is matched inside these lists.
        private string _pictureFileExtensions = "*.jpg;*.jpeg;*.jpe;*.bmp;*.png;*.gif;*.tif;*.tiff;";
        private string _stdVideoFileExtensions = "*.avi;*.wmv;*.asf;*.mov;*.mp4;*.m4v;*.3gp;*.dv;";
        private string _hdVideoFileExtensions = "*.m2t;*.m2ts;*.mts;*.ts;*.mod;*.tod;";
        private string _musicFileExtensions = "*.mp3;*.wma;*.wav;*.m4a;*.aac;";

        /// <summary>
        /// Created with a 10 ms interval in the constructor. m_timer_Tick stops it when a job ends,
        /// and also for CALLIN_NOW_MANUAL, ANALYZING_VIDFORSPLIT and any state the switch does not
        /// list.
        /// </summary>
        private DispatcherTimer m_timer;
        /// <summary>
        /// Picks what each tick does. NORMAL has no case of its own, so a tick in this state
        /// reaches default and stops the timer.
        /// </summary>
        private TIMERSTATE m_timerState = TIMERSTATE.NORMAL;
        /// <summary>Ticks m_timer waits before it handles m_timerState.</summary>
        private int m_timerDelay;
        /// <summary>
        /// For ADD_MEDIA these are the queued paths. The tick reads m_sFileArray[m_lCounter] only
        /// while m_sFileArray is not null and m_lCounter is below m_lFileCount.
        /// </summary>
        private string[] m_sFileArray;
        /// <summary>
        /// Index of the next queued item. Each tick handles the item at this index, and an item is
        /// handled again on the next tick unless the counter has moved past it.
        /// </summary>
        private uint m_lCounter;
        /// <summary>
        /// Ends an add job. For ADD_PROJ_MEDIA it counts visuals and music together, so it is never
        /// below m_lProjVisCount.
        /// </summary>
        private uint m_lFileCount;
        /// <summary>
        /// For ADD_PROJ_MEDIA, counter values below this one are visuals, and the values from here
        /// up to m_lFileCount are music. For example, 3 visuals and 2 tracks with m_lFileCount 5
        /// give visuals at 0 to 2 and music at 3 and 4.
        /// </summary>
        private uint m_lProjVisCount;
        private uint m_lProjMusCount;
        /// <summary>
        /// Consumed by the ENHANCE_IMG state. An empty list ends that state.
        /// </summary>
        private VisualSourceList m_vsEnhanceList;
        /// <summary>
        /// Cleared by the tick when m_vsEnhanceList runs empty.
        /// </summary>
        private bool m_bEnhanceStarted;

        internal VisualSourceList _visualSourceList;
        private MusicSourceList _musicList;
        private VisualSourceList _visualToRemove;
        private bool _canRemoveVisual = true;
        /// <summary>Thumbnails of added media are made after the whole batch, in the background.</summary>
        private bool _bBGMediaLoad = true;
        private bool _bHasUnsupportedMedia;
        private List<string> _unsupportMedias = new List<string>();
        private List<object> _arrOptionsIndex = new List<object>();
        private BitmapImage _defaultPicThumb;
        private BitmapImage _missingThumb;
        private BitmapImage _musicIcon;
        private System.Windows.Forms.OpenFileDialog m_openFileDlg;
        private bool m_bFileDialogOpened;
        private string m_sPrevPictureFolder = "";
        private string m_sPrevMusicFolder = "";

        private BlockingProgressBar m_blkProgBar;
        private Window m_blkProgBarWin;
        private bool _bProgressBarWinOn;
        private double _dProgressValue;
        private string _sProgressLabel;

        private Popup _visualPopup;
        private DispatcherTimer _closePopupTimer;
        private DispatcherTimer _dropdownTimer;
        private AdornerLayer m_listBoxAdornerLayer;
        private bool m_showRotateAdorners;
        internal bool m_bPopupEnhanceFlag;
        private bool m_bSetFocusPopup;
        private bool _bIsMarketingHooksOpen;
        private bool _isComboboxDropDownClosed;
        private UIElement _lastCombobox;
        internal uint _globalCaptionColor = uint.MaxValue;
        internal string _globalCaptionLogFont;

        private VisualSource _vidForSplit;
        private bool _bMultiSplit;
        private double _singleSplitLoc;
        private bool _firstTimeWideVid = true;

        private MusicSource _curMusicSource;
        private ContentPresenter _curMusicSourceCP;
        private bool _isMusicSourcePreviewSetup;
        private bool _btnPlayMusicNet_isMouseLeftButtonDown;
        private bool _btnTrimMusicNet_isMouseLeftButtonDown;

        private Styles _curStyle;
        private Styles m_sPreviousStyle;
        private int _curStyleGroup;
        private bool _isStyleGroupChanging;
        private bool _isSuperStylesBtnPreviewMouseDown;
        private CollectionViewSource m_styleListCollectionViewSource;
        private double _minStylePreviewWidth = 80;
        private double _minStylePreviewHeight = 60;
        private Button _btnSeeStyleSample;

        private MV_PREVIEW_STATE m_MVPreviewState = MV_PREVIEW_STATE.NULL;
        private bool _bMainPreviewSetup;
        private bool _bMakeForARChange;
        private bool _bMakeForLoadAddon;
        private bool _bSkipPostMakeStatus;
        private bool _bAllowMakeOverlay;
        private bool _bKeepMakeOverlayHidden;
        private MVMainMake _makeOverlay;
        private DoubleCollection m_dcSegBoundaries;
        private double _initialAnalysisProg;
        private bool m_bLoadBeforeMake;
        private bool m_bLoadBeforeSaveProj;
        private bool m_bLoadSaveBeforeNewProj;
        private bool m_bExitCancelled;
        private string _sDirtyCompareProj = "";
        private string _sDirtyCompareVOFolder = "";

        private bool _isFullScreen;
        private bool _isSetFullScreen;
        private bool _isHideDuringFullScreenEnabled;
        private MVFullScrTransport _mFullScrTransport;
        private DispatcherTimer _fullScrTransportTimer;
        private Visibility[] _mainUIFramesVisibility;
        private Rect cachedPosition;
        private double _dpiScaleX;
        private double _dpiScaleY;
        private Brush m_brPreviousWinBrush;
        private WindowStyle m_wsPreviousWinStyle;
        private WindowState m_wsPreviousWinState;
        private double m_wsPreviousWinLeft;
        private double m_wsPreviousWinTop;
        private double m_wsPreviousWinWidth;
        private double m_wsPreviousWinHeight;

        private bool _isAudioMute;
        internal bool _bSetVolBySystem;
        private bool _bPauseListeningVolNotification;
        private double _slidervol = 1.0;
        private MVPersonalize.AUDIOMIX_SETTINGS _defaultAudioMix;
        private MVPersonalize.AUDIOMIX_SETTINGS _basicAudioMix;
        private PERSONAL_SETTING_TAB _lastPersonalizeTab;
        private PERSONAL_SETTING_TAB _lastTCTab;
        private bool _bNeedRefreshPersonalizeDlg;
        private uint _uAddonCachedId;

        private DispatcherTimer _tipsPopupTimer;
        /// <summary>How long the pop-up tips stay, in milliseconds.</summary>
        private int _tipsDisplayDuration = 10000;
        /// <summary>The first-use step guides (ShowWaterMarkGuides) are shown on the first launch.</summary>
        private bool _bShowWatermarkGuides;
        private WatermarkGuide _visualWatermarkGuide;
        private WatermarkGuide _styleWatermarkGuide;
        private WatermarkGuide _musicWatermarkGuide;
        private WatermarkGuide _talmedorPreviewWatermarkGuide;

        /// <summary>
        /// Set from the engine in StartUp. It stays 0 when GetAppLaunchCount returns false.
        /// </summary>
        private int _nLaunchCount;
        private bool _bTrialNotStarted;
        private bool _bAutoRecoverEnabled;
        private bool _bRecoverCrashProj;
        private bool _bEnableDebugMode;
        private bool _bClearDebugFolder;
        private string _sCrashRecoverProj = "";
        private string _sCrashRecoverVOFolder = "";
        private Process _appListener;

        // Set by the theme (SetupDefaultUI, SetupNetbookUI, SetupBasicUI) and the menu (CreateMainMenu).
        private Button btnAspectRatio;
        private Button btnFullScreen;
        private Button btnMainGetMoreStyles;
        private Button btnMainMusicAdd;
        private Button btnMainShare;
        private Button btnMainTransportMuteAudio;
        private Button btnMainTransportPause;
        private Button btnMainTransportPlay;
        private Button btnMainTransportStop;
        private Button btnMainTransportUnmuteAudio;
        private Label lblMainPreviewDuration;
        internal Slider sldrVolumeControl;
        private Menu menuMain;
        private MenuItem menuitemCommunity;
        private MenuItem menuitemEnterProdKey;
        private MenuItem menuitemFile;
        private MenuItem menuitemFreeRegistration;
        private MenuItem menuitemHelp;
        private MenuItem menuitemMRU1;
        private MenuItem menuitemMRU2;
        private MenuItem menuitemMRU3;
        private MenuItem menuitemMRU4;
        private Separator menuitemMRUSeparator;
        private MenuItem menuitemQuickTour;

        #endregion

        #region properties

        /// <summary>
        /// Registered with a change callback, so every new AspectRatio value calls
        /// FitPreviewToAspectRatio. The default of a double property is 0, so the constructor's
        /// assignment of 4/3 counts as a change and runs the callback once.
        /// </summary>
        public static readonly DependencyProperty AspectRatioProperty = DependencyProperty.Register("AspectRatio", typeof(double), typeof(MVMain),
            new PropertyMetadata((d, e) => ((MVMain)d).FitPreviewToAspectRatio()));

        /// <summary>Aspect ratio of the preview and the movie: 4/3 or 16/9.</summary>
        public double AspectRatio
        {
            get { return (double)GetValue(AspectRatioProperty); }
            set { SetValue(AspectRatioProperty, value); }
        }

        public bool IsAudioMute
        {
            get { return _isAudioMute; }
            set { _isAudioMute = value; }
        }

        public MV_PREVIEW_STATE MVPreviewState
        {
            get { return m_MVPreviewState; }
            set { m_MVPreviewState = value; }
        }

        /// <summary>Length of the trial in days (the engine's trial period).</summary>
        public int NumberOfDaysTrial
        {
            // Each read calls the engine again. Only the period is returned; nExpired and
            // nDaysLeft are dropped.
            get
            {
                int nExpired, nDaysLeft, nPeriod;
                App.mvEngine.GetTrialPeriod(out nExpired, out nDaysLeft, out nPeriod);
                return nPeriod;
            }
        }

        /// <summary>Project named on the command line; loaded once the start-up is done ("" for none).</summary>
        public string StartupProjPath { get; set; } = "";

        #endregion

        #region construction and start-up

        /// <summary>
        /// Creates the timer but does not start it. The start-up steps that depend on the engine
        /// wait for StartUp.
        /// </summary>
        public MVMain()
        {
            // This must come first, because the lines below use the named elements it creates,
            // such as listboxMainVisual and gridMainMusic.
            InitializeComponent();

            // The lists are taken from the application's resources, so the ListBoxes and this
            // window's code work on the same collection objects.
            _visualSourceList = (VisualSourceList)Application.Current.Resources["VisualSourceList"];
            _musicList = (MusicSourceList)Application.Current.Resources["MusicSourceList"];
            _defaultPicThumb = (BitmapImage)Application.Current.Resources["DefaultThumbnailBrush"];
            _missingThumb = (BitmapImage)Application.Current.Resources["MissingThumbnailBrush"];
            m_styleListCollectionViewSource = new CollectionViewSource();
            // listboxStyle is bound to this source's View rather than to the list itself.
            m_styleListCollectionViewSource.Source = Application.Current.Resources["StylesList"];

            listboxMainVisual.ItemsSource = _visualSourceList;
            gridMainVisual.DataContext = _visualSourceList;
            listboxMainMusic.ItemsSource = _musicList;
            gridMainMusic.DataContext = _musicList;
            listboxStyle.ItemsSource = m_styleListCollectionViewSource.View;
            AspectRatio = 4.0 / 3.0;

            m_timer = new DispatcherTimer();
            // A DispatcherTimer ticks on the UI thread, so the work done for each item blocks
            // input until it returns. Handling one item per tick lets the window keep responding
            // between items.
            m_timer.Interval = TimeSpan.FromMilliseconds(10);
            m_timer.Tick += new EventHandler(m_timer_Tick);

            // The engine and the thumbnail manager report progress through these events.
            App.mvEngine.evTimerUpdate += mvEngine_evTimerUpdate;
            App.mvThumbManager.evTimerUpdate += mvThumbManager_evTimerUpdate;
        }

        /// <summary>
        /// Runs once MVRTL.Init has started the engine: lays out the theme, reads the launch count
        /// and the last window position, fills the MRU menu, takes the project named on the
        /// command line and checks whether the last session crashed.
        /// </summary>
        internal void StartUp(string[] args)
        {
            // The basic theme wins if both theme flags are set. Only the netbook branch swaps the
            // music list's item template and container style. FindResource throws if a key is
            // missing.
            if (App.mvEngine.IsBasicTheme)
            {
                SetupBasicUI();
            }
            else if (App.mvEngine.IsNetbookTheme)
            {
                SetupNetbookUI(true);
                listboxMainMusic.ItemTemplate = (DataTemplate)FindResource("netMusicItemTemplate");
                listboxMainMusic.ItemContainerStyle = (Style)FindResource("netMusicListBoxItemStyle");
            }
            else
            {
                SetupDefaultUI();
            }

            uint nLaunchCount;
            // The watermark guides switch on only when the engine reports a count of exactly 1. If
            // the engine call fails, both fields stay at their defaults.
            if (App.mvEngine.GetAppLaunchCount(out nLaunchCount))
            {
                _nLaunchCount = (int)nLaunchCount;
                _bShowWatermarkGuides = (_nLaunchCount == 1);
            }

            WindowState winState;
            int nTop, nLeft, nHeight, nWidth;
            // The saved placement is applied only when the engine returns true. The Manual startup
            // location makes WPF keep the given Top and Left instead of placing the window itself.
            // winState is read from the engine, but this method does not apply it.
            if (App.mvEngine.RecallWinPosition(out winState, out nTop, out nLeft, out nHeight, out nWidth))
            {
                WindowStartupLocation = WindowStartupLocation.Manual;
                Top = nTop;
                Left = nLeft;
                Height = nHeight;
                Width = nWidth;
            }

            UpdateMRUProjList();

            // Only the first argument is used; any others are ignored.
            StartupProjPath = (args.Length > 0) ? args[0] : "";
        }

        #endregion

        #region main timer

        /// <summary>
        /// Works through the job m_timerState names, one item a tick; the last item ends the job
        /// the way its methods expect.
        /// </summary>
        private void m_timer_Tick(object sender, EventArgs e)
        {
            // Each tick decrements m_timerDelay until it reaches 0, and only then handles the
            // state. With the 10 ms interval, a delay of 50 waits at least about half a second,
            // since ticks can arrive late.
            if (m_timerDelay > 0)
            {
                m_timerDelay--;
                return;
            }

            switch (m_timerState)
            {
                case TIMERSTATE.ADD_MEDIA:
                    // Files and folders queued by AppendMediaInQueue; each add counts m_lCounter up.
                    if (m_sFileArray != null && m_lCounter < m_lFileCount)
                    {
                        // AddQueuedMedia moves the counter itself only for folders and files of no
                        // known kind. For visuals and music, the counter moves on only if the add
                        // does it.
                        AddQueuedMedia(m_sFileArray[m_lCounter]);
                    }
                    else
                    {
                        // Also reached right away when m_sFileArray is null.
                        AddMediaProgressEnded();
                    }
                    break;
                case TIMERSTATE.ADD_PROJ_MEDIA:
                    // A project holds its visuals first, then its music (LoadProjectFile).
                    if (m_lCounter < m_lProjVisCount)
                    {
                        AddProjVisual();
                    }
                    else if (m_lCounter < m_lFileCount)
                    {
                        AddProjMusic();
                    }
                    else
                    {
                        AddProjMediaProgressEnded();
                    }
                    break;
                case TIMERSTATE.CALLIN_NOW_MANUAL:
                    // The timer is stopped and the state reset before the call, so this state runs
                    // once even if DoCallinNow takes a long time.
                    m_timer.Stop();
                    m_timerState = TIMERSTATE.NORMAL;
                    DoCallinNow(true);
                    break;
                case TIMERSTATE.ENHANCE_IMG:
                    // EnhanceImage takes the first picture of the list and removes it.
                    if (m_vsEnhanceList.Count > 0)
                    {
                        EnhanceImage(m_vsEnhanceList);
                    }
                    else
                    {
                        // The enhance pass ends through the same step as an add job.
                        m_bEnhanceStarted = false;
                        AddMediaProgressEnded();
                    }
                    break;
                case TIMERSTATE.ANALYZING_VIDFORSPLIT:
                    // The engine's ANALYZING_HX ticks report this analysis and, once it is done,
                    // end the state and start the split (mvEngine_evTimerUpdate).
                    m_timer.Stop();
                    break;
                default:
                    // Covers NORMAL and any state not listed, leaving the timer idle until it is
                    // started again.
                    m_timer.Stop();
                    break;
            }
        }

        /// <summary>
        /// Adds one queued file by its kind, as SortMediaByExt counts it; a folder queues its
        /// content (LootDirectory) and a file of no known kind is skipped.
        /// </summary>
        private void AddQueuedMedia(string file)
        {
            // A folder takes up one queue entry: its content goes to LootDirectory, and the
            // counter moves past the folder.
            if (Directory.Exists(file))
            {
                LootDirectory(file);
                ++m_lCounter;
                return;
            }

            uint nImages = 0, nVideos = 0, nMusic = 0, nHDVideos = 0;
            // A one-item array is passed, so the counts describe only this file. nHDVideos is
            // filled in but is not checked here.
            SortMediaByExt(new string[] { file }, ref nImages, ref nVideos, ref nMusic, ref nHDVideos);
            if (nVideos > 0 || nImages > 0)
            {
                // The second argument is true when the file was counted as a video, and false for
                // a picture.
                AddVisualFile(file, nVideos > 0);
            }
            else if (nMusic > 0)
            {
                AddMusic(file);
            }
            else
            {
                // A file of no known kind is skipped only by moving the counter past it.
                ++m_lCounter;
            }
        }

        #endregion

        #region music trimming

        private void sldrMus_StartThumbDragStarted(object sender, RoutedEventArgs e)
        {
            // Dragging either thumb stops the music preview first, so the preview does not play
            // while its range changes.
            StopMusPreview();
        }

        private void sldrMus_StartThumbDragDeltaEvent(object sender, RoutedEventArgs e)
        {
            // While the thumb moves, only StartTime and EndTime follow it. The totals and the
            // engine are updated when the drag completes.
            UpdateMusicTrim((BoundedMediaTimelineSlider)sender, false);
        }

        private void sldrMus_StartThumbDragCompleted(object sender, RoutedEventArgs e)
        {
            UpdateMusicTrim((BoundedMediaTimelineSlider)sender, true);
        }

        private void sldrMus_EndThumbDragStarted(object sender, RoutedEventArgs e)
        {
            StopMusPreview();
        }

        private void sldrMus_EndThumbDragDeltaEvent(object sender, RoutedEventArgs e)
        {
            UpdateMusicTrim((BoundedMediaTimelineSlider)sender, false);
        }

        private void sldrMus_EndThumbDragCompleted(object sender, RoutedEventArgs e)
        {
            UpdateMusicTrim((BoundedMediaTimelineSlider)sender, true);
        }

        private string sldrMus_StartThumbTooltipString(double value)
        {
            return MusicPosToString(value);
        }

        private string sldrMus_EndThumbTooltipString(double value)
        {
            return MusicPosToString(value);
        }

        private string MusicPosToString(double dSliderPos)
        {
            // Turns a slider fraction into a time in the whole, untrimmed track; for example, 0.25
            // of a 240 s track gives 60 s. With no valid current track the text is empty.
            if (!IsValidMusicSource(_curMusicSource))
            {
                return "";
            }
            return Utils.FormatDuration(TimeSpan.FromSeconds(dSliderPos * _curMusicSource.OriginalDuration.TotalSeconds));
        }

        /// <summary>
        /// The trim range of the track is the slider's selection (fractions of the track). At the
        /// end of a drag it goes to the engine, and the playhead goes to the new start.
        /// </summary>
        private void UpdateMusicTrim(BoundedMediaTimelineSlider slider, bool bDragCompleted)
        {
            // The slider's DataContext is the track it trims. The update stops when
            // IsValidMusicSource rejects it, which includes a DataContext that is not a
            // MusicSource, since as then yields null.
            MusicSource ms = slider.DataContext as MusicSource;
            if (!IsValidMusicSource(ms))
            {
                return;
            }
            double dOriginalDur = ms.OriginalDuration.TotalSeconds;
            // For example, a selection from 0.1 to 0.6 of a 200 s track gives StartTime 20 and
            // EndTime 120.
            ms.StartTime = slider.SelectionStart * dOriginalDur;
            ms.EndTime = slider.SelectionEnd * dOriginalDur;
            if (bDragCompleted)
            {
                // The old FileDuration is subtracted before it is replaced, and the new one is
                // added. This keeps TotalDuration equal to the sum over the list without adding it
                // all up again; in the example, 100 s takes the place of the track's old length.
                _musicList.TotalDuration -= ms.FileDuration;
                ms.FileDuration = TimeSpan.FromSeconds(ms.EndTime - ms.StartTime);
                _musicList.TotalDuration += ms.FileDuration;
                // The engine gets the trim in seconds of the original track.
                App.mvEngine.SetSourceClipTiming(ms.ID, ms.StartTime, ms.EndTime);
                // The playhead goes to the new start.
                slider.Value = slider.SelectionStart;
            }
        }

        /// <summary>The music preview plays the trimmed part: 0 is its start, 1 its end.</summary>
        private double SliderPosToPreviewLoc(BoundedMediaTimelineSlider slider, double dSliderPos)
        {
            // For example, a selection from 0.2 to 0.6 with the slider at 0.5 gives (0.5 - 0.2) /
            // 0.4 = 0.75. Positions outside the selection clamp to 0 or 1, and an empty or
            // reversed selection returns 0 instead of dividing.
            double dRange = slider.SelectionEnd - slider.SelectionStart;
            if (dRange <= 0)
            {
                return 0;
            }
            return Math.Min(1.0, Math.Max(0.0, (dSliderPos - slider.SelectionStart) / dRange));
        }

        private double PreviewLocToSliderPos(double dPreviewLoc)
        {
            // This is the reverse of SliderPosToPreviewLoc, but it works from _curMusicSource's
            // seconds rather than from a slider. With StartTime 20 and EndTime 120 in a 200 s
            // track, 0.75 gives (20 + 75) / 200 = 0.475.
            double dOriginalDur = _curMusicSource.OriginalDuration.TotalSeconds;
            return (_curMusicSource.StartTime + dPreviewLoc * (_curMusicSource.EndTime - _curMusicSource.StartTime)) / dOriginalDur;
        }

        /// <summary>Removes the given track, or else the selected music, from the list and the engine.</summary>
        private void RemoveMusic(MusicSource msRow = null)
        {
            StopMusPreview();
            // The selection is copied with ToList, because removing items from _musicList changes
            // the SelectedItems that would otherwise be iterated.
            List<MusicSource> toRemove = msRow != null ? new List<MusicSource> { msRow } : listboxMainMusic.SelectedItems.Cast<MusicSource>().ToList();
            foreach (MusicSource ms in toRemove)
            {
                // The track is deleted from the engine by its ID, then removed from the list the
                // UI shows.
                App.mvEngine.DeleteMedia(ms.ID);
                _musicList.Remove(ms);
            }
        }

        #endregion

        #region styles

        private void btnSeeStyleSample_Loaded(object sender, RoutedEventArgs e)
        {
            // The button sits inside a template, so its reference can only be kept once it has
            // loaded.
            _btnSeeStyleSample = (Button)sender;
        }

        /// <summary>Shows what the selected style does, in the tips.</summary>
        private void hyplnkStyleUsageTip_Click(object sender, RoutedEventArgs e)
        {
            if (_curStyle == null)
            {
                return;
            }
            tbkTipsTitle.Text = _curStyle.LocalName;
            tbkTips.Text = _curStyle.LocalDescription;
            // The tips' "more" link text is cleared, since a style's tip has no further page.
            txtblkhyplnkTipsMore.Text = "";
            ShowTips();
        }

        /// <summary>
        /// The settings of a super style: a dialog with one control a parameter; OK sends them to
        /// the engine and applies them to the style.
        /// </summary>
        private void btnSuperStyleSettings_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens for a non-super style or when no style is selected.
            if (_curStyle == null || !_curStyle.IsSuper)
            {
                return;
            }
            // The preview is paused before the modal dialog opens.
            PauseMV();

            uint nCount;
            App.mvEngine.GetStyleParameterCount(_curStyle.InternalName, out nCount);
            int nUseDefault;
            // An nUseDefault of 1 checks the box. On OK the box is written back as 1 or 0.
            App.mvEngine.GetStyleUseDefaultParam(out nUseDefault);
            StackPanel panel = new StackPanel { Margin = new Thickness(10), MinWidth = 260 };
            CheckBox chkUseDefault = new CheckBox { Content = "Use the style's own settings", IsChecked = (nUseDefault == 1) };
            panel.Children.Add(chkUseDefault);

            // Per parameter: its index, its type and the value its control holds (every value goes
            // to the engine as a float).
            List<Tuple<uint, uint, Func<float>>> settings = new List<Tuple<uint, uint, Func<float>>>();
            // Parameters are indexed from 0 to nCount - 1. A type outside the enum reaches default
            // and continue, so it gets no control and no entry in settings, and nothing is sent
            // for it.
            for (uint i = 0; i < nCount; i++)
            {
                uint nType, nOptions;
                string sName, sLabel, sMin, sMax;
                int nDefault, nSel, nMin, nMax;
                float fDefault, fSel, fMin, fMax;
                App.mvEngine.GetStyleBasicParam(i, out nType, out sName);
                Control ctrl;
                Func<float> value;
                switch ((STYLE_PARAM_TYPE)nType)
                {
                    case STYLE_PARAM_TYPE.CHECKBOX:
                        App.mvEngine.GetStyleCheckboxParam(i, out nDefault, out nSel, out sLabel);
                        CheckBox chk = new CheckBox { Content = sLabel, IsChecked = (nSel == 1) };
                        value = () => chk.IsChecked == true ? 1 : 0;
                        ctrl = chk;
                        // The check box shows the label as its own content, so sLabel is cleared
                        // to stop the label being added a second time above it.
                        sLabel = null;
                        break;
                    case STYLE_PARAM_TYPE.COMBO:
                    case STYLE_PARAM_TYPE.RADIO:
                        // Combo and radio parameters share the code that follows: both are shown
                        // as a ComboBox filled with the options the engine names, in order.
                        if ((STYLE_PARAM_TYPE)nType == STYLE_PARAM_TYPE.COMBO)
                            App.mvEngine.GetStyleComboParam(i, out nDefault, out nSel, out nOptions, out sLabel);
                        else
                            App.mvEngine.GetStyleRadioParam(i, out nDefault, out nSel, out nOptions, out sLabel);
                        ComboBox cmb = new ComboBox();
                        for (uint n = 0; n < nOptions; n++)
                        {
                            string sOption;
                            App.mvEngine.GetStyleParamOption(i, n, out sOption);
                            cmb.Items.Add(sOption);
                        }
                        cmb.SelectedIndex = nSel;
                        // The selected index is what goes to the engine.
                        value = () => cmb.SelectedIndex;
                        ctrl = cmb;
                        break;
                    case STYLE_PARAM_TYPE.CONTINUOUS_SLIDER:
                        App.mvEngine.GetStyleContinuousSliderParam(i, out fDefault, out fSel, out fMin, out fMax, out sMin, out sMax, out sLabel);
                        Slider sldr = new Slider { Minimum = fMin, Maximum = fMax, Value = fSel, ToolTip = sMin + " - " + sMax };
                        value = () => (float)sldr.Value;
                        ctrl = sldr;
                        break;
                    case STYLE_PARAM_TYPE.DISCRETE_SLIDER:
                        App.mvEngine.GetStyleDiscreteSliderParam(i, out nDefault, out nSel, out nMin, out nMax, out sMin, out sMax, out sLabel);
                        // Snapping to ticks 1 apart keeps the value on whole steps between nMin
                        // and nMax.
                        Slider sldrSteps = new Slider { Minimum = nMin, Maximum = nMax, Value = nSel, TickFrequency = 1, IsSnapToTickEnabled = true, ToolTip = sMin + " - " + sMax };
                        value = () => (float)sldrSteps.Value;
                        ctrl = sldrSteps;
                        break;
                    case STYLE_PARAM_TYPE.COLOR:
                        App.mvEngine.GetStyleColorParam(i, out nDefault, out nSel, out sLabel);
                        // The color is kept as a uint in Tag. Choosing a color replaces Tag with
                        // GetHexFromColor's value, and the value function reads the latest Tag
                        // when OK is handled.
                        Button btnColor = new Button { Width = 40, Height = 20, HorizontalAlignment = HorizontalAlignment.Left, Tag = (uint)nSel,
                                                       Background = new SolidColorBrush(Utils.GetColorFromHex((uint)nSel)) };
                        btnColor.Click += delegate
                        {
                            ColorPickerDialog dlgColor = new ColorPickerDialog();
                            // The picker is owned by the settings window the button is in, so it
                            // stays above that window.
                            dlgColor.Owner = Window.GetWindow(btnColor);
                            dlgColor.StartingColor = Utils.GetColorFromHex((uint)btnColor.Tag);
                            if (dlgColor.ShowDialog() == true)
                            {
                                btnColor.Tag = Utils.GetHexFromColor(dlgColor.SelectedColor);
                                btnColor.Background = new SolidColorBrush(dlgColor.SelectedColor);
                            }
                        };
                        value = () => (uint)btnColor.Tag;
                        ctrl = btnColor;
                        break;
                    default:
                        continue;
                }
                // Every control except the check box gets its label above it.
                if (sLabel != null)
                {
                    panel.Children.Add(new TextBlock { Text = sLabel, Margin = new Thickness(0, 6, 0, 0) });
                }
                panel.Children.Add(ctrl);
                // Each entry holds the index, the type and a reader of the control. The readers
                // run only after OK, so they return the final values.
                settings.Add(Tuple.Create(i, nType, value));
            }

            Window dlg = new Window { Title = _curStyle.LocalName, Owner = this, SizeToContent = SizeToContent.WidthAndHeight,
                                      ResizeMode = ResizeMode.NoResize, ShowInTaskbar = false, WindowStartupLocation = WindowStartupLocation.CenterOwner };
            Button btnOK = new Button { Content = "OK", Width = 75, IsDefault = true, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Right };
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            // Closing it any other way returns false, and nothing is sent.
            btnOK.Click += delegate { dlg.DialogResult = true; };
            panel.Children.Add(btnOK);
            dlg.Content = panel;

            if (dlg.ShowDialog() == true)
            {
                // The order is: the use-default flag first, then each parameter, then
                // ApplyStyleParams to apply them all.
                App.mvEngine.SetStyleUseDefaultParam(chkUseDefault.IsChecked == true ? 1 : 0);
                foreach (Tuple<uint, uint, Func<float>> setting in settings)
                {
                    App.mvEngine.SetStyleParam(setting.Item1, setting.Item2, setting.Item3());
                }
                App.mvEngine.ApplyStyleParams();
            }
        }

        #endregion

        #region most recently used projects

        /// <summary>Puts the project at the top of the engine's MRU list and of the menu.</summary>
        private void AddProjToMRUList(string sProjPath)
        {
            App.mvEngine.AddMRUToList(sProjPath);
            UpdateMRUProjList();
        }

        /// <summary>Shows the engine's MRU list (up to four projects) in the File menu.</summary>
        private void UpdateMRUProjList()
        {
            // There are always four menu items. Positions beyond the engine's count get an empty
            // path and are hidden; with nCount 2, items 3 and 4 collapse.
            MenuItem[] items = { menuitemMRU1, menuitemMRU2, menuitemMRU3, menuitemMRU4 };
            uint nCount = App.mvEngine.GetMRUCount();
            for (int i = 0; i < items.Length; i++)
            {
                string sProjPath = (i < nCount) ? App.mvEngine.GetMRUInfo(i) : "";
                // The header is the position followed by the file name only. The full path goes in
                // the tooltip and in Tag, which OpenMRUProject loads.
                items[i].Header = (i + 1).ToString() + " " + Path.GetFileName(sProjPath);
                items[i].ToolTip = sProjPath;
                items[i].Tag = sProjPath;
                // An empty path hides the item, whether it comes from past the count or from an
                // empty engine entry.
                items[i].Visibility = (sProjPath != "") ? Visibility.Visible : Visibility.Collapsed;
            }
            // The separator is shown only when the engine has at least one entry.
            menuitemMRUSeparator.Visibility = (nCount > 0) ? Visibility.Visible : Visibility.Collapsed;
        }

        private void menuitemMRU1_Click(object sender, RoutedEventArgs e)
        {
            OpenMRUProject(menuitemMRU1);
        }

        private void menuitemMRU2_Click(object sender, RoutedEventArgs e)
        {
            OpenMRUProject(menuitemMRU2);
        }

        private void menuitemMRU3_Click(object sender, RoutedEventArgs e)
        {
            OpenMRUProject(menuitemMRU3);
        }

        private void menuitemMRU4_Click(object sender, RoutedEventArgs e)
        {
            OpenMRUProject(menuitemMRU4);
        }

        private void OpenMRUProject(MenuItem item)
        {
            // Thumbnail generation is paused while the project loads and resumed after
            // LoadProjectFile returns.
            App.mvThumbManager.PauseThumbGenerating();
            LoadProjectFile((string)item.Tag);
            App.mvThumbManager.ResumeThumbGenerating();
        }

        #endregion

        #region other helpers the MVMain files call

        /// <summary>The cover over the style list while a movie is made.</summary>
        private void ShowTempCoverAtMake(bool bShow)
        {
            rectTempCover_sty.Visibility = bShow ? Visibility.Visible : Visibility.Collapsed;
        }

        private bool IsPathFromCDRom(string sPath)
        {
            string sRoot = Path.GetPathRoot(sPath);
            // Compares the path's root, such as "D:\", with the names of CD-ROM drives, ignoring
            // case. A relative path has an empty root and never matches.
            return DriveInfo.GetDrives().Any(d => d.DriveType == DriveType.CDRom && string.Equals(d.Name, sRoot, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>Query string of the pages opened from the program: its language.</summary>
        private string GetBasicURLParams()
        {
            // Culture.Name gives a tag such as "en-US".
            return "?lang=" + Properties.Resources.Culture.Name;
        }

        private void ClearAllWatermarkGuides()
        {
            // Closes all four step guides.
            CloseVisualWatermarkGuide();
            CloseStyleWatermarkGuide();
            CloseMusicWatermarkGuide();
            ClosePreviewWatermarkGuide();
        }

        /// <summary>While the first step's guide covers the visual panel its own controls are off.</summary>
        private void DisableVisualGridCtrlsForWatermark(bool bDisable)
        {
            // All four controls follow the same flag: each is disabled while the guide is shown.
            cmbArrange.IsEnabled = !bDisable;
            btnMainVisualExpand.IsEnabled = !bDisable;
            btnMainVisualExpandBasic.IsEnabled = !bDisable;
            listboxMainVisual.IsEnabled = !bDisable;
        }

        #endregion
    }
}
