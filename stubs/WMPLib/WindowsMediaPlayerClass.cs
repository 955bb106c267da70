// Stand-in for the COM library WMPLib (Windows Media Player). The program only asks the player's
// version to decide whether style previews may be shown; this stand-in answers with the version of
// the player whose behaviour it assumes (12, i.e. newer than 9).
namespace WMPLib
{
    public class WindowsMediaPlayerClass
    {
        public string IWMPPlayer3_get_versionInfo()
        {
            return "12.0.0.0";
        }
    }
}
