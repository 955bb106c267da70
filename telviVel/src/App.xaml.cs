using System;
using System.Globalization;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace telviVel
{
    /// <summary>
    /// The program. Its start runs in this order, each step needing the ones before it: the
    /// resources of app.xaml, the engine and the language of Properties.Resources, the UI theme, the
    /// thumbnail manager, MVMain (subscribed to both timers) as MainWindow shown by the splash,
    /// MVRTL.Init once, then MVMain's own start-up (theme UI, launch count, window position, MRU
    /// menu, command line). The engine's timer then loads the import add-ons, the styles and the
    /// export add-ons, then asks about crash recovery and loads the project
    /// (MVMain.mvEngine_evTimerUpdate).
    /// </summary>
    public partial class App : Application
    {
        public static MVRTL mvEngine;
        public static ThumbManager mvThumbManager;

        private void App_Startup(object sender, StartupEventArgs e)
        {
            AddPictures();

            mvEngine = new MVRTL();
            // The engine keeps the program's language, e.g. "en-US"; without one ("" before Init),
            // Windows' UI language.
            string sLang;
            telviVel.Properties.Resources.Culture = mvEngine.GetAppLanguage(out sLang) && sLang != "" ? new CultureInfo(sLang) : CultureInfo.CurrentUICulture;
            mvEngine.IdentifyUITheme((UITheme)Resources["UITheme"]);

            mvThumbManager = new ThumbManager();
            mvThumbManager.Init((BitmapImage)Resources["UnsupportedThumbnailBrush"]);

            // Engine and thumbnail ticks cast MainWindow to MVMain, and the first engine ticks
            // need MVMain subscribed (its constructor does it).
            MVMain mainWin = new MVMain();
            MainWindow = mainWin;
            AppMain.ShowSplashScreen(mainWin);

            mvEngine.Init();
            mainWin.StartUp(e.Args);
        }

        /// <summary>
        /// The pictures the code looks up as BitmapImage: plain squares with a sign, drawn here.
        /// </summary>
        private void AddPictures()
        {
            Resources["UnsupportedThumbnailBrush"] = MakePicture(Colors.DimGray, "?", 96, 72);
            Resources["MissingThumbnailBrush"] = MakePicture(Colors.DarkRed, "!", 96, 72);
            Resources["DefaultThumbnailBrush"] = MakePicture(Colors.Gray, "...", 96, 72);
            Resources["MusicDefaultAlbumArtBrush"] = MakePicture(Colors.SteelBlue, "\u266B", 64, 64);
            Resources["MainLogoBrush"] = MakePicture(Colors.Transparent, "telviVel", 160, 40);
            Resources["MainLogoBrushPro"] = MakePicture(Colors.Transparent, "telviVel Pro", 200, 40);
            Resources["HPLogoBrush"] = MakePicture(Colors.Transparent, "HP", 40, 40);
        }

        private static BitmapImage MakePicture(Color background, string sign, int nWidth, int nHeight)
        {
            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext dc = dv.RenderOpen())
            {
                dc.DrawRectangle(new SolidColorBrush(background), null, new Rect(0, 0, nWidth, nHeight));
                FormattedText text = new FormattedText(sign, CultureInfo.InvariantCulture, FlowDirection.LeftToRight,
                    new Typeface("Segoe UI"), nHeight / 2.0, Brushes.White);
                dc.DrawText(text, new Point((nWidth - text.Width) / 2, (nHeight - text.Height) / 2));
            }
            RenderTargetBitmap rtb = new RenderTargetBitmap(nWidth, nHeight, 96, 96, PixelFormats.Pbgra32);
            rtb.Render(dv);

            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(rtb));
            MemoryStream stream = new MemoryStream();
            encoder.Save(stream);
            stream.Position = 0;

            BitmapImage picture = new BitmapImage();
            picture.BeginInit();
            picture.CacheOption = BitmapCacheOption.OnLoad;
            picture.StreamSource = stream;
            picture.EndInit();
            picture.Freeze();
            return picture;
        }
    }

    /// <summary>
    /// The splash window of the start. It shows MVMain once it has rendered and is closed when
    /// MVMain has rendered, or earlier when a prompt must be seen (DetectAutoRecovery).
    /// </summary>
    public static class AppMain
    {
        private static MVSplashWin _splashWin;

        internal static void ShowSplashScreen(MVMain mainWin)
        {
            _splashWin = new MVSplashWin();
            _splashWin.RetrieveMVMain(mainWin);
            mainWin.ContentRendered += delegate { CloseSplashScreen(); };
            _splashWin.Show();
        }

        public static void CloseSplashScreen()
        {
            if (_splashWin != null)
            {
                _splashWin.Close();
                _splashWin = null;
                // A splash closed before it rendered has not shown MVMain yet.
                Application.Current.MainWindow.Show();
            }
        }
    }
}
