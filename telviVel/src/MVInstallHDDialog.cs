using System.Windows;
using Toolbox;

namespace telviVel
{
    /// <summary>
    /// Tells the user that saving in HD needs the HD add-on; Download opens its download page (URL
    /// type 18, the one the main window opens for the same message).
    /// </summary>
    public class MVInstallHDDialog : Dialog
    {
        public MVInstallHDDialog()
        {
            DialogParts.Setup(this, App.mvEngine.MvAppTitle(),
                DialogParts.Text(Properties.Resources.MVInstallHDDialogtxtBlkInStallHD),
                DialogParts.Button("Download", btnDownload_Click),
                DialogParts.Button(Properties.Resources.MVGeneralBtnClose, (s, e) => Close()));
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            App.mvEngine.OpenServerURL(18, "");
            Close();
        }
    }
}
