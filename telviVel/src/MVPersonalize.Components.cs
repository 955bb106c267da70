/*
 * Builds the dialog's whole WPF control tree in code: a root grid holding a tab control with six
 * tabs (Duration, Title, Credits, Watermark, Settings, Voice-over) and a bottom row with OK and
 * Cancel. InitializeComponent creates the root, calls one Build method per tab in that order, and
 * then appends the button row. Each Build method creates its controls, stores them in the internal
 * fields and subscribes their event handlers; the handlers later read and write these same fields.
 * The generic helpers AddRow, AddCell and AddItem place each element in a grid row, a grid cell or
 * a combo box. Every field stays null until InitializeComponent has run, so it must run before any
 * handler or other member touches a control.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using System.Windows.Shapes;
using System.Windows.Documents;
using Toolbox;


namespace telviVel
{
    public partial class MVPersonalize : Dialog
    {
        /// <summary>
        /// Set to this at the start of InitializeComponent, so it refers to the dialog itself and
        /// not to a second instance.
        /// </summary>
        internal MVPersonalize winPersonalize;
        internal Grid gridPersonalize;
        internal TabControl tabctrlPersonalize;

        /// <summary>
        /// Duration tab: three mode radio buttons, then one sub-grid per mode, each holding a
        /// per-picture duration combo and an expander with detail text.
        /// </summary>
        internal TabItem tabDuration;
        internal Grid gridDuration;
        internal RadioButton rdoDurMusic;
        internal RadioButton rdoDurPicVid;
        internal RadioButton rdoDurUsr;
        internal Grid gridDurMusic;
        internal Label lblDurMusDurationTime;
        internal Label lblDurMusLength;
        /// <summary>
        /// Filled with "Auto" at index 0 and then "1" to "10", so for a numeric choice
        /// SelectedIndex equals the number shown; for example, index 4 is the item "4".
        /// cmbDurPicVidPicDuration and cmbDurUsrPicDuration use the same layout.
        /// </summary>
        internal ComboBox cmbDurMusicPicDuration;
        internal ComboBoxItem cmbiDurMusicPicDurAuto;
        internal ComboBoxItem cmbiDurMusicPicDur1;
        internal ComboBoxItem cmbiDurMusicPicDur2;
        internal ComboBoxItem cmbiDurMusicPicDur3;
        internal ComboBoxItem cmbiDurMusicPicDur4;
        internal ComboBoxItem cmbiDurMusicPicDur5;
        internal ComboBoxItem cmbiDurMusicPicDur6;
        internal ComboBoxItem cmbiDurMusicPicDur7;
        internal ComboBoxItem cmbiDurMusicPicDur8;
        internal ComboBoxItem cmbiDurMusicPicDur9;
        internal ComboBoxItem cmbiDurMusicPicDur10;
        internal Expander expDurMusicDescDetail;
        internal TextBlock tbkDurMusDetailsVid;
        /// <summary>
        /// The two Runs sit in one TextBlock, so each part of the detail text can be set on its own
        /// while both show as one wrapped paragraph.
        /// </summary>
        internal Run runDurMusDetailsVid1;
        internal Run runDurMusDetailsVid2;
        internal Grid gridDurPicVid;
        internal Label lblDurPicVidDurationTime;
        internal Hyperlink hyplnkDurPicDurAutoCalc;
        internal ComboBox cmbDurPicVidPicDuration;
        internal ComboBoxItem cmbiDurPicVidPicDurAuto;
        internal ComboBoxItem cmbiDurPicVidPicDur1;
        internal ComboBoxItem cmbiDurPicVidPicDur2;
        internal ComboBoxItem cmbiDurPicVidPicDur3;
        internal ComboBoxItem cmbiDurPicVidPicDur4;
        internal ComboBoxItem cmbiDurPicVidPicDur5;
        internal ComboBoxItem cmbiDurPicVidPicDur6;
        internal ComboBoxItem cmbiDurPicVidPicDur7;
        internal ComboBoxItem cmbiDurPicVidPicDur8;
        internal ComboBoxItem cmbiDurPicVidPicDur9;
        internal ComboBoxItem cmbiDurPicVidPicDur10;
        internal Expander expDurPicVidDescDetail;
        internal TextBlock tbkDurPicVidDetailsVid;
        internal Run runDurPicVidDetailsVid;
        internal Grid gridDurUsr;
        /// <summary>
        /// This is the only control in the user-mode sub-grid above its duration combo.
        /// </summary>
        internal TimeSpinner tspDurUsrDescRightTotalDur1;
        internal ComboBox cmbDurUsrPicDuration;
        internal ComboBoxItem cmbiDurManualPicDurAuto;
        internal ComboBoxItem cmbiDurManualPicDur1;
        internal ComboBoxItem cmbiDurManualPicDur2;
        internal ComboBoxItem cmbiDurManualPicDur3;
        internal ComboBoxItem cmbiDurManualPicDur4;
        internal ComboBoxItem cmbiDurManualPicDur5;
        internal ComboBoxItem cmbiDurManualPicDur6;
        internal ComboBoxItem cmbiDurManualPicDur7;
        internal ComboBoxItem cmbiDurManualPicDur8;
        internal ComboBoxItem cmbiDurManualPicDur9;
        internal ComboBoxItem cmbiDurManualPicDur10;
        internal Expander expDurUsrDescDetail;
        internal TextBlock tbkDurUsrDetailsVid;
        internal Run runDurUsrDetailsVid1;
        internal Run runDurUsrDetailsVid2;

        /// <summary>
        /// Title tab fields; the Credits fields below repeat this layout one for one under their
        /// own names.
        /// </summary>
        internal TabItem tabTitle;
        internal GroupBox grpboxIncludeTitle;
        internal CheckBox chkTitleInclude;
        internal Grid gridTitle;
        internal Grid gridTitleSettings;
        internal Border bdrTitleFont;
        internal GroupBox grpboxTitleFont;
        internal Grid gridTitleFontAndText;
        /// <summary>
        /// Created with Visibility.Hidden, so it still takes up its row in the layout but is never
        /// drawn.
        /// </summary>
        internal TextBlock tbkTitleFontHiddenHelper;
        internal TextBox txtTitle;
        internal Grid gridTitleFontSelection;
        internal RadioButton rdoTitleFontDefault;
        internal Grid gridTitleFontType;
        internal RadioButton rdoTitleFontUsr;
        internal Button btnTitleFontUsr;
        internal Border bdrTitleAnim;
        internal GroupBox grpboxTitleAnim;
        internal ComboBox cmbTitleAnima;
        internal Border bdrTitleBg;
        internal GroupBox grpboxTitleBg;
        internal Grid gridTitleBGSelection;
        internal RadioButton rdoTitleBGDefault;
        internal RadioButton rdoTitleBGColor;
        internal Button btnTitleBGColor;
        internal RadioButton rdoTitleBGImage;
        internal Button btnTitleBGImage;
        internal StackPanel stkTitlePreview;
        internal Grid gridTitlePreview;
        /// <summary>
        /// Preview surface for the title; its Loaded and Paint events are wired in BuildTitleTab.
        /// </summary>
        internal ControlHost ctrlhostTitlePreview;
        internal Button btnTitlePlayDefault;
        internal Border bdrTitlePlayBasic;
        /// <summary>
        /// Content of the play button inside bdrTitlePlayBasic; that button has no field of its own
        /// and can only be reached through bdrTitlePlayBasic.Child.
        /// </summary>
        internal Path pathPlayTitle;

        internal TabItem tabCredits;
        internal GroupBox grpboxIncludeCredits;
        internal CheckBox chkCreditsInclude;
        internal Grid gridCredits;
        internal Grid gridCreditsSettings;
        internal Border bdrCreditsFont;
        internal GroupBox grpboxCreditsFont;
        internal Grid gridCreditsFontAndText;
        internal TextBlock tbkCreditsFontHiddenHelper;
        internal TextBox txtCredits;
        internal Grid gridCreditsFontSelection;
        internal RadioButton rdoCreditsFontDefault;
        internal Grid gridCreditsFontType;
        internal RadioButton rdoCreditsFontUsr;
        internal Button btnCreditsFontUsr;
        internal Border bdrCreditsAnim;
        internal GroupBox grpboxCreditsAnim;
        internal ComboBox cmbCreditsAnima;
        internal Border bdrCreditsBg;
        internal GroupBox grpboxCreditsBg;
        internal Grid gridCreditsBGSelection;
        internal RadioButton rdoCreditsBGDefault;
        internal RadioButton rdoCreditsBGColor;
        internal Button btnCreditsBGColor;
        internal RadioButton rdoCreditsBGImage;
        internal Button btnCreditsBGImage;
        internal StackPanel stkCreditsPreview;
        internal Grid gridCreditsPreview;
        internal ControlHost ctrlhostCreditsPreview;
        internal Button btnCreditsPlayDefault;
        internal Border bdrCreditsPlayBasic;
        internal Path pathPlayCredits;

        internal TabItem tabWatermark;
        internal Grid gridWatermark;
        /// <summary>
        /// The field types don't follow the prefixes: gridWatermarkPreview is a StackPanel and
        /// bodrWatermarkPreview is a Grid.
        /// </summary>
        internal StackPanel gridWatermarkPreview;
        internal Grid bodrWatermarkPreview;
        internal Grid gridWatermarkImage;
        internal Image imgWatermarkImage;
        internal Rectangle rectWatermarkImage;
        internal Grid gridCopyrightOverlay;
        internal Rectangle rectCopyrightOverlayBG;
        internal Rectangle rectCopyrightOverlayOutline;
        internal TextBlock tbkCopyrightOverlay;
        internal Label lblWatermarkInstruction;
        internal Grid gridWatermarkSettings;
        internal Border bodrLogo;
        internal Grid gridLogo;
        internal Button btnSelectWatermarkImage;
        internal Button btnRemoveWatermarkImage;
        internal Grid gridLogo1Trans;
        /// <summary>
        /// Range is 0 to 1, because BuildWatermarkTab sets Maximum to 1 and Minimum keeps its
        /// default of 0.
        /// </summary>
        internal Slider sldrLogo1Trans;
        internal GroupBox grpboxCopyright;
        internal CheckBox chkCopyrightInclude;
        internal StackPanel stackCopyright;
        internal StackPanel stackCopyrightText;
        internal HintedTextBox txtCopyright;
        internal Button btnCopyrightFont;
        internal ComboBox cmbCopyrightAnima;
        internal CheckBox chkCopyrightBkgrd;
        internal Grid gridCopyrightBkgrd;
        internal Button btnCopyrightBGColor;
        internal Grid gridCopyrightBGTrans;
        internal Slider sldrCopyrightBGTrans;

        internal TabItem tabSettings;
        internal GroupBox grpboxMakingTalmedorSettings;
        internal Label lblPersonalizeSettingsMotionEffects;
        internal Label lblPersonalizeSettingsZoomfit;
        internal Label lblPersonalizeSettingsSlowFast;
        internal Label lblPersonalizeSettingsAudioFade;
        /// <summary>
        /// The settings radio buttons come in pairs, and each pair shares a GroupName, so a choice
        /// in one pair leaves the other pairs unchanged.
        /// </summary>
        internal RadioButton rdoPersonalSettingsMotion;
        internal RadioButton rdoPersonalSettingsMotionNon;
        internal StackPanel panelPersonalizeSettingsZoomfit;
        internal RadioButton rdoPersonalSettingsZoomfitNon;
        internal RadioButton rdoPersonalSettingsZoomfit;
        internal RadioButton rdoPersonalSettingsSlowFast;
        internal RadioButton rdoPersonalSettingsSlowFastNon;
        internal RadioButton rdoPersonalSettingsAudioFade;
        internal RadioButton rdoPersonalSettingsAudioFadeNon;
        internal GroupBox grpboxAudioMixSettings;
        internal Grid gridVolumeSliders;
        internal Label lblMusicVolume;
        internal Label lblSoundTrackVolume;
        internal Label lblVoiceOverVolume;
        internal Label lblStyleSoundEffectsVolume;
        /// <summary>
        /// The four mix sliders each run from 0 to 1, and each has its own ValueChanged handler.
        /// </summary>
        internal Slider sldrMusicVolume;
        internal Slider sldrSoundTrackVolume;
        internal Slider sldrVoiceOverVolume;
        internal Slider sldrStyleSoundEffectsVolume;
        internal TextBlock tbkSFXTip;

        internal TabItem tabVoiceOver;
        internal Grid gridVoiceOver;
        internal Label lblVoiceOverInstruction;
        internal Grid gridVoiceOverPreview;
        /// <summary>
        /// The field named Border holds the border around the voice-over preview host.
        /// </summary>
        internal Border Border;
        internal ControlHost ctrlhostVoiceOverPreview;
        internal TextBlock tbkVOWarning;
        internal StackPanel stackControlBtnsVO;
        internal Button btnRecord;
        internal Ellipse ellipseStartRecord;
        /// <summary>
        /// Despite its prefix this is a Path; it shares one grid cell with ellipseStartRecord, so
        /// the two icons draw on top of each other inside the record button.
        /// </summary>
        internal Path rectStopRecord;
        internal TextBlock tbkRecord;
        internal Button btnVoiceOverBack;
        internal Button btnVoiceOverForward;
        internal Button btnVoiceOverUndo;
        internal Button btnVoiceOverRedo;
        internal TextBlock lblVolumeMeter;
        internal ProgressBar prgbarVOAudioMeter;
        internal Button btnVoiceOverPlay;
        internal Path pathVoiceOverPlay;
        internal Button btnMainTransportMuteAudio;
        internal Border iconVolumeControl;
        internal Slider sldrVolumeControl;
        internal Grid gridSldrVoiceOver;
        /// <summary>
        /// Voice-over timeline slider; its ValueChanged and PreviewMouseUp are subscribed through
        /// base-class casts in BuildVoiceOverTab.
        /// </summary>
        internal MagicMomentSlider sldrVoiceOver;
        /// <summary>
        /// Holds the remove-voice-over button; a Popup stays hidden until its IsOpen is set to
        /// true.
        /// </summary>
        internal Popup popupRemoveVoiceOver;
        internal Border bdrRemoveVoiceOver;
        internal Button btnRemoveVoiceOver;
        internal Label lblVODuration;
        internal GroupBox grpboxAudioMixVO;

        /// <summary>
        /// OK and Cancel sit in the last row of the root grid, under the tab control.
        /// </summary>
        internal Button btnOK;
        internal Button btnCancel;

        /// <summary>The title and credits effect choices in TEXT_EFEECT order: the combo index is the effect's value.</summary>
        private static readonly string[] TextEffectNames = { "Style default", "Basic", "Fade in and out", "Zoom in and out", "Typewriter", "Rolling" };

        /// <summary>
        /// Builds the full control tree and sets it as the dialog's Content. The window-level
        /// Loaded, Unloaded, Closing and KeyDown handlers are subscribed first. The root grid gets
        /// one star row for the tab control; the six Build methods then add the tabs in display
        /// order, and AddRow appends an Auto row for the buttons. Trace: the root starts with one
        /// row (index 0, star), and AddRow makes the count 2 and places the button stack at index
        /// 1. The tab control therefore takes all the height the buttons leave over.
        /// </summary>
        private void InitializeComponent()
        {
            winPersonalize = this;
            Loaded += MVPersonalize_Loaded;
            Unloaded += MVPersonalize_Unloaded;
            Closing += MVPersonalize_Closing;
            KeyDown += MVPersonalize_KeyDown;

            gridPersonalize = new Grid();
            Content = gridPersonalize;

            tabctrlPersonalize = new TabControl();
            tabctrlPersonalize.SelectionChanged += tabctrlPersonalize_SelectionChanged;
            gridPersonalize.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
            Grid.SetRow(tabctrlPersonalize, 0);
            gridPersonalize.Children.Add(tabctrlPersonalize);

            BuildDurationTab();
            BuildTitleTab();
            BuildCreditsTab();
            BuildWatermarkTab();
            BuildSettingsTab();
            BuildVoiceOverTab();

            StackPanel stackDialogButtons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            btnOK = new Button { Content = "OK" };
            btnOK.Click += btnOK_Click;
            btnCancel = new Button { Content = "Cancel" };
            btnCancel.Click += btnCancel_Click;
            stackDialogButtons.Children.Add(btnOK);
            stackDialogButtons.Children.Add(btnCancel);
            AddRow(gridPersonalize, stackDialogButtons);
        }

        /// <summary>
        /// Builds the Duration tab. gridDuration gets six Auto rows in call order: three radio
        /// buttons, then the music, picture/video and user sub-grids. Each sub-grid stacks its own
        /// rows through AddRow, so the order of the calls below is the order on screen. The three
        /// duration combos are filled the same way, one item per AddItem call. Only the radio
        /// buttons and the hyperlink get handlers here.
        /// </summary>
        private void BuildDurationTab()
        {
            tabDuration = new TabItem { Header = "Duration" };
            gridDuration = new Grid();
            tabDuration.Content = gridDuration;
            tabctrlPersonalize.Items.Add(tabDuration);

            // These three radio buttons have no GroupName but share the parent gridDuration, so
            // WPF treats them as one group, and checking one unchecks the others. All three report
            // to rdoDuration_Checked, which must tell them apart by sender.
            rdoDurMusic = AddRow(gridDuration, new RadioButton());
            rdoDurMusic.Checked += rdoDuration_Checked;
            rdoDurPicVid = AddRow(gridDuration, new RadioButton());
            rdoDurPicVid.Checked += rdoDuration_Checked;
            rdoDurUsr = AddRow(gridDuration, new RadioButton());
            rdoDurUsr.Checked += rdoDuration_Checked;

            // Each mode's controls get their own grid, so a whole mode section can be shown,
            // hidden or enabled as one element.
            gridDurMusic = AddRow(gridDuration, new Grid());
            lblDurMusDurationTime = AddRow(gridDurMusic, new Label());
            lblDurMusLength = AddRow(gridDurMusic, new Label());
            cmbDurMusicPicDuration = AddRow(gridDurMusic, new ComboBox());
            cmbiDurMusicPicDurAuto = AddItem(cmbDurMusicPicDuration, "Auto");
            cmbiDurMusicPicDur1 = AddItem(cmbDurMusicPicDuration, "1");
            cmbiDurMusicPicDur2 = AddItem(cmbDurMusicPicDuration, "2");
            cmbiDurMusicPicDur3 = AddItem(cmbDurMusicPicDuration, "3");
            cmbiDurMusicPicDur4 = AddItem(cmbDurMusicPicDuration, "4");
            cmbiDurMusicPicDur5 = AddItem(cmbDurMusicPicDuration, "5");
            cmbiDurMusicPicDur6 = AddItem(cmbDurMusicPicDuration, "6");
            cmbiDurMusicPicDur7 = AddItem(cmbDurMusicPicDuration, "7");
            cmbiDurMusicPicDur8 = AddItem(cmbDurMusicPicDuration, "8");
            cmbiDurMusicPicDur9 = AddItem(cmbDurMusicPicDuration, "9");
            cmbiDurMusicPicDur10 = AddItem(cmbDurMusicPicDuration, "10");
            expDurMusicDescDetail = AddRow(gridDurMusic, new Expander());
            // The expander content is a wrapping TextBlock whose Runs are kept in fields, so the
            // detail text can be updated without replacing the expander content.
            tbkDurMusDetailsVid = new TextBlock { TextWrapping = TextWrapping.Wrap };
            runDurMusDetailsVid1 = new Run();
            runDurMusDetailsVid2 = new Run();
            tbkDurMusDetailsVid.Inlines.Add(runDurMusDetailsVid1);
            tbkDurMusDetailsVid.Inlines.Add(runDurMusDetailsVid2);
            expDurMusicDescDetail.Content = tbkDurMusDetailsVid;

            gridDurPicVid = AddRow(gridDuration, new Grid());
            lblDurPicVidDurationTime = AddRow(gridDurPicVid, new Label());
            // A Hyperlink is an inline element and can't be a grid child directly, so it is
            // wrapped in a TextBlock before AddRow places it. Its text comes from the resource
            // MVPersonalizeHyplnkDurPicDurAutoCalc.
            hyplnkDurPicDurAutoCalc = new Hyperlink(new Run(Properties.Resources.MVPersonalizeHyplnkDurPicDurAutoCalc));
            hyplnkDurPicDurAutoCalc.Click += hyplnkDurPicDurAutoCalc_Click;
            AddRow(gridDurPicVid, new TextBlock(hyplnkDurPicDurAutoCalc));
            cmbDurPicVidPicDuration = AddRow(gridDurPicVid, new ComboBox());
            cmbiDurPicVidPicDurAuto = AddItem(cmbDurPicVidPicDuration, "Auto");
            cmbiDurPicVidPicDur1 = AddItem(cmbDurPicVidPicDuration, "1");
            cmbiDurPicVidPicDur2 = AddItem(cmbDurPicVidPicDuration, "2");
            cmbiDurPicVidPicDur3 = AddItem(cmbDurPicVidPicDuration, "3");
            cmbiDurPicVidPicDur4 = AddItem(cmbDurPicVidPicDuration, "4");
            cmbiDurPicVidPicDur5 = AddItem(cmbDurPicVidPicDuration, "5");
            cmbiDurPicVidPicDur6 = AddItem(cmbDurPicVidPicDuration, "6");
            cmbiDurPicVidPicDur7 = AddItem(cmbDurPicVidPicDuration, "7");
            cmbiDurPicVidPicDur8 = AddItem(cmbDurPicVidPicDuration, "8");
            cmbiDurPicVidPicDur9 = AddItem(cmbDurPicVidPicDuration, "9");
            cmbiDurPicVidPicDur10 = AddItem(cmbDurPicVidPicDuration, "10");
            expDurPicVidDescDetail = AddRow(gridDurPicVid, new Expander());
            tbkDurPicVidDetailsVid = new TextBlock { TextWrapping = TextWrapping.Wrap };
            runDurPicVidDetailsVid = new Run();
            tbkDurPicVidDetailsVid.Inlines.Add(runDurPicVidDetailsVid);
            expDurPicVidDescDetail.Content = tbkDurPicVidDetailsVid;

            // The user-mode sub-grid adds a TimeSpinner above the combo; the other two modes have
            // labels there instead.
            gridDurUsr = AddRow(gridDuration, new Grid());
            tspDurUsrDescRightTotalDur1 = AddRow(gridDurUsr, new TimeSpinner());
            cmbDurUsrPicDuration = AddRow(gridDurUsr, new ComboBox());
            cmbiDurManualPicDurAuto = AddItem(cmbDurUsrPicDuration, "Auto");
            cmbiDurManualPicDur1 = AddItem(cmbDurUsrPicDuration, "1");
            cmbiDurManualPicDur2 = AddItem(cmbDurUsrPicDuration, "2");
            cmbiDurManualPicDur3 = AddItem(cmbDurUsrPicDuration, "3");
            cmbiDurManualPicDur4 = AddItem(cmbDurUsrPicDuration, "4");
            cmbiDurManualPicDur5 = AddItem(cmbDurUsrPicDuration, "5");
            cmbiDurManualPicDur6 = AddItem(cmbDurUsrPicDuration, "6");
            cmbiDurManualPicDur7 = AddItem(cmbDurUsrPicDuration, "7");
            cmbiDurManualPicDur8 = AddItem(cmbDurUsrPicDuration, "8");
            cmbiDurManualPicDur9 = AddItem(cmbDurUsrPicDuration, "9");
            cmbiDurManualPicDur10 = AddItem(cmbDurUsrPicDuration, "10");
            expDurUsrDescDetail = AddRow(gridDurUsr, new Expander());
            tbkDurUsrDetailsVid = new TextBlock { TextWrapping = TextWrapping.Wrap };
            runDurUsrDetailsVid1 = new Run();
            runDurUsrDetailsVid2 = new Run();
            tbkDurUsrDetailsVid.Inlines.Add(runDurUsrDetailsVid1);
            tbkDurUsrDetailsVid.Inlines.Add(runDurUsrDetailsVid2);
            expDurUsrDescDetail.Content = tbkDurUsrDetailsVid;
        }

        /// <summary>
        /// Builds the Title tab. The group box header is the include check box, and the settings
        /// and preview grid is its content. gridTitleSettings stacks three bordered group boxes
        /// (font and text, animation, background), and gridTitle adds the preview stack below them.
        /// Both preview play buttons share btnTitlePreview_Click.
        /// </summary>
        private void BuildTitleTab()
        {
            tabTitle = new TabItem { Header = "Title" };
            tabctrlPersonalize.Items.Add(tabTitle);
            grpboxIncludeTitle = new GroupBox();
            tabTitle.Content = grpboxIncludeTitle;
            // Placing the check box in the group box header keeps the include switch visible above
            // the settings it governs.
            chkTitleInclude = new CheckBox();
            grpboxIncludeTitle.Header = chkTitleInclude;
            gridTitle = new Grid();
            // gridTitle raises IsEnabledChanged whenever its enabled state flips, which lets the
            // dialog react to the whole title section being turned on or off.
            gridTitle.IsEnabledChanged += gridTitle_IsEnabledChanged;
            grpboxIncludeTitle.Content = gridTitle;

            gridTitleSettings = AddRow(gridTitle, new Grid());

            bdrTitleFont = AddRow(gridTitleSettings, new Border());
            grpboxTitleFont = new GroupBox();
            bdrTitleFont.Child = grpboxTitleFont;
            gridTitleFontAndText = new Grid();
            grpboxTitleFont.Content = gridTitleFontAndText;
            tbkTitleFontHiddenHelper = AddRow(gridTitleFontAndText, new TextBlock { Visibility = Visibility.Hidden });
            // AcceptsReturn lets Enter add new lines to the title text; the edited text is picked
            // up in txtTitle_LostFocus.
            txtTitle = AddRow(gridTitleFontAndText, new TextBox { AcceptsReturn = true });
            txtTitle.LostFocus += txtTitle_LostFocus;
            gridTitleFontSelection = AddRow(gridTitleFontAndText, new Grid());
            // The two font radio buttons sit in different parent grids (gridTitleFontSelection and
            // gridTitleFontType), so the shared GroupName "TitleFont" is what makes them
            // exclusive.
            rdoTitleFontDefault = AddRow(gridTitleFontSelection, new RadioButton { GroupName = "TitleFont" });
            // These radio buttons use Click, not Checked; Click is raised only by user input, so
            // setting IsChecked in code does not call these handlers.
            rdoTitleFontDefault.Click += rdoTitleFontDefault_Click;
            gridTitleFontType = AddRow(gridTitleFontSelection, new Grid());
            rdoTitleFontUsr = AddRow(gridTitleFontType, new RadioButton { GroupName = "TitleFont" });
            rdoTitleFontUsr.Click += rdoTitleFontUsr_Click;
            btnTitleFontUsr = AddRow(gridTitleFontType, new Button());
            btnTitleFontUsr.Click += btnTitleFontUsr_Click;

            bdrTitleAnim = AddRow(gridTitleSettings, new Border());
            grpboxTitleAnim = new GroupBox();
            bdrTitleAnim.Child = grpboxTitleAnim;
            cmbTitleAnima = new ComboBox();
            // The combo is filled from TextEffectNames in array order, so each item's index
            // matches its position there; for example, index 4 is "Typewriter".
            foreach (string sEffect in TextEffectNames)
                AddItem(cmbTitleAnima, sEffect);
            cmbTitleAnima.SelectionChanged += cmbTitleAnima_SelectionChanged;
            grpboxTitleAnim.Content = cmbTitleAnima;

            bdrTitleBg = AddRow(gridTitleSettings, new Border());
            grpboxTitleBg = new GroupBox();
            bdrTitleBg.Child = grpboxTitleBg;
            gridTitleBGSelection = new Grid();
            grpboxTitleBg.Content = gridTitleBGSelection;
            // The three background radio buttons have no GroupName but share gridTitleBGSelection,
            // so WPF groups them by parent. The color and image buttons are rows between them in
            // the same grid.
            rdoTitleBGDefault = AddRow(gridTitleBGSelection, new RadioButton());
            rdoTitleBGDefault.Click += rdoTitleBGDefault_Click;
            rdoTitleBGColor = AddRow(gridTitleBGSelection, new RadioButton());
            rdoTitleBGColor.Click += rdoTitleBGColor_Click;
            btnTitleBGColor = AddRow(gridTitleBGSelection, new Button());
            btnTitleBGColor.Click += btnTitleBGColor_Click;
            rdoTitleBGImage = AddRow(gridTitleBGSelection, new RadioButton());
            rdoTitleBGImage.Click += rdoTitleBGImage_Click;
            btnTitleBGImage = AddRow(gridTitleBGSelection, new Button());
            btnTitleBGImage.Click += btnTitleBGImage_Click;

            // The preview stack holds the preview grid first and the basic play border second, so
            // the border appears below the preview.
            stkTitlePreview = AddRow(gridTitle, new StackPanel());
            gridTitlePreview = new Grid();
            stkTitlePreview.Children.Add(gridTitlePreview);
            // The host's Loaded is subscribed through a cast to FrameworkElement, which ties the
            // handler to the WPF Loaded routed event; Paint is subscribed on the host directly.
            ctrlhostTitlePreview = new ControlHost();
            ((FrameworkElement)ctrlhostTitlePreview).Loaded += ctrlhostTitlePreview_Loaded;
            ctrlhostTitlePreview.Paint += ctrlhostTitlePreview_Paint;
            gridTitlePreview.Children.Add(ctrlhostTitlePreview);
            // btnTitlePlayDefault is added to the same cell after the host, so it draws on top of
            // the preview surface.
            btnTitlePlayDefault = new Button();
            btnTitlePlayDefault.Click += btnTitlePreview_Click;
            gridTitlePreview.Children.Add(btnTitlePlayDefault);
            bdrTitlePlayBasic = new Border();
            stkTitlePreview.Children.Add(bdrTitlePlayBasic);
            // This button is a local only; pathPlayTitle is its content, and it is wired to the
            // same handler as btnTitlePlayDefault.
            Button btnTitlePlayBasic = new Button();
            btnTitlePlayBasic.Click += btnTitlePreview_Click;
            bdrTitlePlayBasic.Child = btnTitlePlayBasic;
            pathPlayTitle = new Path();
            btnTitlePlayBasic.Content = pathPlayTitle;
        }

        /// <summary>
        /// Builds the Credits tab with the same structure and order as BuildTitleTab, using the
        /// credits fields and handlers. Both preview play buttons share btnCreditsPreview_Click.
        /// </summary>
        private void BuildCreditsTab()
        {
            tabCredits = new TabItem { Header = "Credits" };
            tabctrlPersonalize.Items.Add(tabCredits);
            grpboxIncludeCredits = new GroupBox();
            tabCredits.Content = grpboxIncludeCredits;
            chkCreditsInclude = new CheckBox();
            grpboxIncludeCredits.Header = chkCreditsInclude;
            gridCredits = new Grid();
            gridCredits.IsEnabledChanged += gridCredits_IsEnabledChanged;
            grpboxIncludeCredits.Content = gridCredits;

            gridCreditsSettings = AddRow(gridCredits, new Grid());

            bdrCreditsFont = AddRow(gridCreditsSettings, new Border());
            grpboxCreditsFont = new GroupBox();
            bdrCreditsFont.Child = grpboxCreditsFont;
            gridCreditsFontAndText = new Grid();
            grpboxCreditsFont.Content = gridCreditsFontAndText;
            tbkCreditsFontHiddenHelper = AddRow(gridCreditsFontAndText, new TextBlock { Visibility = Visibility.Hidden });
            txtCredits = AddRow(gridCreditsFontAndText, new TextBox { AcceptsReturn = true });
            txtCredits.LostFocus += txtCredits_LostFocus;
            gridCreditsFontSelection = AddRow(gridCreditsFontAndText, new Grid());
            // "CreditsFont" differs from "TitleFont" because a GroupName groups radio buttons
            // across the whole window; a shared name would let the title and credits font choices
            // uncheck each other.
            rdoCreditsFontDefault = AddRow(gridCreditsFontSelection, new RadioButton { GroupName = "CreditsFont" });
            rdoCreditsFontDefault.Click += rdoCreditsFontDefault_Click;
            gridCreditsFontType = AddRow(gridCreditsFontSelection, new Grid());
            rdoCreditsFontUsr = AddRow(gridCreditsFontType, new RadioButton { GroupName = "CreditsFont" });
            rdoCreditsFontUsr.Click += rdoCreditsFontUsr_Click;
            btnCreditsFontUsr = AddRow(gridCreditsFontType, new Button());
            btnCreditsFontUsr.Click += btnCreditsFontUsr_Click;

            bdrCreditsAnim = AddRow(gridCreditsSettings, new Border());
            grpboxCreditsAnim = new GroupBox();
            bdrCreditsAnim.Child = grpboxCreditsAnim;
            cmbCreditsAnima = new ComboBox();
            // Both animation combos use the same TextEffectNames list, so title and credits
            // effects share one index scheme.
            foreach (string sEffect in TextEffectNames)
                AddItem(cmbCreditsAnima, sEffect);
            cmbCreditsAnima.SelectionChanged += cmbCreditsAnima_SelectionChanged;
            grpboxCreditsAnim.Content = cmbCreditsAnima;

            bdrCreditsBg = AddRow(gridCreditsSettings, new Border());
            grpboxCreditsBg = new GroupBox();
            bdrCreditsBg.Child = grpboxCreditsBg;
            gridCreditsBGSelection = new Grid();
            grpboxCreditsBg.Content = gridCreditsBGSelection;
            rdoCreditsBGDefault = AddRow(gridCreditsBGSelection, new RadioButton());
            rdoCreditsBGDefault.Click += rdoCreditsBGDefault_Click;
            rdoCreditsBGColor = AddRow(gridCreditsBGSelection, new RadioButton());
            rdoCreditsBGColor.Click += rdoCreditsBGColor_Click;
            btnCreditsBGColor = AddRow(gridCreditsBGSelection, new Button());
            btnCreditsBGColor.Click += btnCreditsBGColor_Click;
            rdoCreditsBGImage = AddRow(gridCreditsBGSelection, new RadioButton());
            rdoCreditsBGImage.Click += rdoCreditsBGImage_Click;
            btnCreditsBGImage = AddRow(gridCreditsBGSelection, new Button());
            btnCreditsBGImage.Click += btnCreditsBGImage_Click;

            stkCreditsPreview = AddRow(gridCredits, new StackPanel());
            gridCreditsPreview = new Grid();
            stkCreditsPreview.Children.Add(gridCreditsPreview);
            // The same FrameworkElement cast as in the title tab subscribes the WPF Loaded event
            // of the credits preview host.
            ctrlhostCreditsPreview = new ControlHost();
            ((FrameworkElement)ctrlhostCreditsPreview).Loaded += ctrlhostCreditsPreview_Loaded;
            ctrlhostCreditsPreview.Paint += ctrlhostCreditsPreview_Paint;
            gridCreditsPreview.Children.Add(ctrlhostCreditsPreview);
            btnCreditsPlayDefault = new Button();
            btnCreditsPlayDefault.Click += btnCreditsPreview_Click;
            gridCreditsPreview.Children.Add(btnCreditsPlayDefault);
            bdrCreditsPlayBasic = new Border();
            stkCreditsPreview.Children.Add(bdrCreditsPlayBasic);
            Button btnCreditsPlayBasic = new Button();
            btnCreditsPlayBasic.Click += btnCreditsPreview_Click;
            bdrCreditsPlayBasic.Child = btnCreditsPlayBasic;
            pathPlayCredits = new Path();
            btnCreditsPlayBasic.Content = pathPlayCredits;
        }

        private void BuildWatermarkTab()
        {
            tabWatermark = new TabItem { Header = "Watermark" };
            tabctrlPersonalize.Items.Add(tabWatermark);
            gridWatermark = new Grid();
            tabWatermark.Content = gridWatermark;

            gridWatermarkPreview = AddRow(gridWatermark, new StackPanel());
            // The preview area is a fixed 240 units high; its width follows the layout.
            bodrWatermarkPreview = new Grid { Height = 240 };
            gridWatermarkPreview.Children.Add(bodrWatermarkPreview);

            // The logo cell is fixed at 64 by 64 and anchored to the top-left corner of the
            // preview grid.
            gridWatermarkImage = new Grid { Width = 64, Height = 64, HorizontalAlignment = HorizontalAlignment.Left, VerticalAlignment = VerticalAlignment.Top };
            // Preview events tunnel from the root down, so these handlers see mouse input before
            // the image and rectangle inside the cell do.
            gridWatermarkImage.PreviewMouseLeftButtonDown += gridWatermarkImage_PreviewMouseLeftButtonDown;
            gridWatermarkImage.PreviewMouseMove += gridWatermarkImage_PreviewMouseMove;
            gridWatermarkImage.PreviewMouseLeftButtonUp += gridWatermarkImage_PreviewMouseLeftButtonUp;
            bodrWatermarkPreview.Children.Add(gridWatermarkImage);
            imgWatermarkImage = new Image();
            gridWatermarkImage.Children.Add(imgWatermarkImage);
            rectWatermarkImage = new Rectangle();
            gridWatermarkImage.Children.Add(rectWatermarkImage);

            // The overlay is added after the logo cell to the same grid, so where they overlap it
            // draws on top and is hit-tested first.
            gridCopyrightOverlay = new Grid();
            gridCopyrightOverlay.PreviewMouseLeftButtonDown += gridCopyrightOverlay_PreviewMouseLeftButtonDown;
            gridCopyrightOverlay.PreviewMouseMove += gridCopyrightOverlay_PreviewMouseMove;
            gridCopyrightOverlay.PreviewMouseLeftButtonUp += gridCopyrightOverlay_PreviewMouseLeftButtonUp;
            bodrWatermarkPreview.Children.Add(gridCopyrightOverlay);
            // Inside the overlay, the background rectangle is drawn first, then the outline, then
            // the text on top.
            rectCopyrightOverlayBG = new Rectangle();
            gridCopyrightOverlay.Children.Add(rectCopyrightOverlayBG);
            rectCopyrightOverlayOutline = new Rectangle();
            gridCopyrightOverlay.Children.Add(rectCopyrightOverlayOutline);
            tbkCopyrightOverlay = new TextBlock();
            gridCopyrightOverlay.Children.Add(tbkCopyrightOverlay);

            // Added to the StackPanel after the preview grid, so the instruction label sits
            // directly under the preview.
            lblWatermarkInstruction = new Label();
            gridWatermarkPreview.Children.Add(lblWatermarkInstruction);

            gridWatermarkSettings = AddRow(gridWatermark, new Grid());
            bodrLogo = AddRow(gridWatermarkSettings, new Border());
            gridLogo = new Grid();
            bodrLogo.Child = gridLogo;
            btnSelectWatermarkImage = AddRow(gridLogo, new Button());
            btnSelectWatermarkImage.Click += btnSelectWatermarkImage_Click;
            btnRemoveWatermarkImage = AddRow(gridLogo, new Button());
            btnRemoveWatermarkImage.Click += btnRemoveWatermarkImage_Click;
            gridLogo1Trans = AddRow(gridLogo, new Grid());
            // Range 0 to 1, because Slider's default Maximum of 10 is replaced.
            sldrLogo1Trans = AddRow(gridLogo1Trans, new Slider { Maximum = 1 });

            grpboxCopyright = AddRow(gridWatermarkSettings, new GroupBox());
            chkCopyrightInclude = new CheckBox();
            grpboxCopyright.Header = chkCopyrightInclude;
            stackCopyright = new StackPanel();
            grpboxCopyright.Content = stackCopyright;
            stackCopyrightText = new StackPanel { Orientation = Orientation.Horizontal };
            stackCopyright.Children.Add(stackCopyrightText);
            txtCopyright = new HintedTextBox();
            stackCopyrightText.Children.Add(txtCopyright);
            btnCopyrightFont = new Button();
            btnCopyrightFont.Click += btnCopyrightFont_Click;
            stackCopyrightText.Children.Add(btnCopyrightFont);
            cmbCopyrightAnima = new ComboBox();
            cmbCopyrightAnima.SelectionChanged += cmbCopyrightAnima_SelectionChanged;
            stackCopyright.Children.Add(cmbCopyrightAnima);
            chkCopyrightBkgrd = new CheckBox();
            stackCopyright.Children.Add(chkCopyrightBkgrd);
            gridCopyrightBkgrd = new Grid();
            stackCopyright.Children.Add(gridCopyrightBkgrd);
            btnCopyrightBGColor = AddRow(gridCopyrightBkgrd, new Button());
            btnCopyrightBGColor.Click += btnCopyrightBGColor_Click;
            gridCopyrightBGTrans = AddRow(gridCopyrightBkgrd, new Grid());
            // The background opacity slider also runs from 0 to 1 and sits in its own grid under
            // btnCopyrightBGColor.
            sldrCopyrightBGTrans = AddRow(gridCopyrightBGTrans, new Slider { Maximum = 1 });
        }

        /// <summary>
        /// Builds the Settings tab: a group of four labelled radio pairs laid out on a two-column
        /// grid, then an audio mix group with four labelled volume sliders and a wrapping tip text.
        /// AddCell puts labels in column 0 and controls in column 1 of rows 0 to 3.
        /// </summary>
        private void BuildSettingsTab()
        {
            tabSettings = new TabItem { Header = "Settings" };
            tabctrlPersonalize.Items.Add(tabSettings);
            StackPanel stackSettings = new StackPanel();
            tabSettings.Content = stackSettings;

            grpboxMakingTalmedorSettings = new GroupBox();
            stackSettings.Children.Add(grpboxMakingTalmedorSettings);
            Grid gridMakingSettings = new Grid();
            // The first column is Auto and sizes to the widest label; the second keeps the default
            // star width and takes the rest of the space. AddCell never creates columns, so these
            // definitions must come first.
            gridMakingSettings.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridMakingSettings.ColumnDefinitions.Add(new ColumnDefinition());
            grpboxMakingTalmedorSettings.Content = gridMakingSettings;

            // Rows are created on demand: the row-0 call adds one row, and each later call adds
            // the next one, leaving four rows.
            lblPersonalizeSettingsMotionEffects = AddCell(gridMakingSettings, new Label(), 0, 0);
            lblPersonalizeSettingsZoomfit = AddCell(gridMakingSettings, new Label(), 1, 0);
            lblPersonalizeSettingsSlowFast = AddCell(gridMakingSettings, new Label(), 2, 0);
            lblPersonalizeSettingsAudioFade = AddCell(gridMakingSettings, new Label(), 3, 0);

            // Each radio pair goes into its own horizontal StackPanel in column 1; the GroupName,
            // not the panel, is what ties the two buttons together.
            StackPanel panelMotion = AddCell(gridMakingSettings, new StackPanel { Orientation = Orientation.Horizontal }, 0, 1);
            rdoPersonalSettingsMotion = new RadioButton { GroupName = "Motion" };
            panelMotion.Children.Add(rdoPersonalSettingsMotion);
            rdoPersonalSettingsMotionNon = new RadioButton { GroupName = "Motion" };
            panelMotion.Children.Add(rdoPersonalSettingsMotionNon);

            // In this pair the "Non" button comes first, while in the other three pairs it comes
            // second.
            panelPersonalizeSettingsZoomfit = AddCell(gridMakingSettings, new StackPanel { Orientation = Orientation.Horizontal }, 1, 1);
            rdoPersonalSettingsZoomfitNon = new RadioButton { GroupName = "Zoomfit" };
            panelPersonalizeSettingsZoomfit.Children.Add(rdoPersonalSettingsZoomfitNon);
            rdoPersonalSettingsZoomfit = new RadioButton { GroupName = "Zoomfit" };
            panelPersonalizeSettingsZoomfit.Children.Add(rdoPersonalSettingsZoomfit);

            StackPanel panelSlowFast = AddCell(gridMakingSettings, new StackPanel { Orientation = Orientation.Horizontal }, 2, 1);
            rdoPersonalSettingsSlowFast = new RadioButton { GroupName = "SlowFast" };
            panelSlowFast.Children.Add(rdoPersonalSettingsSlowFast);
            rdoPersonalSettingsSlowFastNon = new RadioButton { GroupName = "SlowFast" };
            panelSlowFast.Children.Add(rdoPersonalSettingsSlowFastNon);

            StackPanel panelAudioFade = AddCell(gridMakingSettings, new StackPanel { Orientation = Orientation.Horizontal }, 3, 1);
            rdoPersonalSettingsAudioFade = new RadioButton { GroupName = "AudioFade" };
            panelAudioFade.Children.Add(rdoPersonalSettingsAudioFade);
            rdoPersonalSettingsAudioFadeNon = new RadioButton { GroupName = "AudioFade" };
            panelAudioFade.Children.Add(rdoPersonalSettingsAudioFadeNon);

            grpboxAudioMixSettings = new GroupBox();
            stackSettings.Children.Add(grpboxAudioMixSettings);
            StackPanel stackAudioMix = new StackPanel();
            grpboxAudioMixSettings.Content = stackAudioMix;
            gridVolumeSliders = new Grid();
            gridVolumeSliders.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            gridVolumeSliders.ColumnDefinitions.Add(new ColumnDefinition());
            stackAudioMix.Children.Add(gridVolumeSliders);

            lblMusicVolume = AddCell(gridVolumeSliders, new Label(), 0, 0);
            lblSoundTrackVolume = AddCell(gridVolumeSliders, new Label(), 1, 0);
            lblVoiceOverVolume = AddCell(gridVolumeSliders, new Label(), 2, 0);
            lblStyleSoundEffectsVolume = AddCell(gridVolumeSliders, new Label(), 3, 0);

            // Each volume slider sits in the same row as its label; those rows already exist, so
            // AddCell adds none here.
            sldrMusicVolume = AddCell(gridVolumeSliders, new Slider { Maximum = 1 }, 0, 1);
            sldrMusicVolume.ValueChanged += sldrMusicVolume_ValueChanged;
            sldrSoundTrackVolume = AddCell(gridVolumeSliders, new Slider { Maximum = 1 }, 1, 1);
            sldrSoundTrackVolume.ValueChanged += sldrSoundTrackVolume_ValueChanged;
            sldrVoiceOverVolume = AddCell(gridVolumeSliders, new Slider { Maximum = 1 }, 2, 1);
            sldrVoiceOverVolume.ValueChanged += sldrVoiceOverVolume_ValueChanged;
            sldrStyleSoundEffectsVolume = AddCell(gridVolumeSliders, new Slider { Maximum = 1 }, 3, 1);
            sldrStyleSoundEffectsVolume.ValueChanged += sldrStyleSoundEffectsVolume_ValueChanged;

            // The tip goes under the slider grid in the audio mix stack and wraps to the group
            // width.
            tbkSFXTip = new TextBlock { TextWrapping = TextWrapping.Wrap };
            stackAudioMix.Children.Add(tbkSFXTip);
        }

        /// <summary>
        /// Builds the Voice-over tab as rows in order: instruction label, preview, transport
        /// controls, timeline slider with its remove popup, duration label and audio mix group box.
        /// Controls in the transport row appear left to right in the order they are added.
        /// </summary>
        private void BuildVoiceOverTab()
        {
            tabVoiceOver = new TabItem { Header = "Voice-over" };
            tabctrlPersonalize.Items.Add(tabVoiceOver);
            gridVoiceOver = new Grid();
            tabVoiceOver.Content = gridVoiceOver;

            lblVoiceOverInstruction = AddRow(gridVoiceOver, new Label());

            gridVoiceOverPreview = AddRow(gridVoiceOver, new Grid());
            // The preview border and tbkVOWarning share gridVoiceOverPreview with no row set, so
            // both fill cell 0 and the warning text draws over the preview.
            Border = new Border();
            gridVoiceOverPreview.Children.Add(Border);
            ctrlhostVoiceOverPreview = new ControlHost();
            ctrlhostVoiceOverPreview.Paint += ctrlhostVoiceOverPreview_Paint;
            Border.Child = ctrlhostVoiceOverPreview;
            tbkVOWarning = new TextBlock { TextWrapping = TextWrapping.Wrap };
            gridVoiceOverPreview.Children.Add(tbkVOWarning);

            stackControlBtnsVO = AddRow(gridVoiceOver, new StackPanel { Orientation = Orientation.Horizontal });
            // The record button's content is a horizontal stack holding an icon grid and the label
            // tbkRecord; IsEnabledChanged lets the dialog restyle it when it is enabled or
            // disabled.
            btnRecord = new Button();
            btnRecord.Click += btnRecord_Click;
            btnRecord.IsEnabledChanged += btnRecord_IsEnabledChanged;
            stackControlBtnsVO.Children.Add(btnRecord);
            StackPanel stackRecord = new StackPanel { Orientation = Orientation.Horizontal };
            btnRecord.Content = stackRecord;
            // The start ellipse and the stop path share one grid cell, so the two icons draw on
            // top of each other.
            Grid gridRecordIcon = new Grid();
            stackRecord.Children.Add(gridRecordIcon);
            ellipseStartRecord = new Ellipse();
            gridRecordIcon.Children.Add(ellipseStartRecord);
            rectStopRecord = new Path();
            gridRecordIcon.Children.Add(rectStopRecord);
            tbkRecord = new TextBlock();
            stackRecord.Children.Add(tbkRecord);

            // Left to right after Record: back, forward, undo, redo, the meter label and bar,
            // play, mute and the volume slider.
            btnVoiceOverBack = new Button();
            btnVoiceOverBack.Click += btnVoiceOverBack_Click;
            stackControlBtnsVO.Children.Add(btnVoiceOverBack);
            btnVoiceOverForward = new Button();
            btnVoiceOverForward.Click += btnVoiceOverForward_Click;
            stackControlBtnsVO.Children.Add(btnVoiceOverForward);
            btnVoiceOverUndo = new Button();
            btnVoiceOverUndo.Click += btnVoiceOverUndo_Click;
            stackControlBtnsVO.Children.Add(btnVoiceOverUndo);
            btnVoiceOverRedo = new Button();
            btnVoiceOverRedo.Click += btnVoiceOverRedo_Click;
            stackControlBtnsVO.Children.Add(btnVoiceOverRedo);
            lblVolumeMeter = new TextBlock();
            stackControlBtnsVO.Children.Add(lblVolumeMeter);
            prgbarVOAudioMeter = new ProgressBar();
            stackControlBtnsVO.Children.Add(prgbarVOAudioMeter);
            btnVoiceOverPlay = new Button();
            btnVoiceOverPlay.Click += btnVoiceOverPlay_Click;
            stackControlBtnsVO.Children.Add(btnVoiceOverPlay);
            pathVoiceOverPlay = new Path();
            btnVoiceOverPlay.Content = pathVoiceOverPlay;
            btnMainTransportMuteAudio = new Button();
            btnMainTransportMuteAudio.Click += btnMainTransportMuteAudio_Click;
            stackControlBtnsVO.Children.Add(btnMainTransportMuteAudio);
            iconVolumeControl = new Border();
            btnMainTransportMuteAudio.Content = iconVolumeControl;
            // Range 0 to 1; besides ValueChanged, press and release are caught through
            // PreviewMouseDown and PreviewMouseUp so a drag can be told apart from a plain value
            // change.
            sldrVolumeControl = new Slider { Maximum = 1 };
            sldrVolumeControl.ValueChanged += sldrVolumeControl_ValueChanged;
            sldrVolumeControl.PreviewMouseDown += sldrVolumeControl_PreviewMouseDown;
            sldrVolumeControl.PreviewMouseUp += sldrVolumeControl_PreviewMouseUp;
            stackControlBtnsVO.Children.Add(sldrVolumeControl);

            gridSldrVoiceOver = AddRow(gridVoiceOver, new Grid());
            // ValueChanged and PreviewMouseUp are subscribed through casts to RangeBase and
            // UIElement, which ties them to those base-class events; ThumbLostCaptured and
            // TrackGridLoaded are events of the slider type itself.
            sldrVoiceOver = new MagicMomentSlider();
            ((RangeBase)sldrVoiceOver).ValueChanged += sldrVoiceOver_ValueChanged;
            sldrVoiceOver.ThumbLostCaptured += sldrVoiceOver_ThumbLostCaptured;
            sldrVoiceOver.TrackGridLoaded += sldrVoiceOver_TrackGridLoaded;
            ((UIElement)sldrVoiceOver).PreviewMouseUp += sldrVoiceOver_PreviewMouseUp;
            gridSldrVoiceOver.Children.Add(sldrVoiceOver);
            // The popup is a child of the same grid as the slider; its content opens in its own
            // layer, so it takes no space in the row.
            popupRemoveVoiceOver = new Popup();
            gridSldrVoiceOver.Children.Add(popupRemoveVoiceOver);
            bdrRemoveVoiceOver = new Border();
            popupRemoveVoiceOver.Child = bdrRemoveVoiceOver;
            btnRemoveVoiceOver = new Button();
            btnRemoveVoiceOver.Click += btnRemoveVoiceOver_Click;
            bdrRemoveVoiceOver.Child = btnRemoveVoiceOver;

            // The duration label and the audio mix group box take the last two rows of the tab.
            lblVODuration = AddRow(gridVoiceOver, new Label());
            grpboxAudioMixVO = AddRow(gridVoiceOver, new GroupBox());
        }

        /// <summary>
        /// Appends an Auto-height row to the grid and puts the element in it, so consecutive calls
        /// stack elements top to bottom in call order. The element is returned typed so the caller
        /// can create, place and assign a field in one expression.
        /// </summary>
        private static T AddRow<T>(Grid grid, T element) where T : UIElement
        {
            grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            // The new row is the last one, at index Count - 1; for example, on an empty grid Count
            // becomes 1 and the element goes in row 0.
            Grid.SetRow(element, grid.RowDefinitions.Count - 1);
            grid.Children.Add(element);
            return element;
        }

        /// <summary>
        /// Places the element at an explicit row and column and adds Auto rows only as far as
        /// needed. Trace: on a grid with no rows, a call with row 3 adds rows until Count is 4, and
        /// a later call with row 1 adds none. Columns are not created here, so the caller must
        /// define them first.
        /// </summary>
        private static T AddCell<T>(Grid grid, T element, int row, int column) where T : UIElement
        {
            // The loop runs while Count is at most row, so afterwards the index row exists; if the
            // row already exists, nothing is added.
            while (grid.RowDefinitions.Count <= row)
            {
                grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            }
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            grid.Children.Add(element);
            return element;
        }

        /// <summary>
        /// Wraps the content in a ComboBoxItem and appends it, so the item's index is its position
        /// in call order. The item is returned so a caller can keep it in a field.
        /// </summary>
        private static ComboBoxItem AddItem(ComboBox comboBox, object content)
        {
            ComboBoxItem item = new ComboBoxItem { Content = content };
            comboBox.Items.Add(item);
            return item;
        }
    }
}
