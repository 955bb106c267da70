/*
 * Provides stand-alone WPF controls: a progress overlay with a cancel flag, a number box clamped
 * to a range, a DVD menu-entry preview that loads its pictures from disk, a base class for
 * settings panels, a list box of thumbnails, and a host for a native child window. The types do
 * not call one another and share no state. Each one builds its visual tree in code in its
 * constructor, and its properties write straight through to those inner elements. ControlHost's
 * Handler is valid only between the framework's calls to BuildWindowCore and DestroyWindowCore;
 * outside that span it is zero, and its painting methods then do nothing.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace Toolbox
{
    /// <summary>
    /// A box with a label, a progress bar (0 to 1) and a cancel button (named btnCancel), over a
    /// transparent layer that blocks the mouse for whatever it covers. Cancel only sets IsCancelled.
    /// </summary>
    public class BlockingProgressBar : UserControl
    {
        /// <summary>
        /// MaxWidth makes a long label wrap instead of widening the box.
        /// </summary>
        private readonly TextBlock tbkLabel = new TextBlock { TextWrapping = TextWrapping.Wrap, MaxWidth = 360, Margin = new Thickness(0, 0, 0, 8) };
        /// <summary>
        /// The bar runs from 0 to 1, so callers pass a fraction, not a percentage.
        /// </summary>
        private readonly ProgressBar prgBar = new ProgressBar { Minimum = 0, Maximum = 1, Width = 300, Height = 16 };
        private readonly Button btnCancel = new Button { Content = "Cancel", MinWidth = 80, Margin = new Thickness(0, 10, 0, 0), HorizontalAlignment = HorizontalAlignment.Center };
        private readonly Border bdrDialog = new Border { Padding = new Thickness(15), HorizontalAlignment = HorizontalAlignment.Center, VerticalAlignment = VerticalAlignment.Center };

        public BlockingProgressBar()
        {
            // Nothing in this class sets the flag back to false, so a caller that reuses the
            // control must clear IsCancelled itself before the next run.
            btnCancel.Click += (s, e) => IsCancelled = true;
            StackPanel panel = new StackPanel();
            panel.Children.Add(tbkLabel);
            panel.Children.Add(prgBar);
            panel.Children.Add(btnCancel);
            bdrDialog.Child = panel;
            // A resource reference lets the box follow the system control colour if that colour
            // changes while the control is shown.
            bdrDialog.SetResourceReference(Border.BackgroundProperty, SystemColors.ControlBrushKey);
            // A Transparent brush, unlike a null background, is hit-tested, so this full-size
            // layer catches mouse clicks meant for whatever lies under the control.
            Grid layer = new Grid { Background = Brushes.Transparent };
            layer.Children.Add(bdrDialog);
            Content = layer;

            // The control gets its own name scope so that FindName("btnCancel") on this control
            // returns the button, even though the button is created in code and not in markup.
            NameScope.SetNameScope(this, new NameScope());
            RegisterName("btnCancel", btnCancel);
        }

        public bool IsCancelled { get; set; }

        /// <summary>Margin of the box; with a top margin the box sits at the top instead of the middle.</summary>
        public Thickness DialogMargin
        {
            get { return bdrDialog.Margin; }
            set
            {
                bdrDialog.Margin = value;
                // For example, Thickness(0, 40, 0, 0) puts the box 40 units below the top edge,
                // while Thickness(0) keeps it centred vertically.
                bdrDialog.VerticalAlignment = (value.Top > 0) ? VerticalAlignment.Top : VerticalAlignment.Center;
            }
        }

        public void SetProgressLabel(string sLabel)
        {
            tbkLabel.Text = sLabel;
        }

        public string GetProgressLabel()
        {
            return tbkLabel.Text;
        }

        /// <summary>dValue runs from 0 to 1.</summary>
        public void SetProgressBarValue(double dValue)
        {
            // Out-of-range input is clamped, not rejected: 1.3 shows as a full bar and -0.2 as an
            // empty one.
            prgBar.Value = Math.Max(0, Math.Min(1, dValue));
        }

        public double GetProgressBarValue()
        {
            return prgBar.Value;
        }

        public void SetProgressBarIndeterminate(bool bIndeterminate)
        {
            // While the bar is indeterminate, its Value is kept but not drawn.
            prgBar.IsIndeterminate = bIndeterminate;
        }

        public void EnableCancelBtn(bool bEnable)
        {
            btnCancel.IsEnabled = bEnable;
        }
    }

    /// <summary>A text box.</summary>
    public class HintedTextBox : TextBox
    {
    }

    /// <summary>A whole number with up and down buttons (1 to 99).</summary>
    public class Spinner : UserControl
    {
        /// <summary>
        /// The default of 1 matches the text box's starting text. Property changes are copied into
        /// the text box, and the coerce callback clamps every value set to the current
        /// Minimum..Maximum range before it is stored.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(int), typeof(Spinner),
            new FrameworkPropertyMetadata(1, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((Spinner)d).txtValue.Text = e.NewValue.ToString(),
                (d, v) => Math.Max(((Spinner)d).Minimum, Math.Min(((Spinner)d).Maximum, (int)v))));

        private readonly TextBox txtValue = new TextBox { Width = 40, Text = "1", VerticalContentAlignment = VerticalAlignment.Center };

        public Spinner()
        {
            RepeatButton btnUp = new RepeatButton { Content = "\u25B2", FontSize = 6, Width = 16 };
            RepeatButton btnDown = new RepeatButton { Content = "\u25BC", FontSize = 6, Width = 16 };
            // At the limits the click has no visible effect: with Value 99, Value++ asks for 100,
            // which is coerced back to 99, so nothing changes.
            btnUp.Click += (s, e) => Value++;
            btnDown.Click += (s, e) => Value--;
            // Typed text reaches Value only when the box loses focus. Text that is not a number is
            // dropped.
            txtValue.LostFocus += (s, e) =>
            {
                int n;
                if (int.TryParse(txtValue.Text, out n))
                    Value = n;
                // This line is needed because, when coercion leaves Value unchanged, the changed
                // callback does not run. For example, with Value 99, typing "150" gives 150, which
                // is coerced to 99, so the text would otherwise still read "150".
                txtValue.Text = Value.ToString();
            };
            StackPanel arrows = new StackPanel();
            arrows.Children.Add(btnUp);
            arrows.Children.Add(btnDown);
            StackPanel panel = new StackPanel { Orientation = Orientation.Horizontal };
            panel.Children.Add(txtValue);
            panel.Children.Add(arrows);
            Content = panel;
        }

        /// <summary>
        /// Changing Minimum or Maximum does not re-coerce the current Value; the new limits apply
        /// only from the next time Value is set.
        /// </summary>
        public int Minimum { get; set; } = 1;
        public int Maximum { get; set; } = 99;

        public int Value
        {
            get { return (int)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }
    }

    /// <summary>
    /// One menu entry of a DVD theme preview: a thumbnail (ThumbPath) inside a frame picture
    /// (FramePreviewPath), with a label under it. A path to no file shows nothing.
    /// </summary>
    public class DVDThemeFrame : UserControl
    {
        /// <summary>
        /// The changed callback copies the new value into the label; the empty-string default
        /// leaves the label blank.
        /// </summary>
        public static readonly DependencyProperty LabelTextProperty = DependencyProperty.Register("LabelText", typeof(string), typeof(DVDThemeFrame),
            new PropertyMetadata("", (d, e) => ((DVDThemeFrame)d).tbkLabel.Text = (string)e.NewValue));

        private readonly Grid gridFrame = new Grid();
        private readonly Border bdrThumb = new Border();
        private readonly Image imgThumb = new Image { Stretch = Stretch.Fill };
        private readonly Image imgFrame = new Image { Stretch = Stretch.Fill };
        private readonly TextBlock tbkLabel = new TextBlock { HorizontalAlignment = HorizontalAlignment.Center, TextWrapping = TextWrapping.NoWrap };
        private string _thumbPath;
        private string _framePreviewPath;

        public DVDThemeFrame()
        {
            bdrThumb.Child = imgThumb;
            // The thumbnail is added first and the frame picture second, so the frame is drawn
            // over the thumbnail. FrameBorder then moves the thumbnail in from the frame's edges.
            gridFrame.Children.Add(bdrThumb);
            gridFrame.Children.Add(imgFrame);
            StackPanel panel = new StackPanel();
            panel.Children.Add(gridFrame);
            panel.Children.Add(tbkLabel);
            Content = panel;
        }

        public string LabelText
        {
            get { return (string)GetValue(LabelTextProperty); }
            set { SetValue(LabelTextProperty, value); }
        }

        public string ThumbPath
        {
            get { return _thumbPath; }
            // The picture is reloaded from disk on every set. A missing or unreadable file leaves
            // the image empty, and the path is still stored.
            set { _thumbPath = value; imgThumb.Source = LoadImage(value); }
        }

        public string FramePreviewPath
        {
            get { return _framePreviewPath; }
            set { _framePreviewPath = value; imgFrame.Source = LoadImage(value); }
        }

        public double FrameHeight
        {
            get { return gridFrame.Height; }
            set { gridFrame.Height = value; }
        }

        public double FrameWidth
        {
            get { return gridFrame.Width; }
            set { gridFrame.Width = value; }
        }

        /// <summary>Space between the frame picture's edge and the thumbnail inside it.</summary>
        public Thickness FrameBorder
        {
            get { return bdrThumb.Margin; }
            set { bdrThumb.Margin = value; }
        }

        public FontFamily LabelTextFont
        {
            get { return tbkLabel.FontFamily; }
            set { tbkLabel.FontFamily = value; }
        }

        public double LabelTextSize
        {
            get { return tbkLabel.FontSize; }
            set { tbkLabel.FontSize = value; }
        }

        public FontStyle LabelTextStyle
        {
            get { return tbkLabel.FontStyle; }
            set { tbkLabel.FontStyle = value; }
        }

        public FontWeight LabelTextFontWeight
        {
            get { return tbkLabel.FontWeight; }
            set { tbkLabel.FontWeight = value; }
        }

        public Brush LabelTextColor
        {
            get { return tbkLabel.Foreground; }
            set { tbkLabel.Foreground = value; }
        }

        private static ImageSource LoadImage(string sPath)
        {
            // A null, empty or nonexistent path returns null, which clears the image, instead of
            // throwing.
            if (string.IsNullOrEmpty(sPath) || !File.Exists(sPath))
                return null;
            try
            {
                BitmapImage bmp = new BitmapImage();
                bmp.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not kept open after
                // loading and can be replaced or deleted.
                bmp.CacheOption = BitmapCacheOption.OnLoad;
                // GetFullPath makes a relative path absolute against the current directory,
                // because the Uri constructor would throw on a relative path string.
                bmp.UriSource = new Uri(Path.GetFullPath(sPath));
                bmp.EndInit();
                return bmp;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }

    /// <summary>Base of an add-on's settings panel; it raises SettingsUpdated when its settings change.</summary>
    public class AddonUserControl : UserControl
    {
        public event EventHandler SettingsUpdated;

        /// <summary>
        /// Subclasses call this after changing a setting, so that listeners can react to the
        /// change.
        /// </summary>
        protected void OnSettingsUpdated()
        {
            SettingsUpdated?.Invoke(this, EventArgs.Empty);
        }
    }

    /// <summary>A list box of clips shown in a row, each by its thumbnail (the item's ThumbImg).</summary>
    public class CarouselListBox : ListBox
    {
        public CarouselListBox()
        {
            FrameworkElementFactory image = new FrameworkElementFactory(typeof(Image));
            // Each item must expose a ThumbImg property that can be bound to Image.Source; an item
            // without one shows no picture.
            image.SetBinding(Image.SourceProperty, new Binding("ThumbImg"));
            // Only the height is fixed. With the default Uniform stretch, the width follows the
            // picture's shape.
            image.SetValue(Image.HeightProperty, 60.0);
            ItemTemplate = new DataTemplate { VisualTree = image };
        }
    }

    /// <summary>
    /// Hosts a Win32 child window (Handler) that the engine draws its preview into. Paint is
    /// raised whenever the window is asked to repaint. While IsResizeAllowed is false the
    /// child window keeps its place and size.
    /// </summary>
    public class ControlHost : HwndHost
    {
        /// <summary>
        /// Paint is registered as a routed event, so handlers can be attached on this host or on an
        /// element that contains it.
        /// </summary>
        public static readonly RoutedEvent PaintEvent = Routed.Register("Paint", typeof(ControlHost));

        public event RoutedEventHandler Paint { add { AddHandler(PaintEvent, value); } remove { RemoveHandler(PaintEvent, value); } }

        public bool IsResizeAllowed { get; set; } = true;

        public IntPtr Handler { get; private set; }

        protected override HandleRef BuildWindowCore(HandleRef hwndParent)
        {
            // Width and height are at least 1, because ActualWidth and ActualHeight can still be 0
            // before the first layout pass. The static black-rectangle style makes the window fill
            // itself with black until something draws into it.
            Handler = CreateWindowEx(0, "static", "", WS_CHILD | WS_VISIBLE | WS_CLIPCHILDREN | SS_BLACKRECT,
                0, 0, Math.Max(1, (int)ActualWidth), Math.Max(1, (int)ActualHeight), hwndParent.Handle, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
            return new HandleRef(this, Handler);
        }

        protected override void DestroyWindowCore(HandleRef hwnd)
        {
            DestroyWindow(hwnd.Handle);
            // Zeroing the handle makes PaintBlackScreen and RefreshToBlackScreen return early once
            // the window is gone.
            Handler = IntPtr.Zero;
        }

        protected override void OnWindowPositionChanged(Rect rcBoundingBox)
        {
            // Skipping the base call leaves the native window at its last position and size, even
            // when the WPF layout moves or resizes this host.
            if (IsResizeAllowed)
                base.OnWindowPositionChanged(rcBoundingBox);
        }

        protected override IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // The event is raised before the message goes to the base handler, so Paint handlers
            // run while the window is being repainted.
            if (msg == WM_PAINT)
                RaiseEvent(new RoutedEventArgs(PaintEvent, this));
            return base.WndProc(hwnd, msg, wParam, lParam, ref handled);
        }

        /// <summary>Fills the preview window with black (not while the owner is minimized).</summary>
        public void PaintBlackScreen(Window owner)
        {
            if (Handler == IntPtr.Zero || (owner != null && owner.WindowState == WindowState.Minimized))
                return;
            // The client rectangle is in the window's own coordinates, so the fill covers the
            // whole preview area.
            RECT rc;
            GetClientRect(Handler, out rc);
            IntPtr hdc = GetDC(Handler);
            if (hdc == IntPtr.Zero)
                return;
            // A stock brush belongs to the system and is not deleted here. The DC obtained by
            // GetDC is released right after use, as GetDC requires.
            FillRect(hdc, ref rc, GetStockObject(BLACK_BRUSH));
            ReleaseDC(Handler, hdc);
        }

        /// <summary>Repaints the preview window now and leaves it black.</summary>
        public void RefreshToBlackScreen(Window owner)
        {
            if (Handler == IntPtr.Zero)
                return;
            // A null rectangle marks the whole client area for repainting, and true also requests
            // the background to be erased.
            InvalidateRect(Handler, IntPtr.Zero, true);
            // UpdateWindow sends the paint message at once, which raises Paint synchronously. The
            // black fill on the next line is therefore drawn after any Paint handler has drawn.
            UpdateWindow(Handler);
            PaintBlackScreen(owner);
        }

        private const int WS_CHILD = 0x40000000;
        private const int WS_VISIBLE = 0x10000000;
        private const int WS_CLIPCHILDREN = 0x02000000;
        private const int SS_BLACKRECT = 0x00000004;
        private const int WM_PAINT = 0x000F;
        private const int BLACK_BRUSH = 4;

        /// <summary>
        /// Sequential layout with four ints matches the native RECT structure that GetClientRect
        /// and FillRect read and write.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct RECT
        {
            public int left, top, right, bottom;
        }

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        private static extern IntPtr CreateWindowEx(int dwExStyle, string lpszClassName, string lpszWindowName, int style,
            int x, int y, int width, int height, IntPtr hwndParent, IntPtr hMenu, IntPtr hInst, IntPtr pvParam);
        [DllImport("user32.dll")]
        private static extern bool DestroyWindow(IntPtr hwnd);
        [DllImport("user32.dll")]
        private static extern bool GetClientRect(IntPtr hwnd, out RECT rc);
        [DllImport("user32.dll")]
        private static extern IntPtr GetDC(IntPtr hwnd);
        [DllImport("user32.dll")]
        private static extern int ReleaseDC(IntPtr hwnd, IntPtr hdc);
        [DllImport("user32.dll")]
        private static extern int FillRect(IntPtr hdc, ref RECT rc, IntPtr hbr);
        [DllImport("gdi32.dll")]
        private static extern IntPtr GetStockObject(int fnObject);
        [DllImport("user32.dll")]
        private static extern bool InvalidateRect(IntPtr hwnd, IntPtr rc, bool bErase);
        [DllImport("user32.dll")]
        private static extern bool UpdateWindow(IntPtr hwnd);
    }
}
