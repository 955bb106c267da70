using System.Windows;
using System.Windows.Controls;
using Toolbox;

namespace telviVel
{
    /// <summary>
    /// About box: the application title with the version and build the engine reports.
    /// </summary>
    public class MVAbout : Dialog
    {
        public MVAbout()
        {
            string sVersion, sBuildID;
            // The version line is built from whatever the engine returns; nothing here checks for
            // empty values.
            App.mvEngine.GetAppVersionInfo(out sVersion, out sBuildID);

            StackPanel body = new StackPanel();
            body.Children.Add(DialogParts.Text(App.mvEngine.MvAppTitle()));
            body.Children.Add(DialogParts.Text("Version " + sVersion + " (build " + sBuildID + ")"));

            // The window title and the first line both come from MvAppTitle.
            DialogParts.Setup(this, Properties.Resources.MVMainMenuItemAboutFormat(App.mvEngine.MvAppTitle()), body,
                DialogParts.Button(Properties.Resources.MVGeneralBtnClose, (s, e) => Close()));
        }
    }
}
