using System.Globalization;
using System.Windows;
using Toolbox;

namespace telviVel
{
    /// <summary>
    /// Offers to put a shortcut to the application on the desktop; Yes asks the engine to create it.
    /// </summary>
    public class MVAddShortcut : Dialog
    {
        public MVAddShortcut()
        {
            DialogParts.Setup(this, App.mvEngine.MvAppTitle(),
                DialogParts.Text("Would you like a shortcut to " + App.mvEngine.MvAppTitle() + " on your desktop?"),
                DialogParts.Button("Yes", btnYes_Click),
                DialogParts.Button("No", (s, e) => Close()));
        }

        private void btnYes_Click(object sender, RoutedEventArgs e)
        {
            App.mvEngine.CreateDesktopShortcut(CultureInfo.CurrentUICulture.Name);
            Close();
        }
    }
}
