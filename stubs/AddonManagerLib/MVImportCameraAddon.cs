// Stand-in for the COM server AddonManagerLib, camera side (MVImportCameraAddon): the devices are the
// folders named in CameraDevices.txt beside this DLL; their photos and videos are copied into the save folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace AddonManagerLib
{
    public interface MVImportCameraAddon
    {
        void GetSaveFolder(out string sFolder);
        void SetSaveFolder(string sFolder);
        void GetImportLatest(out bool bLatest);
        void SetImportLatest(bool bLatest);
        void SetLanguage(string sLang);
        void EnumerateDevices();
        void GetDeviceCount(out uint nCount);
        void GetDeviceNameAt(uint n, out string sName);
        void SetSelectedDeviceByIndex(uint n);
        void SearchFiles();
        void GetFilesCount(out uint nCount);
        void ImportFile(uint n, out bool bSuccess);
        void GetFailCamera(out bool bFail);
        void GetImportedFileAt(uint n, out string sFile);
        void GetImportedFilesCount(out uint nCount);
        void SaveSettings();
        void CheckDuplicateFile(out bool bDuplicated);
        void GetDuplicateFileMessage(out string sMessage);
    }

    public class MVImportCameraAddonClass : MVImportCameraAddon
    {
        private static readonly string[] MediaExtensions = { ".jpg", ".jpeg", ".png", ".bmp", ".gif", ".tif", ".tiff",
            ".mp4", ".mov", ".avi", ".wmv", ".mpg", ".mpeg", ".3gp", ".mts", ".m2ts", ".m4v" };

        private string m_sSaveFolder;
        private bool m_bImportLatest;
        private List<string[]> m_Devices = new List<string[]>();   // name, folder
        private string m_sDeviceFolder;
        private List<string> m_Found = new List<string>();
        private List<string> m_Imported = new List<string>();
        private List<string> m_Duplicates = new List<string>();
        private bool m_bFailCamera;

        private static string SettingsFile { get { return Path.Combine(MVExportMobileTabClass.Dir, "CameraDevices.txt"); } }

        // The values of the "key=" lines of the settings file.
        private static IEnumerable<string> Values(string key)
        {
            return File.ReadAllLines(SettingsFile).Where(l => l.StartsWith(key + "=")).Select(l => l.Substring(key.Length + 1));
        }

        public MVImportCameraAddonClass()
        {
            m_sSaveFolder = Values("savefolder").FirstOrDefault() ?? "";
            m_bImportLatest = Values("importlatest").FirstOrDefault() == "1";
        }

        public void GetSaveFolder(out string sFolder) { sFolder = m_sSaveFolder; }
        public void SetSaveFolder(string sFolder) { m_sSaveFolder = sFolder; }
        public void GetImportLatest(out bool bLatest) { bLatest = m_bImportLatest; }
        public void SetImportLatest(bool bLatest) { m_bImportLatest = bLatest; }

        // The messages of the stand-in are English only.
        public void SetLanguage(string sLang) { }

        // A device is connected while its folder exists.
        public void EnumerateDevices()
        {
            m_Devices = Values("device").Select(v => v.Split(new[] { '|' }, 2))
                .Select(d => new[] { d[0], Path.Combine(MVExportMobileTabClass.Dir, d[1]) })
                .Where(d => Directory.Exists(d[1])).ToList();
        }

        public void GetDeviceCount(out uint nCount) { nCount = (uint)m_Devices.Count; }
        public void GetDeviceNameAt(uint n, out string sName) { sName = m_Devices[(int)n][0]; }
        public void SetSelectedDeviceByIndex(uint n) { m_sDeviceFolder = m_Devices[(int)n][1]; }

        // The photos and videos on the device; with "import latest", only those not yet in the save folder.
        public void SearchFiles()
        {
            m_Found = Directory.GetFiles(m_sDeviceFolder, "*", SearchOption.AllDirectories)
                .Where(f => MediaExtensions.Contains(Path.GetExtension(f).ToLowerInvariant()))
                .Where(f => !m_bImportLatest || !File.Exists(Path.Combine(m_sSaveFolder, Path.GetFileName(f))))
                .OrderBy(f => f).ToList();
            m_Imported.Clear();
            m_Duplicates.Clear();
            m_bFailCamera = false;
        }

        public void GetFilesCount(out uint nCount) { nCount = (uint)m_Found.Count; }

        // A file already in the save folder is not copied again; it counts as imported and is reported as duplicate.
        public void ImportFile(uint n, out bool bSuccess)
        {
            string sTarget = Path.Combine(m_sSaveFolder, Path.GetFileName(m_Found[(int)n]));
            try
            {
                if (File.Exists(sTarget))
                    m_Duplicates.Add(Path.GetFileName(sTarget));
                else
                    File.Copy(m_Found[(int)n], sTarget);
                m_Imported.Add(sTarget);
                bSuccess = true;
            }
            catch (Exception)
            {
                // A device still there that cannot be read is not supported; a gone one must be reconnected.
                m_bFailCamera = Directory.Exists(m_sDeviceFolder);
                bSuccess = false;
            }
        }

        public void GetFailCamera(out bool bFail) { bFail = m_bFailCamera; }
        public void GetImportedFileAt(uint n, out string sFile) { sFile = m_Imported[(int)n]; }
        public void GetImportedFilesCount(out uint nCount) { nCount = (uint)m_Imported.Count; }

        public void SaveSettings()
        {
            File.WriteAllLines(SettingsFile, File.ReadAllLines(SettingsFile)
                .Where(l => !l.StartsWith("savefolder=") && !l.StartsWith("importlatest="))
                .Concat(new[] { "savefolder=" + m_sSaveFolder, "importlatest=" + (m_bImportLatest ? "1" : "0") }));
        }

        public void CheckDuplicateFile(out bool bDuplicated) { bDuplicated = m_Duplicates.Count > 0; }

        public void GetDuplicateFileMessage(out string sMessage)
        {
            sMessage = "These files were already in the save folder and were not copied again:\n" + string.Join("\n", m_Duplicates);
        }
    }
}
