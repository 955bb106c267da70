/*
 * Shows the server's message in a read-only, scrolling text box above three radio buttons. The
 * constructor checks the button whose CONST.MVCALLIN_PERMISSION value, cast to uint, equals nType.
 * OK reads the buttons back into the same uint values. If nType matches none of the three values,
 * no button starts checked. In that case, unless the user picks one, OK leaves NotifyChoice at
 * nType.
 */
using System.Windows;
using System.Windows.Controls;
using Toolbox;
using mvLifeSaver;

namespace telviVel
{
    /// <summary>
    /// Shows the message the update server returned, and lets the user change how often the program
    /// checks. NotifyChoice is the CONST.MVCALLIN_PERMISSION value chosen; it starts at the
    /// preference passed in, so closing the dialog keeps it.
    /// </summary>
    public class MVCallinResponse : Dialog
    {
        private readonly RadioButton _rdoAuto, _rdoManual, _rdoDisable;

        public uint NotifyChoice { get; private set; }

        public MVCallinResponse(string sMessage, uint nType)
        {
            NotifyChoice = nType;
            // Each button compares nType with its own enum value cast to uint, so only a button
            // whose value equals nType starts checked.
            _rdoAuto = new RadioButton { Content = "Check automatically", IsChecked = nType == (uint)CONST.MVCALLIN_PERMISSION.MVCALLIN_PERMISSION_ENABLE_AUTO };
            _rdoManual = new RadioButton { Content = "Ask me before checking", IsChecked = nType == (uint)CONST.MVCALLIN_PERMISSION.MVCALLIN_PERMISSION_ENABLE_MANUAL };
            _rdoDisable = new RadioButton { Content = "Never check", IsChecked = nType == (uint)CONST.MVCALLIN_PERMISSION.MVCALLIN_PERMISSION_DISABLE };

            StackPanel body = new StackPanel();
            // Wrapping at a width of 420, a MaxHeight of 300 and an automatic vertical scroll bar
            // stop a long message from making the dialog grow past that size.
            body.Children.Add(new TextBox { Text = sMessage, IsReadOnly = true, TextWrapping = TextWrapping.Wrap, Width = 420, MaxHeight = 300,
                                            VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Margin = new Thickness(0, 0, 0, 8) });
            body.Children.Add(_rdoAuto);
            body.Children.Add(_rdoManual);
            body.Children.Add(_rdoDisable);

            DialogParts.Setup(this, Properties.Resources.MVMainMenuItemUpdate, body, DialogParts.Button("OK", btnOK_Click));
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // There is no final else here. If no button is checked, NotifyChoice keeps the value
            // the constructor gave it.
            if (_rdoAuto.IsChecked == true)
                NotifyChoice = (uint)CONST.MVCALLIN_PERMISSION.MVCALLIN_PERMISSION_ENABLE_AUTO;
            else if (_rdoManual.IsChecked == true)
                NotifyChoice = (uint)CONST.MVCALLIN_PERMISSION.MVCALLIN_PERMISSION_ENABLE_MANUAL;
            else if (_rdoDisable.IsChecked == true)
                NotifyChoice = (uint)CONST.MVCALLIN_PERMISSION.MVCALLIN_PERMISSION_DISABLE;
            Close();
        }
    }
}
