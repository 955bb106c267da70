using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace Toolbox
{
    /// <summary>How the Ken Burns frames of a picture are chosen.</summary>
    public enum MagicSpotMode
    {
        NOZOOM,         // no zoom: the frames cover the whole picture and cannot be moved
        AUTOMATIC,      // frames from the automatic (smart crop) rect; only the end frame is shown
        MANUAL,         // the user sets the begin and the end frame
        MANUAL2AUTO     // automatic frames from a user/person rect; only the end frame is shown
    }

    /// <summary>
    /// The Ken Burns editor drawn over its picture (Source, shown with Stretch Uniform): a begin frame and an
    /// end frame (rects normalized to the picture, 0..1) that the user moves by dragging and
    /// resizes by the corner handle, keeping AspectRatio (the movie's width / height in pixels;
    /// about the centre when IsSymmetricalResized). ShowPreview plays the pan from the begin to
    /// the end frame; FrameMoved is raised when the user has moved or resized a frame. When the
    /// picture (Source) changes, the frames it had are kept as the "previous" frames.
    /// </summary>
    public class MagicSpot : UserControl
    {
        public static readonly RoutedEvent PreviewKenBurnsStartedEvent = Routed.Register("PreviewKenBurnsStarted", typeof(MagicSpot));
        public static readonly RoutedEvent PreviewKenBurnsEndedEvent = Routed.Register("PreviewKenBurnsEnded", typeof(MagicSpot));
        public static readonly RoutedEvent FrameMovedEvent = Routed.Register("FrameMoved", typeof(MagicSpot));

        public event RoutedEventHandler PreviewKenBurnsStarted { add { AddHandler(PreviewKenBurnsStartedEvent, value); } remove { RemoveHandler(PreviewKenBurnsStartedEvent, value); } }
        public event RoutedEventHandler PreviewKenBurnsEnded { add { AddHandler(PreviewKenBurnsEndedEvent, value); } remove { RemoveHandler(PreviewKenBurnsEndedEvent, value); } }
        public event RoutedEventHandler FrameMoved { add { AddHandler(FrameMovedEvent, value); } remove { RemoveHandler(FrameMovedEvent, value); } }

        private static readonly Rect FullRect = new Rect(0, 0, 1, 1);

        private readonly Canvas _canvas = new Canvas { Background = Brushes.Transparent, ClipToBounds = true };
        private readonly FrameShape _begin;
        private readonly FrameShape _end;
        private readonly Rectangle _previewBack = new Rectangle { Fill = Brushes.Black, Visibility = Visibility.Collapsed };
        private readonly Image _previewImage = new Image { Stretch = Stretch.Fill, Visibility = Visibility.Collapsed };
        private readonly DispatcherTimer _previewTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(30) };
        private Rect _rcBegin = FullRect, _rcEnd = FullRect, _rcPrevBegin = FullRect, _rcPrevEnd = FullRect;
        private MagicSpotMode _mode = MagicSpotMode.AUTOMATIC;
        private ImageSource _source;
        private DateTime _previewStart;
        private double _previewMs;

        public MagicSpot()
        {
            _begin = new FrameShape(this, true, "Start", Brushes.Orange);
            _end = new FrameShape(this, false, "End", Brushes.LimeGreen);
            _canvas.Children.Add(_begin.Border);
            _canvas.Children.Add(_begin.Handle);
            _canvas.Children.Add(_end.Border);
            _canvas.Children.Add(_end.Handle);
            _canvas.Children.Add(_previewBack);
            _canvas.Children.Add(_previewImage);
            Content = _canvas;
            _canvas.SizeChanged += (s, e) => Place();
            _previewTimer.Tick += (s, e) => PreviewStep();
            AspectRatio = 16.0 / 9.0;
        }

        public double AspectRatio { get; set; }
        public bool IsSymmetricalResized { get; set; }

        public MagicSpotMode Mode
        {
            get { return _mode; }
            set { _mode = value; Place(); }
        }

        public ImageSource Source
        {
            get { return _source; }
            set
            {
                _rcPrevBegin = _rcBegin;
                _rcPrevEnd = _rcEnd;
                _source = value;
                _previewImage.Source = value;
                _canvas.Background = (value == null) ? (Brush)Brushes.Transparent : new ImageBrush(value) { Stretch = Stretch.Uniform };
                Place();
            }
        }

        public Rect GetNormalizedFrameBegin(bool bIsPrevious)
        {
            return bIsPrevious ? _rcPrevBegin : _rcBegin;
        }

        public Rect GetNormalizedFrameEnd(bool bIsPrevious)
        {
            return bIsPrevious ? _rcPrevEnd : _rcEnd;
        }

        public void SetNormalizedFrameBegin(Rect rcFrame)
        {
            _rcBegin = Inside(rcFrame);
            Place();
        }

        public void SetNormalizedFrameEnd(Rect rcFrame)
        {
            _rcEnd = Inside(rcFrame);
            Place();
        }

        public void SetFrameBeginFull()
        {
            _rcBegin = FullRect;
            Place();
        }

        public void SetFrameEndFull()
        {
            _rcEnd = FullRect;
            Place();
        }

        /// <summary>
        /// Frames around rcUsrCrop: the end frame is the crop grown to the movie's shape; the
        /// other frame is that one grown so the smaller is dRatio of it (nDirection 1 zooms in:
        /// the begin frame is the larger one; otherwise the pan zooms out).
        /// </summary>
        public void SetDefaultBestFitFrames(Rect rcUsrCrop, int nDirection, double dRatio)
        {
            if (rcUsrCrop.IsEmpty || rcUsrCrop.Width <= 0 || rcUsrCrop.Height <= 0)
                rcUsrCrop = FullRect;
            Rect small = FitShape(rcUsrCrop, 1.0);
            Rect large = FitShape(small, (dRatio > 0 && dRatio < 1) ? 1.0 / dRatio : 1.0);
            _rcBegin = (nDirection == 1) ? large : small;
            _rcEnd = (nDirection == 1) ? small : large;
            Place();
        }

        /// <summary>Keeps both frames inside the picture and puts the frame that lies inside the other on top, so it can still be grabbed.</summary>
        public void CheckFrameInsideFrame()
        {
            _rcBegin = Inside(_rcBegin);
            _rcEnd = Inside(_rcEnd);
            bool bBeginInside = _rcEnd.Contains(_rcBegin) && _rcBegin != _rcEnd;
            Panel.SetZIndex(_begin.Border, bBeginInside ? 2 : 1);
            Panel.SetZIndex(_begin.Handle, bBeginInside ? 2 : 1);
            Panel.SetZIndex(_end.Border, bBeginInside ? 1 : 2);
            Panel.SetZIndex(_end.Handle, bBeginInside ? 1 : 2);
            Place();
        }

        /// <summary>Plays the pan from the begin frame to the end frame over dDuration milliseconds.</summary>
        public void ShowPreview(double dDuration)
        {
            if (_source == null)
                return;
            _previewMs = Math.Max(1, dDuration);
            _previewStart = DateTime.Now;
            _previewBack.Visibility = Visibility.Visible;
            _previewImage.Visibility = Visibility.Visible;
            Panel.SetZIndex(_previewBack, 10);
            Panel.SetZIndex(_previewImage, 11);
            PreviewStep();
            _previewTimer.Start();
            RaiseEvent(new RoutedEventArgs(PreviewKenBurnsStartedEvent, this));
        }

        public void HidePreview()
        {
            bool bWasPlaying = _previewTimer.IsEnabled;
            _previewTimer.Stop();
            _previewBack.Visibility = Visibility.Collapsed;
            _previewImage.Visibility = Visibility.Collapsed;
            if (bWasPlaying)
                RaiseEvent(new RoutedEventArgs(PreviewKenBurnsEndedEvent, this));
        }

        private void PreviewStep()
        {
            double t = Math.Min(1, (DateTime.Now - _previewStart).TotalMilliseconds / _previewMs);
            Rect r = new Rect(_rcBegin.X + (_rcEnd.X - _rcBegin.X) * t, _rcBegin.Y + (_rcEnd.Y - _rcBegin.Y) * t,
                              _rcBegin.Width + (_rcEnd.Width - _rcBegin.Width) * t, _rcBegin.Height + (_rcEnd.Height - _rcBegin.Height) * t);
            // the screen: the largest rect of the movie's shape in the control; the frame fills it
            double cw = _canvas.ActualWidth, ch = _canvas.ActualHeight;
            double sw = Math.Min(cw, ch * AspectRatio), sh = sw / AspectRatio;
            Rect screen = new Rect((cw - sw) / 2, (ch - sh) / 2, sw, sh);
            Size pic = PictureSize();
            double fw = r.Width * pic.Width, fh = r.Height * pic.Height;
            double k = (fw > 0 && fh > 0) ? Math.Min(screen.Width / fw, screen.Height / fh) : 1;
            _previewImage.Width = pic.Width * k;
            _previewImage.Height = pic.Height * k;
            Canvas.SetLeft(_previewImage, screen.X + (screen.Width - fw * k) / 2 - r.X * pic.Width * k);
            Canvas.SetTop(_previewImage, screen.Y + (screen.Height - fh * k) / 2 - r.Y * pic.Height * k);
            _previewImage.Clip = new RectangleGeometry(new Rect(screen.X - Canvas.GetLeft(_previewImage), screen.Y - Canvas.GetTop(_previewImage), screen.Width, screen.Height));
            _previewBack.Width = cw;
            _previewBack.Height = ch;
            if (t >= 1)
                HidePreview();
        }

        /// <summary>Size of the picture in device independent units (1 x 1 without a picture).</summary>
        private Size PictureSize()
        {
            if (_source == null || _source.Width <= 0 || _source.Height <= 0)
                return new Size(1, 1);
            return new Size(_source.Width, _source.Height);
        }

        /// <summary>Where the picture is drawn in the control (Stretch Uniform, centred).</summary>
        private Rect PictureArea()
        {
            Size pic = PictureSize();
            double cw = _canvas.ActualWidth, ch = _canvas.ActualHeight;
            double k = Math.Min(cw / pic.Width, ch / pic.Height);
            if (double.IsNaN(k) || double.IsInfinity(k))
                k = 0;
            return new Rect((cw - pic.Width * k) / 2, (ch - pic.Height * k) / 2, pic.Width * k, pic.Height * k);
        }

        /// <summary>rc grown by dScale about its centre and to the movie's shape, then fitted inside the picture.</summary>
        private Rect FitShape(Rect rc, double dScale)
        {
            Size pic = PictureSize();
            double w = rc.Width * pic.Width * dScale, h = rc.Height * pic.Height * dScale;
            if (AspectRatio > 0)
            {
                if (w / h < AspectRatio)
                    w = h * AspectRatio;
                else
                    h = w / AspectRatio;
            }
            // not larger than the picture (keeping the shape)
            double shrink = Math.Min(1, Math.Min(pic.Width / w, pic.Height / h));
            w *= shrink;
            h *= shrink;
            double cx = (rc.X + rc.Width / 2) * pic.Width, cy = (rc.Y + rc.Height / 2) * pic.Height;
            return Inside(new Rect((cx - w / 2) / pic.Width, (cy - h / 2) / pic.Height, w / pic.Width, h / pic.Height));
        }

        /// <summary>rc moved (and if need be shrunk) to lie inside the picture.</summary>
        private static Rect Inside(Rect rc)
        {
            if (rc.IsEmpty)
                return FullRect;
            double w = Math.Min(1, rc.Width), h = Math.Min(1, rc.Height);
            double x = Math.Max(0, Math.Min(1 - w, rc.X)), y = Math.Max(0, Math.Min(1 - h, rc.Y));
            return new Rect(x, y, w, h);
        }

        private void Place()
        {
            Rect area = PictureArea();
            bool bBegin = _mode == MagicSpotMode.MANUAL;
            _begin.Place(_rcBegin, area, bBegin, true);
            _end.Place(_rcEnd, area, true, _mode != MagicSpotMode.NOZOOM);
        }

        /// <summary>One frame: a bordered rect the user drags, with a resize handle at its bottom right corner.</summary>
        private class FrameShape
        {
            public readonly Border Border;
            public readonly Thumb Handle;
            private readonly MagicSpot _owner;
            private readonly bool _bBegin;
            private Point _dragStart;
            private Rect _rcAtDragStart;

            public FrameShape(MagicSpot owner, bool bBegin, string label, Brush brush)
            {
                _owner = owner;
                _bBegin = bBegin;
                Border = new Border
                {
                    BorderBrush = brush,
                    BorderThickness = new Thickness(2),
                    Background = Brushes.Transparent,
                    Cursor = Cursors.SizeAll,
                    Child = new TextBlock { Text = label, Foreground = brush, Margin = new Thickness(3, 1, 0, 0) }
                };
                Handle = new Thumb { Width = 10, Height = 10, Background = brush, Cursor = Cursors.SizeNWSE };
                Border.MouseLeftButtonDown += (s, e) =>
                {
                    _dragStart = e.GetPosition(_owner._canvas);
                    _rcAtDragStart = Rect;
                    Border.CaptureMouse();
                    e.Handled = true;
                };
                Border.MouseMove += (s, e) =>
                {
                    if (!Border.IsMouseCaptured)
                        return;
                    Rect area = _owner.PictureArea();
                    if (area.Width <= 0 || area.Height <= 0)
                        return;
                    Vector d = e.GetPosition(_owner._canvas) - _dragStart;
                    Rect r = _rcAtDragStart;
                    r.X += d.X / area.Width;
                    r.Y += d.Y / area.Height;
                    Rect = Inside(r);
                };
                Border.MouseLeftButtonUp += (s, e) =>
                {
                    if (!Border.IsMouseCaptured)
                        return;
                    Border.ReleaseMouseCapture();
                    _owner.RaiseEvent(new RoutedEventArgs(FrameMovedEvent, _owner));
                };
                Handle.DragStarted += (s, e) => _rcAtDragStart = Rect;
                Handle.DragDelta += (s, e) => Resize(e.HorizontalChange, e.VerticalChange);
                Handle.DragCompleted += (s, e) => _owner.RaiseEvent(new RoutedEventArgs(FrameMovedEvent, _owner));
            }

            private Rect Rect
            {
                get { return _bBegin ? _owner._rcBegin : _owner._rcEnd; }
                set
                {
                    if (_bBegin)
                        _owner._rcBegin = value;
                    else
                        _owner._rcEnd = value;
                    _owner.Place();
                }
            }

            private void Resize(double dx, double dy)
            {
                Rect area = _owner.PictureArea();
                if (area.Width <= 0 || area.Height <= 0)
                    return;
                Rect r = Rect;
                double w = r.Width * area.Width + (_owner.IsSymmetricalResized ? 2 * dx : dx);
                double h = r.Height * area.Height + (_owner.IsSymmetricalResized ? 2 * dy : dy);
                if (_owner.AspectRatio > 0)
                {
                    if (Math.Abs(dx) >= Math.Abs(dy) * _owner.AspectRatio)
                        h = w / _owner.AspectRatio;
                    else
                        w = h * _owner.AspectRatio;
                }
                if (w < 20 || h < 20 || w > area.Width + 0.5 || h > area.Height + 0.5)
                    return;
                double cx = r.X + r.Width / 2, cy = r.Y + r.Height / 2;
                Rect n = _owner.IsSymmetricalResized
                    ? new Rect(cx - w / area.Width / 2, cy - h / area.Height / 2, w / area.Width, h / area.Height)
                    : new Rect(r.X, r.Y, w / area.Width, h / area.Height);
                Rect = Inside(n);
            }

            public void Place(Rect rc, Rect area, bool bVisible, bool bMovable)
            {
                Visibility v = (bVisible && area.Width > 0) ? Visibility.Visible : Visibility.Collapsed;
                Border.Visibility = v;
                Handle.Visibility = bMovable ? v : Visibility.Collapsed;
                Border.IsHitTestVisible = bMovable;
                Border.Width = rc.Width * area.Width;
                Border.Height = rc.Height * area.Height;
                Canvas.SetLeft(Border, area.X + rc.X * area.Width);
                Canvas.SetTop(Border, area.Y + rc.Y * area.Height);
                Canvas.SetLeft(Handle, area.X + rc.Right * area.Width - Handle.Width / 2);
                Canvas.SetTop(Handle, area.Y + rc.Bottom * area.Height - Handle.Height / 2);
            }
        }
    }
}
