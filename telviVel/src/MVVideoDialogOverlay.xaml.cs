/*
 * Positions a text caption and two status icons over a video dialog, and lets the user drag the
 * caption. Caption colour, font string and position fractions live in plain fields set through the
 * properties. SetImageCaptionPropertiesToUI applies them to the controls, and
 * GetImageCaptionPropertiesFromUI reads the dragged position back into fractions of the window
 * size. The three preview mouse handlers share the drag-start fields: a press records them, a move
 * shifts the margin, and a release raises RelocateDone.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace telviVel
{
    /// <summary>
    /// Interaction logic for MVVideoDialogOverlay.xaml
    /// </summary>
    public partial class MVVideoDialogOverlay : Window
    {
        /// <summary>
        /// Fallback font string that SetImageCaptionPropertiesToUI switches to when parsing
        /// _captionLogFont throws.
        /// </summary>
        private const String DEFAULT_CAPTION_LOGFONT = "-29,0,0,0,400,0,0,0,0,3,2,1,34,Arial";
        #region Internal data


        private bool _isMagicMomentsIconShown = true;

        /// <summary>
        /// Set by a left press while the caption is movable, and cleared by release or
        /// double-click. The move handler acts only while it is true.
        /// </summary>
        private bool _isStartDragCaption = false;
        /// <summary>
        /// Mouse position relative to this window at the press. Each move measures its offset from
        /// this point.
        /// </summary>
        private Point _startDragCaptionPoint;
        /// <summary>
        /// The caption's top margin at the press, despite the name. Move adds the vertical mouse
        /// offset to it.
        /// </summary>
        private double _startDragHeight = 0;
        /// <summary>
        /// The caption's left margin at the press, despite the name. Move adds the horizontal mouse
        /// offset to it.
        /// </summary>
        private double _startDragWidth = 0;

        private uint _captionColor = 0;
        private String _captionLogFont = "";
        /// <summary>
        /// Fraction of the window's ActualWidth, not pixels. For example, 0.25 on an 800-wide
        /// window puts the caption's left margin at 200.
        /// </summary>
        private double _captionOffsetX;
        private double _captionOffsetY;
        private double _captionWidth;
        private double _captionHeight;
        private uint _captionAlign;
        private bool _isCaptionMovable = false;
        private bool _isCaptionShown = false;

        #endregion

        public static readonly RoutedEvent RelocateDoneEvent =
            EventManager.RegisterRoutedEvent("RelocateDone", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MVVideoDialogOverlay));

        public event RoutedEventHandler RelocateDone
        {
            add { AddHandler(RelocateDoneEvent, value); }
            remove { RemoveHandler(RelocateDoneEvent, value); }
        }

        protected virtual void OnRelocateDone(RoutedEventArgs args)
        {
            RaiseEvent(args);
        }

        public uint CaptionColor
        {
            get { return _captionColor; }
            set { _captionColor = value; }
        }

        public String CaptionLogFont
        {
            get { return _captionLogFont; }
            set { _captionLogFont = value; }
        }

        public double CaptionOffsetX
        {
            get { return _captionOffsetX; }
            set { _captionOffsetX = value; }
        }

        public double CaptionOffsetY
        {
            get { return _captionOffsetY; }
            set { _captionOffsetY = value; }
        }

        public double CaptionWidth
        {
            get { return _captionWidth; }
            set { _captionWidth = value; }
        }

        public double CaptionHeight
        {
            get { return _captionHeight; }
            set { _captionHeight = value; }
        }

        public uint CaptionAlign
        {
            get { return _captionAlign; }
            set { _captionAlign = value; }
        }

        public bool IsCaptionMovable
        {
            get { return _isCaptionMovable; }
            set {
                // Before the grid is loaded only the field is stored, so the cursor is not updated
                // then.
                if (gridVidCaption.IsLoaded)
                {
                    if (value)
                    {
                        this.gridVidCaption.Cursor = Cursors.SizeAll;
                    }
                    else
                    {
                        this.gridVidCaption.Cursor = Cursors.Arrow;
                    }
                }
                _isCaptionMovable = value;
            }
        }

        public bool IsCaptionShown
        {
            get { return _isCaptionShown; }
            set {

                // hide / show logic of caption
                if (tbkVidCaption.IsLoaded)
                {
                    if (value)
                    {
                        tbkVidCaption.Visibility = Visibility.Visible;
                    }
                    else
                    {
                        tbkVidCaption.Visibility = Visibility.Hidden;
                    }
                }
                _isCaptionShown = value;
            }
        }

        public bool IsMagicMomentsIconShown
        {
            get {
                return _isMagicMomentsIconShown; 
            }
            set {
                _isMagicMomentsIconShown = value;
            }
        }

        /// <summary>
        /// Replaced in the constructor by the main window's AspectRatio. The scale code compares it
        /// against 16:9.
        /// </summary>
        private double _outputAspectRatio = 4.0 / 3.0;

        public MVVideoDialogOverlay()
        {
            InitializeComponent();

            // Casts the application's main window to MVMain, so a main window of another type
            // makes the cast throw.
            MVMain mainWindow = (MVMain)Application.Current.MainWindow;
            _outputAspectRatio = mainWindow.AspectRatio;
        }

        public void SetImageCaptionPropertiesToUI()
        {
            // Brush built from the packed colour value and passed in with the font string.
            SolidColorBrush brush = new SolidColorBrush(Toolbox.Utils.GetColorFromHex(_captionColor));

            // A font string that fails to parse is logged and replaced with the default, so the
            // caption always receives some font.
            try
            {
                Toolbox.LOGFONT.SetFontFromLogFontString(_captionLogFont, brush, tbkVidCaption);
            }
            catch (Exception exc)
            {
                Toolbox.Utils.MVLOG("Exception caught at loading logfont!" + "\n\n" + "Details:" + "\n" + exc.Message + " logfont=" + this._captionLogFont);
                _captionLogFont = DEFAULT_CAPTION_LOGFONT;
                Toolbox.LOGFONT.SetFontFromLogFontString(_captionLogFont, brush, tbkVidCaption);
            }

            // Scales the font by window height over 349.2. For example, an ActualHeight of 698.4
            // gives 2 and doubles the size. Both branches produce the same factor.
            double scaleFactor = (this.ActualHeight / 349.2);
            if (_outputAspectRatio == 16.0 / 9.0)
            {
                scaleFactor = this.ActualHeight / 349.2;
            }
            // Multiplies the size the text block holds at this point, after the font string has
            // been applied.
            tbkVidCaption.FontSize = tbkVidCaption.FontSize * scaleFactor;

            // Converts the stored fractions to pixels, the reverse of
            // GetImageCaptionPropertiesFromUI.
            double offsetX = _captionOffsetX * this.ActualWidth;
            double offsetY = _captionOffsetY * this.ActualHeight;

            gridVidCaption.Margin = new Thickness(offsetX, offsetY, 0, 0);

            MVMain mainWindow = (MVMain)Application.Current.MainWindow;
            // Also copies colour and font to the main window, including the default font if the
            // fallback was used.
            mainWindow._globalCaptionColor = _captionColor;
            mainWindow._globalCaptionLogFont = _captionLogFont;
        }


        /// <summary>
        /// Needs a laid-out window, since it divides by ActualWidth and ActualHeight. For example,
        /// a left margin of 200 on a width of 800 stores 0.25.
        /// </summary>
        public void GetImageCaptionPropertiesFromUI()
        {
            _captionOffsetX = gridVidCaption.Margin.Left / this.ActualWidth;
            _captionOffsetY = gridVidCaption.Margin.Top / this.ActualHeight;
            _captionWidth = gridVidCaption.ActualWidth / this.ActualWidth;
            _captionHeight = gridVidCaption.ActualHeight / this.ActualHeight;
        }

        public void ShowMagicMomentIcon(Toolbox.MagicMomentBarType type)
        {
            // set ui icon panel
            if (!_isMagicMomentsIconShown)
            {
                this.gridIncludeIcon.Visibility = Visibility.Hidden;
                this.gridExcludeIcon.Visibility = Visibility.Hidden;
                return;
            }

            switch (type)
            {
                // EXCLUDE shows the include icon, and EXCLUDEALL shows the exclude icon. Every
                // other type hides both.
                case Toolbox.MagicMomentBarType.mmbtEXCLUDE:
                    this.gridIncludeIcon.Visibility = Visibility.Visible;
                    this.gridExcludeIcon.Visibility = Visibility.Hidden;
                    break;
                case Toolbox.MagicMomentBarType.mmbtEXCLUDEALL:
                    this.gridIncludeIcon.Visibility = Visibility.Hidden;
                    this.gridExcludeIcon.Visibility = Visibility.Visible;
                    break;
                case Toolbox.MagicMomentBarType.mmbtDIRECTOR:
                    this.gridIncludeIcon.Visibility = Visibility.Hidden;
                    this.gridExcludeIcon.Visibility = Visibility.Hidden;
                    break;
                default:
                    this.gridIncludeIcon.Visibility = Visibility.Hidden;
                    this.gridExcludeIcon.Visibility = Visibility.Hidden;
                    break;
            }
        }

        private void gridVidCaption_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Pauses the owner's preview and captures the mouse to the caption grid, so moves and
            // the release still reach it outside the grid. Owner must be an MVVideoDialog.
            if (_isCaptionMovable)
            {
                (this.Owner as MVVideoDialog).PausePreview();
                this._isStartDragCaption = true;
                this._startDragCaptionPoint = System.Windows.Input.Mouse.GetPosition(this);
                this._startDragHeight = gridVidCaption.Margin.Top;
                this._startDragWidth = gridVidCaption.Margin.Left;
                System.Windows.Input.Mouse.Capture(gridVidCaption);
            }

            // A double-click cancels any drag just started and releases capture before the font
            // dialog opens.
            if (e.ClickCount == 2)
            {
                this._isStartDragCaption = false;
                System.Windows.Input.Mouse.Capture(null);
                (this.Owner as MVVideoDialog).OpenFontDialog();
            }
        }

        private void gridVidCaption_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            // Also requires the left button to be pressed now, so a move after a missed release
            // does not shift the caption.
            if (_isCaptionMovable && _isStartDragCaption && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Point currentMousePosition = Mouse.GetPosition(this);

                double movedX = _startDragCaptionPoint.X - currentMousePosition.X;
                // The new margin is the start margin plus the mouse offset. For example, a start
                // of 100 with the mouse moved 30 right gives 130.
                double changedMarginLeft = _startDragWidth - movedX;
                double maxMarginLeft = this.ActualWidth - gridVidCaption.ActualWidth;
                double movedY = _startDragCaptionPoint.Y - currentMousePosition.Y;
                double changedMarginTop = _startDragHeight - movedY;
                double maxMarginTop = this.ActualHeight - gridVidCaption.ActualHeight;
                // Clamps each margin to between 0 and the window size minus the caption size. For
                // example, 130 with a maximum of 120 becomes 120.
                gridVidCaption.Margin = new Thickness(
                    changedMarginLeft < 0 ? 0 : changedMarginLeft > maxMarginLeft ? maxMarginLeft : changedMarginLeft,
                    changedMarginTop < 0 ? 0 : changedMarginTop > maxMarginTop ? maxMarginTop : changedMarginTop, 0, 0);
            }
        }

        private void gridVidCaption_PreviewMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // RelocateDone is raised only when a drag was started. Capture is released on every
            // release.
            if (_isCaptionMovable && _isStartDragCaption)
            {
                this._isStartDragCaption = false;
                RoutedEventArgs args = new RoutedEventArgs(RelocateDoneEvent, this);
                OnRelocateDone(args);
            }
            System.Windows.Input.Mouse.Capture(null);
        }
    }
}
