using System.Windows;
using System.Windows.Controls;
using telviVel;
using Toolbox;

namespace talmedor.Web.Common
{
    /// <summary>
    /// Message about media that needs a download. ExitState tells the caller what was chosen:
    /// 1 Download, 2 Remove the files, 0 Cancel or closed.
    /// </summary>
    public class DownloadMessageDialog : Dialog
    {
        private readonly TextBlock _txtMessage;
        private readonly Button _btnDownload;

        /// <summary>
        /// Nothing but CloseWith sets this, so a dialog closed from its title bar leaves 0 and
        /// reads as Cancel.
        /// </summary>
        public int ExitState { get; private set; }

        public bool HideDownloadBtn
        {
            // Reads true for Hidden as well as Collapsed, though the setter only ever uses
            // Collapsed or Visible.
            get { return _btnDownload.Visibility != Visibility.Visible; }
            set { _btnDownload.Visibility = value ? Visibility.Collapsed : Visibility.Visible; }
        }

        public DownloadMessageDialog()
        {
            _txtMessage = DialogParts.Text("");
            _btnDownload = DialogParts.Button("Download", (s, e) => CloseWith(1));
            DialogParts.Setup(this, App.mvEngine.MvAppTitle(), _txtMessage,
                _btnDownload,
                DialogParts.Button("Remove files", (s, e) => CloseWith(2)),
                DialogParts.Button(telviVel.Properties.Resources.MVGeneralBtnCancel, (s, e) => CloseWith(0)));
        }

        public void SetMessageText(string sText)
        {
            _txtMessage.Text = sText;
        }

        private void CloseWith(int nExitState)
        {
            // Set before Close, so the caller sees the choice as soon as the dialog returns.
            ExitState = nExitState;
            Close();
        }
    }
}
