/*
 * Splash window that hands off to MVMain: RetrieveMVMain must run before the content renders,
 * since the render handler makes that window the application's main window and shows it.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace telviVel
{
    /// <summary>
    /// Interaction logic for MVSplashWin.xaml
    /// </summary>
    public partial class MVSplashWin : Window
    {
        private MVMain m_MVMain = null;

        public MVSplashWin()
        {
            InitializeComponent();
        }

        public void RetrieveMVMain(MVMain mvMain)
        {
            m_MVMain = mvMain;
        }

        private void winSplash_ContentRendered(object sender, EventArgs e)
        {
            App.Current.MainWindow = m_MVMain;
            m_MVMain.Show();
        }
    }
}
