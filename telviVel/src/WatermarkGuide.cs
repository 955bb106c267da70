/*
 * Builds a card of an icon, a number, a header and a description inside a border, and colours it
 * from a normal or a mouse-over set of brushes. Every brush or thickness setter and both mouse
 * events go through ApplyBrushes, which reads IsMouseOver at that moment. The look therefore
 * follows the latest setting and pointer state whatever order properties are set in. FadeOut
 * animates the whole control to transparent and then raises FadeOutCompleted.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

namespace telviVel
{
    /// <summary>
    /// First-use guide laid over an area of the main window: an icon, a step number, a header and a
    /// description on a background that changes brushes (and border) while the mouse is over it.
    /// FadeOut fades it away and then raises FadeOutCompleted.
    /// </summary>
    public class WatermarkGuide : ContentControl
    {
        private readonly Border _border;
        private readonly StackPanel _content;
        private readonly Path _icon;
        private readonly TextBlock _txtNumber, _txtHeader, _txtDescription;
        /// <summary>
        /// All four start null until set. A null background leaves the border unpainted.
        /// </summary>
        private Brush _backgroundNormal, _backgroundMouseOver, _foregroundNormal, _foregroundMouseOver;
        /// <summary>
        /// Used only while the mouse is over the control; otherwise ApplyBrushes sets a zero
        /// thickness.
        /// </summary>
        private Thickness _borderMouseOverThickness;

        public event EventHandler FadeOutCompleted;

        public WatermarkGuide()
        {
            _icon = new Path { Stretch = Stretch.Uniform, Width = 48, Height = 48, Margin = new Thickness(0, 0, 0, 6) };
            _txtNumber = new TextBlock { FontSize = 36, FontWeight = FontWeights.Bold };
            _txtHeader = new TextBlock { FontSize = 16, FontWeight = FontWeights.Bold, TextWrapping = TextWrapping.Wrap };
            _txtDescription = new TextBlock { TextWrapping = TextWrapping.Wrap };
            _content = new StackPanel { Margin = new Thickness(10), VerticalAlignment = VerticalAlignment.Center };
            _content.Children.Add(_icon);
            _content.Children.Add(_txtNumber);
            _content.Children.Add(_txtHeader);
            _content.Children.Add(_txtDescription);
            _border = new Border { Child = _content };
            Content = _border;

            // Both events call the same method because ApplyBrushes takes the state from
            // IsMouseOver, not from which event fired.
            MouseEnter += (s, e) => ApplyBrushes();
            MouseLeave += (s, e) => ApplyBrushes();
        }

        public string Number
        {
            get { return _txtNumber.Text; }
            set { _txtNumber.Text = value; }
        }

        public string Header
        {
            get { return _txtHeader.Text; }
            set { _txtHeader.Text = value; }
        }

        public string Description
        {
            get { return _txtDescription.Text; }
            set { _txtDescription.Text = value; }
        }

        public Brush BackgroundNormalBrush
        {
            get { return _backgroundNormal; }
            set { _backgroundNormal = value; ApplyBrushes(); }
        }

        public Brush BackgroundMouseOverBrush
        {
            get { return _backgroundMouseOver; }
            set { _backgroundMouseOver = value; ApplyBrushes(); }
        }

        public Brush ForegroundNormalBrush
        {
            get { return _foregroundNormal; }
            set { _foregroundNormal = value; ApplyBrushes(); }
        }

        public Brush ForegroundMouseOverBrush
        {
            get { return _foregroundMouseOver; }
            set { _foregroundMouseOver = value; ApplyBrushes(); }
        }

        public Thickness BorderMouseOverThickness
        {
            get { return _borderMouseOverThickness; }
            set { _borderMouseOverThickness = value; ApplyBrushes(); }
        }

        private void ApplyBrushes()
        {
            bool bOver = IsMouseOver;
            _border.Background = bOver ? _backgroundMouseOver : _backgroundNormal;
            Brush foreground = bOver ? _foregroundMouseOver : _foregroundNormal;
            // With no foreground for the current state, the text and icon keep their previous
            // colour, but the border brush below is still set, to null.
            if (foreground != null)
            {
                // Set on the panel so the inherited foreground reaches all three text blocks. The
                // icon is a shape, not text, so its Fill is set separately.
                TextElement.SetForeground(_content, foreground);
                _icon.Fill = foreground;
            }
            _border.BorderBrush = foreground;
            // The border is drawn only while the mouse is over the control.
            _border.BorderThickness = bOver ? _borderMouseOverThickness : new Thickness(0);
        }

        public void SetIconGeometry(Geometry geometry)
        {
            _icon.Data = geometry;
        }

        /// <summary>
        /// Lets what lies under the guide show through its text and icon.
        /// </summary>
        public void SetContentTransparent()
        {
            _content.Opacity = 0.8;
        }

        public void HorizontalCenterAlign()
        {
            // Centres the stack within the border. The lines below centre the wrapped header and
            // description text and the icon inside the stack.
            _content.HorizontalAlignment = HorizontalAlignment.Center;
            _txtHeader.TextAlignment = TextAlignment.Center;
            _txtDescription.TextAlignment = TextAlignment.Center;
            _icon.HorizontalAlignment = HorizontalAlignment.Center;
        }

        public void FadeOut()
        {
            // Without a From value the animation starts at the current opacity and reaches 0 in
            // half a second. Once it ends, the animation keeps holding the opacity at 0.
            DoubleAnimation fade = new DoubleAnimation(0.0, new Duration(TimeSpan.FromMilliseconds(500)));
            fade.Completed += (s, e) =>
            {
                // Runs only when the animation has played to its end, so listeners hear of it once
                // the guide is fully invisible.
                if (FadeOutCompleted != null)
                    FadeOutCompleted(this, EventArgs.Empty);
            };
            // Animates the control's own Opacity, so the border, icon and texts fade together.
            BeginAnimation(OpacityProperty, fade);
        }
    }
}
