// Stand-in for the COM server AddonManagerLib, mobile side (MVExportMobileTab): it lists the mobile
// output options of the mobile export tab (004) from MobileAddons.txt beside this DLL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AddonManagerLib
{
    public interface MVExportMobileTab
    {
        void GetAddonFlag(out uint lFlag);
        void Init();
        void SetLanguage(string sLang);
        void CheckCuda(out uint uCuda);
        void GetAddonCount(out uint nCount);
        void GetAddonTitleAt(uint n, out string sTitle);
        void GetAddonIdAt(uint n, out uint uId);
        void GetAddonId2At(uint n, out uint uId2);
        void GetAddonDescriptAt(uint n, out string sDesc);
        void IsAddonEnabled(uint n, out bool bEnabled);
        void GetTalmedorEstSize(uint n, out float fSizeByte);
        void GetAddonUIPathAt(uint n, out string sUIPath);
        void CheckFolderUsable(string sFolder, out bool bAccessible);
    }

    public class MVExportMobileTabClass : MVExportMobileTab
    {
        // one option a line: title|description|id|enabled|bytes per second|UI DLL
        private List<string[]> m_Addons = new List<string[]>();

        internal static string Dir { get { return Path.GetDirectoryName(typeof(MVExportMobileTabClass).Assembly.Location); } }

        // No source files wanted (bit 1) and no export after the save (bit 2): the tab has neither.
        public void GetAddonFlag(out uint lFlag) { lFlag = 0; }

        public void Init()
        {
            m_Addons = File.ReadAllLines(Path.Combine(Dir, "MobileAddons.txt"))
                .Where(l => l.Trim() != "" && !l.StartsWith("#"))
                .Select(l => l.Split('|')).ToList();
        }

        // The option texts come from the data file as they are.
        public void SetLanguage(string sLang) { }

        // No CUDA hardware is used by the stand-in.
        public void CheckCuda(out uint uCuda) { uCuda = 0; }

        public void GetAddonCount(out uint nCount) { nCount = (uint)m_Addons.Count; }
        public void GetAddonTitleAt(uint n, out string sTitle) { sTitle = m_Addons[(int)n][0]; }
        public void GetAddonDescriptAt(uint n, out string sDesc) { sDesc = m_Addons[(int)n][1]; }

        // An id above 32 bits is given as 0x80000000, its high part by GetAddonId2At.
        public void GetAddonIdAt(uint n, out uint uId)
        {
            ulong id = ulong.Parse(m_Addons[(int)n][2]);
            uId = id > uint.MaxValue ? 0x80000000 : (uint)id;
        }

        public void GetAddonId2At(uint n, out uint uId2) { uId2 = (uint)(ulong.Parse(m_Addons[(int)n][2]) >> 32); }
        public void IsAddonEnabled(uint n, out bool bEnabled) { bEnabled = m_Addons[(int)n][3] == "1"; }

        // The estimate for one second of video, in bytes: the duration is not known here.
        public void GetTalmedorEstSize(uint n, out float fSizeByte) { fSizeByte = float.Parse(m_Addons[(int)n][4]); }
        public void GetAddonUIPathAt(uint n, out string sUIPath) { sUIPath = Path.Combine(Dir, m_Addons[(int)n][5]); }

        // Usable when a file can be written there.
        public void CheckFolderUsable(string sFolder, out bool bAccessible)
        {
            try
            {
                string sFile = Path.Combine(sFolder, Path.GetRandomFileName());
                File.WriteAllText(sFile, "");
                File.Delete(sFile);
                bAccessible = true;
            }
            catch (Exception)
            {
                bAccessible = false;
            }
        }
    }
}
