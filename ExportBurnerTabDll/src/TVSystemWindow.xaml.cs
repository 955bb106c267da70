#region Namespaces

using System.Windows;

using Toolbox;
#endregion

namespace ExportBurnerTabDll
{
    /// <summary>
    /// Dialog that lets the user choose the TV system (NTSC or PAL).
    /// </summary>
    public partial class TVSystemWindow : Dialog
    {
        /// <summary>
        /// Holds "NTSC" or "PAL" after OK and stays null when the dialog is cancelled or closed.
        /// </summary>
        public string _strChosenTVSys;

        /// <summary>
        /// Initializes a new instance of the TVSystemWindow class.
        /// </summary>
        public TVSystemWindow()
        {
            InitializeComponent();
        }

        private void OnNTSCChecked(object sender, RoutedEventArgs e)
        {
        }

        private void OnPALChecked(object sender, RoutedEventArgs e)
        {
        }

        private void OnOKClicked(object sender, RoutedEventArgs e)
        {
            // Anything other than NTSC counts as PAL, so confirming with neither button checked
            // reports PAL.
            if (ButtonNTSC.IsChecked.Value)
            {
                _strChosenTVSys = "NTSC";
            }
            else
            {
                _strChosenTVSys = "PAL";
            }
            this.Close();
        }

        /// <summary>
        /// Closes without touching the chosen value, so callers can treat null as a cancel.
        /// </summary>
        private void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
