/*
 * Builds a prompt and three radio buttons through DialogParts, and turns the checked button into a
 * CallinPermission value only when OK is clicked; Close then returns control to the caller, which
 * reads NotifyChoice.
 */
using System.Windows;
using System.Windows.Controls;
using Toolbox;

namespace telviVel
{
    /// <summary>
    /// Asks whether the program may check for updates and news. NotifyChoice holds the choice; a
    /// dialog closed without OK keeps "ask me first" (manual).
    /// </summary>
    public class MVCallinPermissionDlg : Dialog
    {
        public enum CallinPermission
        {
            PERMISSION_ENABLE_AUTO,
            PERMISSION_ENABLE_MANUAL,
            PERMISSION_DISABLE
        }

        private readonly RadioButton _rdoAuto, _rdoManual, _rdoDisable;

        public CallinPermission NotifyChoice { get; private set; }

        public MVCallinPermissionDlg()
        {
            // This matches the manual button, which starts checked below, so the default and the
            // checked button agree.
            NotifyChoice = CallinPermission.PERMISSION_ENABLE_MANUAL;
            _rdoAuto = new RadioButton { Content = "Check automatically" };
            _rdoManual = new RadioButton { Content = "Ask me before checking", IsChecked = true };
            _rdoDisable = new RadioButton { Content = "Never check" };

            StackPanel body = new StackPanel();
            body.Children.Add(DialogParts.Text(App.mvEngine.MvAppTitle() + " can check the Internet for updates and news. Please choose:"));
            body.Children.Add(_rdoAuto);
            body.Children.Add(_rdoManual);
            body.Children.Add(_rdoDisable);

            DialogParts.Setup(this, Properties.Resources.MVMainMenuItemUpdate, body, DialogParts.Button("OK", btnOK_Click));
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is a bool?, so it is compared with true. The final else covers the manual
            // button and also the case where no button is checked, so NotifyChoice always gets one
            // of the three values.
            if (_rdoAuto.IsChecked == true)
                NotifyChoice = CallinPermission.PERMISSION_ENABLE_AUTO;
            else if (_rdoDisable.IsChecked == true)
                NotifyChoice = CallinPermission.PERMISSION_DISABLE;
            else
                NotifyChoice = CallinPermission.PERMISSION_ENABLE_MANUAL;
            // NotifyChoice is set before Close, so it is ready when the caller reads it.
            Close();
        }
    }
}
