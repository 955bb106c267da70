// Stand-in for an outside mobile output option (a sub-add-on DLL of the mobile export tab, 004):
// MP4 video for phones. The add-on manager stand-in lists it (AddonManagerLib's MobileAddons.txt);
// the tab shows this control as the option's settings and asks it for the writer settings.
using System.IO;
using System.Windows.Controls;
using Toolbox;

namespace MobileAddon
{
    public class MobileOption : AddonUserControl
    {
        // Picture size and total bit rate (kbit/s) of each quality.
        private static readonly int[,] Qualities = { { 320, 240, 700 }, { 640, 480, 1500 }, { 1280, 720, 3000 } };

        private ComboBox m_cboQuality = new ComboBox();
        private float m_fDuration;

        public MobileOption()
        {
            for (int i = 0; i < Qualities.GetLength(0); i++)
                m_cboQuality.Items.Add(string.Format("{0}x{1}, {2} kbit/s", Qualities[i, 0], Qualities[i, 1], Qualities[i, 2]));
            m_cboQuality.SelectedIndex = 1;
            m_cboQuality.SelectionChanged += (s, e) => OnSettingsUpdated();
            Content = m_cboQuality;
        }

        public void IsMobileAddon()
        {
        }

        // Seconds of video to be saved.
        public void SetTotalTalmedorDuration(float fDur)
        {
            m_fDuration = fDur;
        }

        // Bytes: the duration times the chosen bit rate.
        public double GetEstimateTalmedorSize()
        {
            return m_fDuration * Qualities[m_cboQuality.SelectedIndex, 2] * 1000.0 / 8;
        }

        public bool CheckBeforeStartSave()
        {
            return m_fDuration > 0;
        }

        // A plain key=value file for the writer: format, picture size and bit rate.
        public void GetSaveSettingsFile(out string sPath)
        {
            int q = m_cboQuality.SelectedIndex;
            sPath = Path.Combine(Path.GetTempPath(), "MobileAddon.writer.txt");
            File.WriteAllLines(sPath, new[] { "format=mp4", "width=" + Qualities[q, 0], "height=" + Qualities[q, 1], "bitrate=" + Qualities[q, 2] });
        }

        public string GetSaveExtension()
        {
            return ".mp4";
        }
    }
}
