using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace telviVel
{
    /// <summary>
    /// Transparent window the main window lays over its preview area (it sets the size and place)
    /// with one large Make button, which starts the preview like the main Play button. The button
    /// glows while the movie needs to be made again.
    /// </summary>
    public class MVMainMake : Window
    {
        private readonly Button _btnMake;

        public MVMainMake()
        {
            // MVMain tells this overlay from its other owned windows by this name.
            Name = "winMakeOverlay";
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;
            ResizeMode = ResizeMode.NoResize;

            _btnMake = new Button
            {
                Content = "Make",
                FontSize = 24,
                Padding = new Thickness(24, 8, 24, 8),
                HorizontalAlignment = HorizontalAlignment.Center,
                VerticalAlignment = VerticalAlignment.Center
            };
            _btnMake.Click += (s, e) => ((MVMain)Owner).PreviewMV();
            Content = _btnMake;
        }

        public void GlowOnMakeTalmedor()
        {
            _btnMake.Effect = new DropShadowEffect { Color = Colors.White, ShadowDepth = 0, BlurRadius = 24 };
        }

        public void GlowOffMakeTalmedor()
        {
            _btnMake.Effect = null;
        }
    }
}
