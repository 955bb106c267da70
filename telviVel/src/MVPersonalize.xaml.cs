using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Input;
using System.Windows.Ink;
using System.Windows.Interop;
using telviVel;
using mvAppSDKLib;
using System.Windows.Threading;
using System.Windows.Documents;
using Toolbox;
using System.Windows.Controls.Primitives;

namespace telviVel
{
	/// <summary>
	/// Interface logic for MVPersonalize.xaml
	/// </summary>
	public partial class MVPersonalize : Dialog
	{
		#region data definitions and accessors
		private const string DEFAULT_TITLE_LOGFONT = "-29,0,0,0,400,0,0,0,0,3,2,1,34,Arial";
		private const string DEFAULT_CREDITS_LOGFONT = "-16,0,0,0,400,0,0,0,0,3,2,1,34,Arial";
		private const string DEFAULT_COPYRIGHT_LOGFONT = "-10,0,0,0,400,0,0,0,0,3,2,1,34,Arial";
		private const uint DISABLED_RED_COLOR = 0xFFBE4040;
		private const double MIN_RECORD_DEVICE_AMP = -50;

		private PERSONAL_SETTING_TAB _curTab;
		private PERSONAL_SETTING_TAB _prevTab;		// previous from current tab
		public PERSONAL_SETTING_TAB CurrentTab
		{
			set {_curTab=value;}
			get {return _curTab;}
		}
		PERSONAL_SETTING_TAB _curUsableTab = PERSONAL_SETTING_TAB.TAB_TEMP;

		// remember if the tab is visited
		bool _bTabDurationVisited=false, _bTabDurVisualVisited=false, _bTabDurMusicVisited=false, _bTabDurManualVisited=false;
		bool _bTabTitleVisited = false, _bTabCreditsVisited=false, _bTabSettingsVisited=false;
		bool _bTabWatermarkVisited = false;
		bool _bTabVoiceOverVisited = false;
		PERSONAL_SETTING_TAB _lastVisitedTCTab = PERSONAL_SETTING_TAB.TAB_TEMP;
		public PERSONAL_SETTING_TAB LastVisitedTCTab
		{
			set{_lastVisitedTCTab=value;}
			get{return _lastVisitedTCTab;}
		}

		// source lists
		private VisualSourceList _visualSourceList = (VisualSourceList)System.Windows.Application.Current.Resources["VisualSourceList"];
		private MusicSourceList _musicList = (MusicSourceList)System.Windows.Application.Current.Resources["MusicSourceList"];

		private DURATION_SETTINGS _curDurData;
		private DURATION_SETTINGS _origDurData;

		private SOURCE_SETTINGS _curSrcData;
		private SOURCE_SETTINGS _origSrcData;

		private TC_SETTINGS _curTitleData;
		private TC_SETTINGS _curCreditsData;
		private TC_SETTINGS _origTitleData;
		private TC_SETTINGS _origCreditsData;

		private WATERMARK_SETTINGS _curWatermarkData;
		private WATERMARK_SETTINGS _origWatermarkData;

		private AUDIOMIX_SETTINGS _curAudiomixData;
		private AUDIOMIX_SETTINGS _origAudiomixData;

		private COPYRIGHT_SETTINGS _curCopyrightData;
		private COPYRIGHT_SETTINGS _origCopyrightData;
		#endregion

		#region event, timer, members etc...
		// for some reasons (needs an access to main window after releasing the dialog)
		private MVMain _mainWindow;
		
		public MVPersonalize()
		{
			Toolbox.Utils.MVLOG("personalize dialog constructor");

			InitializeComponent();

			// AllowsTransparency can only be changed before the window is shown, so this reset has
			// to stay in the constructor.
			if ( this.AllowsTransparency == true ) {	// for Surface
				this.AllowsTransparency = false;
			}

			_mainWindow = (MVMain)System.Windows.Application.Current.MainWindow;

			// Copied from the main window before InitData runs.
			AspectRatio = _mainWindow.AspectRatio;
			bodrWatermarkPreview.Width = bodrWatermarkPreview.Height * AspectRatio;

			_isVideoInSource = _mainWindow.IsVideoInVisualSourceList();	// determine video in source
			_isMusicInSource = _musicList.Count > 0;

			uint nVoiceOverClips = 0;
			// Any nonzero clip count counts as an existing voice-over.
			App.mvEngine.GetRecordClipsCount(out nVoiceOverClips);
			_isVoiceOverInTalmedor = (nVoiceOverClips != 0);

			// [pause for preview] set volume and get mute state

			// when loading personalize dialog
			// 1. don't restore preview but still pause it
			// 2. volume value is set from main dialog and need to get and save
			if ( _mainWindow.IsAudioMute == true ) {
				// The main window's mute state wins over its slider: a muted main window gives the
				// preview 0, whatever the slider reads.
				App.mvEngine.SetPreviewVolume( 0 );
			} else {
				App.mvEngine.SetPreviewVolume( _mainWindow.sldrVolumeControl.Value );
			}
			// set current volume to dialog volume
			sldrVolumeControl.Value = _mainWindow.sldrVolumeControl.Value;
			// The dialog slider keeps the main window's value even when muted, so unmuting can
			// return to that level.
			_isAudioMute = _mainWindow.IsAudioMute;

			// System Preview Volume observers
			NativeCallback.EventMgr eventMgr = NativeCallback.EventMgr.GetInstance();
			// Both handlers update controls of this window, and this window's Dispatcher is passed
			// along with them.
			eventMgr.Observe<Boolean>("SetMuteFromSys", SetMuteFromSys, Dispatcher);
			eventMgr.Observe<Double>("SetVolumeFromSys", SetVolumeFromSys, Dispatcher);

			// Tabs are collapsed here before InitData runs.
			CustomConfiguration();

			InitData();

			SetupUpgradeTimer();

			Toolbox.Utils.MVLOG("- done");
		}

		private void CustomConfiguration()
		{
			// Mobile
			if ( App.mvEngine.IsForFamily(1u) )
			{
				tabDuration.Visibility = System.Windows.Visibility.Collapsed;
				tabWatermark.Visibility = System.Windows.Visibility.Collapsed;
				tabSettings.Visibility = System.Windows.Visibility.Collapsed;
				tabVoiceOver.Visibility = System.Windows.Visibility.Collapsed;
			}
			// Netbook
			else if ( App.mvEngine.IsForNetbook() )
			{
				// Only reached when IsForFamily(1u) is false; that branch already collapses the
				// voice-over tab as well.
				tabVoiceOver.Visibility = System.Windows.Visibility.Collapsed;
			}
		}

		private void ConfigTCTab(Boolean bTitle)
		{
			// Grouping as Include Credits section
			if (bTitle)
				grpboxIncludeTitle.BorderThickness = new Thickness(1);
			else
				grpboxIncludeCredits.BorderThickness = new Thickness(1);

			// Size definition
			if (bTitle)
				ConfigTCTab(ref gridTitle, ref stkTitlePreview, ref gridTitleSettings,
					ref bdrTitlePlayBasic, ref btnTitlePlayDefault,
					ref bdrTitleAnim, ref grpboxTitleAnim, ref bdrTitleFont, ref grpboxTitleFont, ref bdrTitleBg, ref grpboxTitleBg);
			else
				ConfigTCTab(ref gridCredits, ref stkCreditsPreview, ref gridCreditsSettings,
					ref bdrCreditsPlayBasic, ref btnCreditsPlayDefault,
					ref bdrCreditsAnim, ref grpboxCreditsAnim, ref bdrCreditsFont, ref grpboxCreditsFont, ref bdrCreditsBg, ref grpboxCreditsBg);

			// focus on title/credits settings part of size
			ConfigTCFontSection(bTitle);
		}

		private void ConfigTCTab(ref Grid gridTC, ref StackPanel stkTCPreview, ref Grid gridTCSettings,
			ref Border bdrTCPlayBasic, ref Button btnTCPlayDefault,
			ref Border bdrTCAnim, ref GroupBox grpboxTCAnim, ref Border bdrTCFont, ref GroupBox grpboxTCFont, ref Border bdrTCBgrd, ref GroupBox grpboxTCBgrd)
		{
			// Column definition
			gridTC.ColumnDefinitions[0].Width = new GridLength(440, GridUnitType.Pixel);
			// A fixed 440 px preview column on the left; the settings column takes whatever width
			// remains.
			gridTC.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);

			// Set preview elements position
			Grid.SetColumn(stkTCPreview, 0);
			Grid.SetRow(stkTCPreview, 0);
			// The preview spans rows 0 to 2, the same rows that hold the animation, font and
			// background borders below.
			Grid.SetRowSpan(stkTCPreview, 3);

			stkTCPreview.VerticalAlignment = VerticalAlignment.Center;

			bdrTCPlayBasic.Visibility = Visibility.Collapsed;
			btnTCPlayDefault.Visibility = Visibility.Visible;

			// Set settings elements position
			Grid.SetColumn(gridTCSettings, 1);
			Grid.SetRow(bdrTCAnim, 0);
			Grid.SetRow(bdrTCFont, 1);
			Grid.SetRow(bdrTCBgrd, 2);

			// Expander's group box element definition
			Thickness s1 = new Thickness(0, 0, 0, 0);
			// Thickness is a struct, so assigning these to several elements gives each element its
			// own copy.
			Thickness s2 = new Thickness(1, 1, 1, 1);
			Thickness s3 = new Thickness(0, 10, 0, 10);		// Grouping box's padding
			Thickness s4 = new Thickness(10, 10, 20, 5);	// Grouping box's margin

			// duration expander group definition
			bdrTCAnim.BorderThickness = s1;
			bdrTCAnim.Margin = s1;
			bdrTCAnim.Padding = s1;
			grpboxTCAnim.BorderThickness = s2;
			grpboxTCAnim.Padding = s3;
			grpboxTCAnim.Margin = s4;

			// title font expander group definition
			bdrTCFont.BorderThickness = s1;
			bdrTCFont.Margin = s1;
			bdrTCFont.Padding = s1;
			grpboxTCFont.BorderThickness = s2;
			grpboxTCFont.Padding = s3;
			grpboxTCFont.Margin = s4;

			// title background expander group definition
			bdrTCBgrd.BorderThickness = s1;
			bdrTCBgrd.Margin = s1;
			bdrTCBgrd.Padding = s1;
			grpboxTCBgrd.BorderThickness = s2;
			grpboxTCBgrd.Padding = s3;
			grpboxTCBgrd.Margin = s4;
		}

		private void ConfigTCFontSection(Boolean bTitle)
		{
			if (bTitle)
				ConfigTCFontSection(ref gridTitleFontSelection, ref gridTitleFontAndText, ref gridTitleFontType,
					ref txtTitle, ref rdoTitleFontDefault, ref rdoTitleFontUsr);
			else
				ConfigTCFontSection(ref gridCreditsFontSelection, ref gridCreditsFontAndText, ref gridCreditsFontType,
					ref txtCredits, ref rdoCreditsFontDefault, ref rdoCreditsFontUsr);
		}

		private void ConfigTCFontSection(ref Grid gridTCFontSelection, ref Grid gridTCFontAndText, ref Grid gridTCFontType,
			ref TextBox txtTC, ref RadioButton rdoTCFontDefault, ref RadioButton rdoTCFontUsr)
		{
			// Row Definition at Font Selection Section
			RowDefinition rowDef1 = new RowDefinition();
			RowDefinition rowDef2 = new RowDefinition();

			// Rows are appended, not replaced, so every call adds two more rows to this grid.
			gridTCFontSelection.RowDefinitions.Add(rowDef1);
			gridTCFontSelection.RowDefinitions.Add(rowDef2);

			// Custom Font Type column span (2)
			Grid.SetColumn(gridTCFontType, 0);
			Grid.SetColumnSpan(gridTCFontType, 2);
			Grid.SetRow(gridTCFontType, 1);

			// Default Radio Button margin         
			rdoTCFontDefault.Margin = new Thickness(0, 10, 0, 10);
			gridTCFontType.Margin = new Thickness(0);

			// for China version multi-line text will not display
			if (App.mvEngine.IsForWhom(15u)) {
				// When IsForWhom(15u) is true, the text box gets no wrapping and the column layout
				// below is skipped, so it keeps its XAML position and size.
				txtTC.TextWrapping = TextWrapping.NoWrap;
				return;
			}

			// New Column to place TextBox at the right side of ( Default Radio / Set on my computer Radio Group )
			ColumnDefinition colDef1 = new ColumnDefinition();
			ColumnDefinition colDef2 = new ColumnDefinition();
			// Columns are appended as well; this grid gets two more columns on every call that
			// gets past the early return.
			gridTCFontAndText.ColumnDefinitions.Add(colDef1);
			gridTCFontAndText.ColumnDefinitions.Add(colDef2);

			// Column width set
			gridTCFontAndText.ColumnDefinitions[0].Width = new GridLength(1, GridUnitType.Auto);
			gridTCFontAndText.ColumnDefinitions[1].Width = new GridLength(1, GridUnitType.Star);

			// adjust UI size (VO also has the same UI)
			txtTC.Width = 190;
			// Fixed size so the text box fits the right-hand column next to the radio group.
			txtTC.Height = 142;

			// Span of Title/Credits TextBox whole the rows of (Font Selection group box) elements
			Grid.SetRowSpan(txtTC, 2);

			Grid.SetRow(gridTCFontSelection, 0);

			Grid.SetColumn(gridTCFontSelection, 1);
			gridTCFontSelection.VerticalAlignment = VerticalAlignment.Top;

			gridTCFontType.HorizontalAlignment = HorizontalAlignment.Stretch;
			rdoTCFontUsr.HorizontalAlignment = HorizontalAlignment.Stretch;
		}

		// timer for system volume UI sync
		private DispatcherTimer _sysVolTimer = null;
		/// <summary>
		/// Only a changed value is handled. The slider updates at once, but the engine is updated
		/// later by the timer.
		/// </summary>
		private void SetVolumeFromSys(double dVol)
		{ /*
		  * DO NOT CALL FUNCTION 'private void volumeSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)'
		  * BECAUSE THIS FUNCTION WILL RESTORE VOLUME
		  */

			if ( this.sldrVolumeControl.Value != dVol ) {
				// flag setting
				_mainWindow._bSetVolBySystem = true;

				// set UI
				this.sldrVolumeControl.Value = dVol;

				// this event occur low frequently. for reseting timer
				if ( _sysVolTimer != null ) {
					// Every new system value restarts the one-second wait, so a burst of changes
					// reaches the engine once, after the last one.
					_sysVolTimer.Stop();
				} else {
					// Initialize the timer
					_sysVolTimer = new DispatcherTimer(DispatcherPriority.SystemIdle);
					// SystemIdle priority lets the tick run only after the dispatcher has no other
					// pending work, so it may come later than one second.
					_sysVolTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);		// 1 sec
					_sysVolTimer.Tick += new EventHandler(_sysVolTimer_Tick);
				}

				// get out after 1 sec
				_sysVolTimer.Start();
			}
		}

		/// <summary>
		/// The flag is set before muting or unmuting, so both windows change state without pushing
		/// the mute back to the system.
		/// </summary>
		private void SetMuteFromSys(Boolean bMute)
		{ /* DO NOT CALL 'private void IconVolume_MouseDown( object sender, MouseButtonEventArgs e )'
		   * because it will set mute, again.
		   */
			// Flag setting to prevent mute bubble
			_mainWindow._bSetVolBySystem = true;
			// Both windows are changed so their mute states stay the same.
			if (bMute == true) {
				// Companion dialog has mute state
				_mainWindow.MuteAudio();
				this.MuteAudio();
			} else {
				_mainWindow.UnmuteAudio();
				this.UnmuteAudio();
			}
		}

		// just for align with timer interval
		private void _sysVolTimer_Tick(object sender, EventArgs e)
		{
			// reset timer
			_sysVolTimer.Stop();

			// check dialog state and set
			if ( sldrVolumeControl.IsLoaded == true ) {
				// Skipped when the slider is not loaded, so the engine volume is not set for a
				// dialog that is not shown.
				App.mvEngine.SetPreviewVolume(sldrVolumeControl.Value);
			}
		}
		#endregion

		#region enter/leave flows
		private bool _bJustLoaded = true;
		private bool _isTitleInitializing = true;
		private bool _isCreditInitializing = true;
		private bool _isCancelCloseHandled = false;
		private bool _isClosing = false;
		private bool _bLoadBeforeMake = false;

		#region Preview-specific members and evnet callbacks
		#region for title and credits
		// TRUE if child window is rendered
		private bool _bTitlePreviewWndSetup = false;
		private bool _bCreditsPreviewWndSetup = false;
		private System.Windows.Threading.DispatcherTimer _setupTitleTimer = null;
		private System.Windows.Threading.DispatcherTimer _setupCreditsTimer = null;
		// TRUE - the child window is redrawn when a child window event comes in, thus allowing the event being delegated to window API
		// FALSE - the event is handled and the variable is refreshed
		public Boolean _bDelegateRunning = false;
		#endregion

		#region for watermark
		private Boolean _isDragging = false;
		private System.Windows.Point _dragMouseStartPos;
		private System.Windows.Point _dragWatermarkStartPos;
		private AdornerLayer _adornerLayer;
		private ResizeAdorner _resizeAdorner;
		private Double _dWatermarkImageAR = 1.0;
		#endregion

		#region for copyright
		private bool _isStartDragCopyright = false;
		private System.Windows.Point _dragCopyrightMouseStartPos;
		private System.Windows.Point _dragCopyrightInitialOffset;
		private bool _bAllowCopyright = true;
		#endregion

		#region for voiceover preview
		private MV_PREVIEW_STATE _voiceOverPreviewState;
		#endregion

		#region for Upgrade Ad
		private DispatcherTimer _upgradeTimer = null;
		#endregion

		#region for VO Record
		// <summary> Recording state </summary>
		private DispatcherTimer _recordDeviceTimer = null;
		private DispatcherTimer _makeTalmedorTimer = null;

		// check if settings has changed
		/* BEWARE device state is not immediately changed */
		private VO_RECORD_STATE _voiceOverRecordingState;

		// check if dialog has been setup
		private Boolean _isVoiceOverPreviewSetup = false;

		// backup current decided VO preview state out of recording
		// because VO preview is shifted in order to reflect new thumbnail
		// just for prevent to lose previous video/left VO position right before revert due to save VO has failed
		private double _voiceOverPreviewDuration = 0;
		// positions where segment boundary is drawn on sldrVoiceOver
		private System.Windows.Media.DoubleCollection _dcSegBoundList = null;
		// time of the last recording level peak
		private DateTime _lastPeakTime = DateTime.Now;
		#endregion

		// for VO, Personlize PreviewPosition control
		private Boolean _isAudioMute = false;
		private Boolean _isVideoInSource = false;
		private Boolean _isMusicInSource = false;
		private Boolean _isVoiceOverInTalmedor = false;
		#endregion

		#region for pause in preview and resume
		private DispatcherTimer _showMessageTimer = null;	// for msg briefly show in a particular time
		private Boolean _isVolSlidersSetup = false;			// allow initialize only once
		#endregion

		#region resume from origin and Cancel/OK
		private Toolbox.BlockingProgressBar _prgbarPersonal = null;
		#endregion
		#endregion

		#region DependencyProperty management

		/// <summary>
		/// See <see cref="AspectRatioProperty" />
		/// </summary>
		private double AspectRatio
		{
			get
			{
				return (double)GetValue(AspectRatioProperty);
			}
			set
			{
				SetValue(AspectRatioProperty, value);
			}
		}
		#endregion
	}
}
