/*
 * Builds a fixed-size WinForms dialog whose message and button set are chosen once in the
 * constructor from the reason value. Each button runs its action and then closes the form. The
 * choice is kept in private flags that the caller reads after the dialog returns.
 * SetOwnerForEnterKeyDialog has to be called before the Enter key button is clicked for the key
 * dialog to get an owner.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using mvAppSDKLib;

namespace telviVel
{
    /// <summary>
    /// Upgrade / registration prompt shown through Utils.ShowWinForm. The message and the buttons
    /// depend on the TYPE_OF_HTML reason: upgrade prompts offer Buy now (upgrade page, sParam passed
    /// as the extra URL part, e.g. a language) and Enter key (the product key dialog, owned by the
    /// window given to SetOwnerForEnterKeyDialog); unsupported-input prompts add Remove files; the
    /// registration prompt offers Register, Later and Don't ask again. The Get...Flag methods tell
    /// the caller what was chosen. Nothing here unlocks the product: only the key dialog's engine
    /// check can.
    /// </summary>
    public class UpgradeWinForm : Form
    {
        private readonly TYPE_OF_HTML _htmlType;
        private readonly string _sParam;
        /// <summary>
        /// Stays null until SetOwnerForEnterKeyDialog runs, and EnterKey passes it on unchanged.
        /// </summary>
        private System.Windows.Window _enterKeyOwner;
        /// <summary>
        /// All four start false, and each one is set by a single button. After Close, Enter key or
        /// Buy now, every flag reads false.
        /// </summary>
        private bool _bDontAskAgain, _bRegister, _bRegisterLater, _bRemoveMedia;
        private readonly FlowLayoutPanel _buttons;

        public UpgradeWinForm(TYPE_OF_HTML htmlType) : this(htmlType, "")
        {
        }

        public UpgradeWinForm(TYPE_OF_HTML htmlType, string sParam)
        {
            _htmlType = htmlType;
            _sParam = sParam;

            Text = App.mvEngine.MvAppTitle();
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(460, 170);

            // RightToLeft flow puts the first added button at the right edge. Close therefore sits
            // rightmost, and for registration the row reads Register, Later, Don't ask again,
            // Close from left to right.
            _buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 40, Padding = new Padding(6) };
            Label lblMessage = new Label { Dock = DockStyle.Fill, Padding = new Padding(12), Text = GetMessage() };
            // Docking is laid out starting from the last added control. Adding the panel after the
            // Fill label lets the panel claim the bottom strip before the label fills the rest.
            Controls.Add(lblMessage);
            Controls.Add(_buttons);

            AddButton("Close", () => { });
            if (htmlType == TYPE_OF_HTML.PRODUCT_REGISTRATION)
            {
                AddButton("Don't ask again", () => _bDontAskAgain = true);
                AddButton("Later", () => _bRegisterLater = true);
                AddButton("Register", () => { _bRegister = true; App.mvEngine.OpenServerURL((uint)ServerURL.REGISTRATION, _sParam); });
                // Returning here keeps Enter key, Buy now and Remove files off the registration
                // prompt.
                return;
            }
            // Remove files only sets a flag. Taking the media out is left to the caller, which
            // reads GetRemoveMediaFlag.
            if (IsInputType(htmlType))
                AddButton("Remove files", () => _bRemoveMedia = true);
            AddButton("Enter key", EnterKey);
            // Buy now records no flag, so the caller cannot tell it apart from Close.
            AddButton("Buy now", () => App.mvEngine.OpenServerURL((uint)MV_SERVER_URL.MV_UPGRADE_URL, _sParam));
        }

        /// <summary>
        /// The button's action runs, then the form closes.
        /// </summary>
        private void AddButton(string text, Action action)
        {
            Button btn = new Button { Text = text, AutoSize = true };
            // The action runs before Close, so a flag is already set when the dialog returns. If
            // the action throws, Close is skipped.
            btn.Click += (s, e) => { action(); Close(); };
            _buttons.Controls.Add(btn);
        }

        private static bool IsInputType(TYPE_OF_HTML htmlType)
        {
            // These six values must match the input case group in GetMessage, so that the Remove
            // files button always comes with the message that mentions removing files.
            return htmlType == TYPE_OF_HTML.AC3_INPUT || htmlType == TYPE_OF_HTML.HD_INPUT || htmlType == TYPE_OF_HTML.HD_INPUT_ALT
                || htmlType == TYPE_OF_HTML.MPEG1 || htmlType == TYPE_OF_HTML.MPEG2 || htmlType == TYPE_OF_HTML.H264;
        }

        private string GetMessage()
        {
            string sTitle = App.mvEngine.MvAppTitle();
            // Any reason not listed here falls through to the default trial message.
            switch (_htmlType)
            {
                case TYPE_OF_HTML.PRODUCT_REGISTRATION:
                    return "Register your copy of " + sTitle + " to hear about updates and offers.";
                case TYPE_OF_HTML.INPUT_LIMITATION:
                    return "This trial version limits the number of pictures, videos and songs. Upgrade to use more.";
                case TYPE_OF_HTML.FULL_SCREEN_PREVIEW:
                    return "Full-screen preview is part of the full version of " + sTitle + ".";
                case TYPE_OF_HTML.AC3_INPUT:
                case TYPE_OF_HTML.HD_INPUT:
                case TYPE_OF_HTML.HD_INPUT_ALT:
                case TYPE_OF_HTML.MPEG1:
                case TYPE_OF_HTML.MPEG2:
                case TYPE_OF_HTML.H264:
                    return "Some of the added videos need the full version of " + sTitle + ". Upgrade, or remove these files.";
                case TYPE_OF_HTML.HD_OUTPUT:
                case TYPE_OF_HTML.OUTPUT_COMPUTER:
                case TYPE_OF_HTML.OUTPUT_IPHONE:
                case TYPE_OF_HTML.SHARE:
                    return "Saving to this format is part of the full version of " + sTitle + ".";
                case TYPE_OF_HTML.PERSONALIZE:
                    return "This personalization feature is part of the full version of " + sTitle + ".";
                case TYPE_OF_HTML.BLOCKED_STYLE:
                    return "This style is part of the full version of " + sTitle + ".";
                case TYPE_OF_HTML.EXPIRED_A:
                case TYPE_OF_HTML.EXPIRED_B:
                case TYPE_OF_HTML.EXPIRED_C:
                    return "Your trial of " + sTitle + " has ended. Buy the full version to keep using it.";
                default:
                    return "You are using a trial version of " + sTitle + ". Buy the full version, or enter your product key.";
            }
        }

        private void EnterKey()
        {
            // Runs while this form is still open. The form closes only after the key dialog
            // returns.
            App.mvEngine.RunEnterProductKeyDlg(_enterKeyOwner);
        }

        public void SetOwnerForEnterKeyDialog(System.Windows.Window owner)
        {
            _enterKeyOwner = owner;
        }

        public bool GetDontAskAgainFlag()
        {
            return _bDontAskAgain;
        }

        public bool GetRegisterFlag()
        {
            return _bRegister;
        }

        public bool GetRegisterLaterFlag()
        {
            return _bRegisterLater;
        }

        public bool GetRemoveMediaFlag()
        {
            return _bRemoveMedia;
        }

        /// <summary>
        /// True while the engine reports the product's limits as not lifted (no valid key entered).
        /// </summary>
        public bool IsFitLocked()
        {
            int nLifted;
            // Locked when the engine call returns false, or when it returns true with nLifted 0.
            // Only true with a nonzero nLifted counts as unlocked.
            return !App.mvEngine.IsLimitsLifted(out nLifted) || nLifted == 0;
        }
    }
}
