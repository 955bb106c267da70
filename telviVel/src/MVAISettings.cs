using System.Windows;
using System.Windows.Controls;
using Toolbox;

namespace telviVel
{
    /// <summary>
    /// Artistic-intelligence choices for video: follow the style, or weigh faces, motion and
    /// brightness (each 0 to 1) when picking video parts. The caller reads m_videoData only when bOK
    /// is true.
    /// </summary>
    public class MVAISettings : Dialog
    {
        /// <summary>
        /// Each nEnable field is a flag: nonzero is on. The dialog writes back only 1 or 0.
        /// </summary>
        public struct VIDEO_SELECTION_DATA
        {
            public int nUseStyleDefault;
            public int nEnableFace;
            public double dblFaceValue;
            public int nEnableMotion;
            public double dblMotionValue;
            public int nEnableBrightness;
            public double dblBrightnessValue;
        }

        public bool bOK;
        public VIDEO_SELECTION_DATA m_videoData;

        private readonly CheckBox _chkStyleDefault, _chkFace, _chkMotion, _chkBrightness;
        private readonly Slider _sldrFace, _sldrMotion, _sldrBrightness;
        private readonly StackPanel _panelCustom = new StackPanel();

        public MVAISettings(VIDEO_SELECTION_DATA videoData)
        {
            // The struct is copied. Cancel therefore leaves the caller's data as it was, and OK
            // changes only this copy, which is read back through m_videoData.
            m_videoData = videoData;

            _chkStyleDefault = new CheckBox { Content = "Use the style's settings", IsChecked = videoData.nUseStyleDefault != 0, Margin = new Thickness(0, 0, 0, 8) };
            _chkStyleDefault.Click += (s, e) => _panelCustom.IsEnabled = _chkStyleDefault.IsChecked != true;
            // Set here as well because Click fires only on a user's click, so the starting state
            // has to match nUseStyleDefault.
            _panelCustom.IsEnabled = _chkStyleDefault.IsChecked != true;
            AddRow("Faces", videoData.nEnableFace, videoData.dblFaceValue, out _chkFace, out _sldrFace);
            AddRow("Motion", videoData.nEnableMotion, videoData.dblMotionValue, out _chkMotion, out _sldrMotion);
            AddRow("Brightness", videoData.nEnableBrightness, videoData.dblBrightnessValue, out _chkBrightness, out _sldrBrightness);

            StackPanel body = new StackPanel();
            body.Children.Add(_chkStyleDefault);
            body.Children.Add(_panelCustom);

            DialogParts.Setup(this, Properties.Resources.MVGeneralArtisticIntelligence, body,
                DialogParts.Button("OK", btnOK_Click),
                DialogParts.Button(Properties.Resources.MVGeneralBtnCancel, (s, e) => Close()));
        }

        /// <summary>
        /// Called only from the constructor. The readonly fields it fills through out may be passed
        /// by reference only there.
        /// </summary>
        private void AddRow(string sLabel, int nEnable, double dblValue, out CheckBox chk, out Slider sldr)
        {
            chk = new CheckBox { Content = sLabel, IsChecked = nEnable != 0, Width = 100, VerticalAlignment = VerticalAlignment.Center };
            // The Slider coerces Value into 0 to 1, so a stored value outside that range shows at
            // the nearer end, and OK saves the coerced value.
            sldr = new Slider { Minimum = 0, Maximum = 1, Value = dblValue, Width = 200 };
            StackPanel row = new StackPanel { Orientation = Orientation.Horizontal, Margin = new Thickness(0, 0, 0, 4) };
            row.Children.Add(chk);
            row.Children.Add(sldr);
            _panelCustom.Children.Add(row);
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // The three rows are saved even while the style's settings are in use, so they survive
            // turning that option off later.
            m_videoData.nUseStyleDefault = _chkStyleDefault.IsChecked == true ? 1 : 0;
            m_videoData.nEnableFace = _chkFace.IsChecked == true ? 1 : 0;
            m_videoData.dblFaceValue = _sldrFace.Value;
            m_videoData.nEnableMotion = _chkMotion.IsChecked == true ? 1 : 0;
            m_videoData.dblMotionValue = _sldrMotion.Value;
            m_videoData.nEnableBrightness = _chkBrightness.IsChecked == true ? 1 : 0;
            m_videoData.dblBrightnessValue = _sldrBrightness.Value;
            bOK = true;
            Close();
        }
    }
}
