using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Toolbox;

namespace telviVel
{
    /// <summary>
    /// Transport bar shown along the bottom of the screen during full-screen preview: play, pause,
    /// exit full screen, mute, unmute, the position slider (0 to 1 of the movie) and the time.
    /// MVMain shows, hides and updates it; the buttons act on the owning MVMain.
    /// </summary>
    public class MVFullScrTransport : Window
    {
        internal Button btnFullScrTransportPlay;
        internal Button btnFullScrTransportPause;
        internal Button btnFullMute;
        internal Button btnFullUnmute;
        internal Label lblFullScrPreviewDur;
        internal MediaTimelineSlider sldrTransport;

        public MVFullScrTransport()
        {
            WindowStyle = WindowStyle.None;
            ResizeMode = ResizeMode.NoResize;
            ShowInTaskbar = false;
            Topmost = true;
            Background = Brushes.Black;
            Foreground = Brushes.White;
            Height = 48;
            Width = SystemParameters.PrimaryScreenWidth;
            Left = 0;
            Top = SystemParameters.PrimaryScreenHeight - Height;

            btnFullScrTransportPlay = Btn(Properties.Resources.MVGeneralBtnPlay, (s, e) => MainWnd.PreviewMV());
            btnFullScrTransportPause = Btn(Properties.Resources.MVGeneralBtnPause, (s, e) => MainWnd.PauseMV());
            btnFullScrTransportPause.Visibility = Visibility.Collapsed;
            Button btnExit = Btn("Exit full screen", (s, e) => MainWnd.ExitFullScreen());
            btnFullMute = Btn(Properties.Resources.MVGeneralBtnMute, (s, e) => MainWnd.ToggleAudio());
            btnFullUnmute = Btn(Properties.Resources.MVGeneralBtnUnmute, (s, e) => MainWnd.ToggleAudio());
            btnFullUnmute.Visibility = Visibility.Collapsed;
            lblFullScrPreviewDur = new Label { Content = Properties.Resources.MVGeneralLblDuration, Foreground = Brushes.White, VerticalAlignment = VerticalAlignment.Center };
            sldrTransport = new MediaTimelineSlider { Minimum = 0, Maximum = 1, VerticalAlignment = VerticalAlignment.Center, Margin = new Thickness(8, 0, 8, 0) };
            // The position is sought when the user lets go of the mouse, after dragging the thumb
            // or clicking the track; the main window moves the slider while the movie plays.
            sldrTransport.AddHandler(MouseLeftButtonUpEvent, new System.Windows.Input.MouseButtonEventHandler((s, e) =>
            {
                App.mvEngine.SeekPreviewToPos(sldrTransport.Value);
                UpdateSliderTransport(sldrTransport.Value);
            }), true);

            DockPanel panel = new DockPanel { Margin = new Thickness(8) };
            foreach (UIElement elem in new UIElement[] { btnFullScrTransportPlay, btnFullScrTransportPause, btnExit })
            {
                DockPanel.SetDock(elem, Dock.Left);
                panel.Children.Add(elem);
            }
            foreach (UIElement elem in new UIElement[] { btnFullUnmute, btnFullMute, lblFullScrPreviewDur })
            {
                DockPanel.SetDock(elem, Dock.Right);
                panel.Children.Add(elem);
            }
            panel.Children.Add(sldrTransport);
            Content = panel;
        }

        private MVMain MainWnd
        {
            get { return (MVMain)Owner; }
        }

        private static Button Btn(string text, RoutedEventHandler click)
        {
            Button btn = new Button { Content = text, MinWidth = 70, Margin = new Thickness(0, 0, 6, 0) };
            btn.Click += click;
            return btn;
        }

        /// <summary>
        /// Moves the slider to currentPos (a fraction of the movie) and shows that time against the
        /// movie's length.
        /// </summary>
        public void UpdateSliderTransport(double currentPos)
        {
            sldrTransport.Value = currentPos;
            double duration = App.mvEngine.MuveeDuration;
            if (duration > 0)
                lblFullScrPreviewDur.Content = string.Format("{0} / {1}", Utils.FormatDuration(TimeSpan.FromSeconds(currentPos * duration)), Utils.FormatDuration(TimeSpan.FromSeconds(duration)));
            else
                lblFullScrPreviewDur.Content = Properties.Resources.MVGeneralLblDuration;
        }
    }
}
