using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace Toolbox
{
    public class RotateEventArgs : EventArgs
    {
        public RotateEventArgs(double rotation)
        {
            Rotation = rotation;
        }

        /// <summary>The picture's angle in degrees after the turn (-270 to 270).</summary>
        public double Rotation { get; private set; }
    }

    /// <summary>
    /// Two round handles on the top corners of a thumbnail: the left one turns the picture a
    /// quarter to the left, the right one a quarter to the right. The picture is shown turned
    /// (from nAngle on), and Rotate reports the new angle after each turn.
    /// </summary>
    public class RotateAdorner : Adorner
    {
        public event EventHandler<RotateEventArgs> Rotate;

        private readonly Image _thumbnail;
        private readonly VisualCollection _visuals;
        private readonly Thumb _thumbLeft;
        private readonly Thumb _thumbRight;
        private double _angle;

        public RotateAdorner(Image thumbnail, int nAngle) : base(thumbnail)
        {
            _thumbnail = thumbnail;
            _visuals = new VisualCollection(this);
            _thumbLeft = MakeThumb("\u21BA", -90);
            _thumbRight = MakeThumb("\u21BB", 90);
            _visuals.Add(_thumbLeft);
            _visuals.Add(_thumbRight);
            _angle = nAngle % 360;
            ShowAngle();
        }

        /// <summary>Turns the picture by angle degrees (positive is clockwise).</summary>
        public void RotateImage(double angle)
        {
            _angle = (_angle + angle) % 360;
            ShowAngle();
            UpdateThumbCursors();
            Rotate?.Invoke(this, new RotateEventArgs(_angle));
        }

        public void RotateImageClockWise()
        {
            RotateImage(90);
        }

        /// <summary>Gives the handles their cursors and places them on the picture as it is shown now.</summary>
        public void UpdateThumbCursors()
        {
            _thumbLeft.Cursor = Cursors.Hand;
            _thumbRight.Cursor = Cursors.Hand;
            InvalidateArrange();
        }

        private Thumb MakeThumb(string symbol, double angle)
        {
            FrameworkElementFactory border = new FrameworkElementFactory(typeof(Border));
            border.SetValue(Border.BackgroundProperty, Brushes.White);
            border.SetValue(Border.BorderBrushProperty, Brushes.Gray);
            border.SetValue(Border.BorderThicknessProperty, new Thickness(1));
            border.SetValue(Border.CornerRadiusProperty, new CornerRadius(8));
            FrameworkElementFactory text = new FrameworkElementFactory(typeof(TextBlock));
            text.SetValue(TextBlock.TextProperty, symbol);
            text.SetValue(TextBlock.FontSizeProperty, 11.0);
            text.SetValue(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Center);
            text.SetValue(TextBlock.VerticalAlignmentProperty, VerticalAlignment.Center);
            border.AppendChild(text);
            Thumb thumb = new Thumb { Width = 16, Height = 16, Template = new ControlTemplate(typeof(Thumb)) { VisualTree = border } };
            thumb.DragCompleted += (s, e) => RotateImage(angle);
            return thumb;
        }

        private void ShowAngle()
        {
            _thumbnail.RenderTransformOrigin = new Point(0.5, 0.5);
            _thumbnail.RenderTransform = new RotateTransform(_angle);
        }

        protected override int VisualChildrenCount
        {
            get { return _visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visuals[index];
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            // The layer draws the adorner turned with the picture, so the handles are placed on
            // the corners that are shown top left and top right after the turn.
            Size size = AdornedElement.RenderSize;
            RotateTransform turn = new RotateTransform(_angle, size.Width / 2, size.Height / 2);
            Rect shown = turn.TransformBounds(new Rect(size));
            Point left = turn.Inverse.Transform(shown.TopLeft);
            Point right = turn.Inverse.Transform(shown.TopRight);
            _thumbLeft.Arrange(new Rect(left.X - 8, left.Y - 8, 16, 16));
            _thumbRight.Arrange(new Rect(right.X - 8, right.Y - 8, 16, 16));
            return finalSize;
        }
    }

    /// <summary>
    /// Corner handles that resize the adorned element (Width and Height; the top and left edges
    /// move its Margin). With AspectRatio (width / height) above 0 the shape is kept; with
    /// IsSymmetricalResized the element grows and shrinks about its centre.
    /// </summary>
    public class ResizeAdorner : Adorner
    {
        private readonly VisualCollection _visuals;
        private readonly Thumb[] _thumbs = new Thumb[4];    // top left, top right, bottom left, bottom right

        public ResizeAdorner(UIElement e) : base(e)
        {
            _visuals = new VisualCollection(this);
            for (int i = 0; i < 4; i++)
            {
                bool bLeft = (i % 2) == 0;
                bool bTop = i < 2;
                Thumb thumb = new Thumb { Width = 8, Height = 8, Background = Brushes.White, Cursor = (bLeft == bTop) ? Cursors.SizeNWSE : Cursors.SizeNESW };
                thumb.DragDelta += (s, args) => ResizeBy(bLeft ? -args.HorizontalChange : args.HorizontalChange, bTop ? -args.VerticalChange : args.VerticalChange, bLeft, bTop);
                _thumbs[i] = thumb;
                _visuals.Add(thumb);
            }
        }

        public double AspectRatio { get; set; }
        public bool IsSymmetricalResized { get; set; }

        private void ResizeBy(double dx, double dy, bool bLeft, bool bTop)
        {
            FrameworkElement element = AdornedElement as FrameworkElement;
            if (element == null)
                return;
            double oldW = double.IsNaN(element.Width) ? element.ActualWidth : element.Width;
            double oldH = double.IsNaN(element.Height) ? element.ActualHeight : element.Height;
            if (IsSymmetricalResized)
            {
                dx *= 2;
                dy *= 2;
            }
            double minW = Math.Max(element.MinWidth, 10);
            double minH = Math.Max(element.MinHeight, 10);
            double w = Math.Max(minW, oldW + dx);
            double h = Math.Max(minH, oldH + dy);
            if (AspectRatio > 0)
            {
                // follow the larger change and derive the other side from the ratio
                if (Math.Abs(dx) >= Math.Abs(dy) * AspectRatio)
                    h = w / AspectRatio;
                else
                    w = h * AspectRatio;
                if (w < minW || h < minH)
                    return;
            }
            Thickness m = element.Margin;
            if (IsSymmetricalResized)
            {
                m.Left -= (w - oldW) / 2;
                m.Top -= (h - oldH) / 2;
            }
            else
            {
                if (bLeft)
                    m.Left -= w - oldW;
                if (bTop)
                    m.Top -= h - oldH;
            }
            element.Margin = m;
            element.Width = w;
            element.Height = h;
        }

        protected override int VisualChildrenCount
        {
            get { return _visuals.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return _visuals[index];
        }

        protected override Size ArrangeOverride(Size finalSize)
        {
            Size size = AdornedElement.RenderSize;
            for (int i = 0; i < 4; i++)
            {
                double x = ((i % 2) == 0) ? 0 : size.Width;
                double y = (i < 2) ? 0 : size.Height;
                _thumbs[i].Arrange(new Rect(x - 4, y - 4, 8, 8));
            }
            return finalSize;
        }
    }
}
