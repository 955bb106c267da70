using System.Windows;
using System.Windows.Controls;
using Toolbox;

namespace telviVel
{
    /// <summary>
    /// Feedback options: whether anonymous usage information is logged and sent. OK stores the choice
    /// in the engine and in MVRTL.m_nEnableBI, which the rest of the program reads.
    /// </summary>
    public class MVFeedback : Dialog
    {
        private readonly CheckBox _chkEnable;

        public MVFeedback()
        {
            int nEnabled;
            App.mvEngine.IsEventsLogEnabled(out nEnabled);

            _chkEnable = new CheckBox { Content = "Send anonymous usage information", IsChecked = nEnabled == 1 };
            StackPanel body = new StackPanel();
            body.Children.Add(DialogParts.Text(Properties.Resources.MVMainFeedbackOptionDescription));
            body.Children.Add(_chkEnable);

            DialogParts.Setup(this, Properties.Resources.MVMainMenuItemFeedback, body,
                DialogParts.Button("OK", btnOK_Click),
                DialogParts.Button(Properties.Resources.MVGeneralBtnCancel, (s, e) => Close()));
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            int nEnable = _chkEnable.IsChecked == true ? 1 : 0;
            App.mvEngine.EnableEventsLogging(nEnable);
            App.mvEngine.m_nEnableBI = nEnable;
            Close();
        }
    }
}
