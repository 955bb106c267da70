// Stand-in for the COM server ExportBurnerTabLib (MVExportBurnerTab, the DVD/VCD/DivX burner engine of the
// burner tab 001) and its burning device. The drives and themes come from ExportBurnerTabLib.txt beside this
// DLL. A drive is a folder: burning copies the files handed by the tab into it, one file a progress poll.
// The sources to burn along count by the sizes of their files.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;

namespace ExportBurnerTabLib
{
    public enum _MVBURNER_TV_SYSTEM { MVBURNER_SYSTEM_NTSC, MVBURNER_SYSTEM_PAL, MVBURNER_SYSTEM_UNKNOWN, MVBURNER_SYSTEM_UNREGISTERED }
    public enum _MVBURNER_BURNER_FORMAT { MVBURNER_BURNER_FORMAT_DVD, MVBURNER_BURNER_FORMAT_VCD, MVBURNER_BURNER_FORMAT_DIVX }
    public enum _MVBURNER_MEDIA_TYPE { MVBURNER_MEDIA_NULL, MVBURNER_MEDIA_CDR }
    public enum _MVBURNER_ERROR
    {
        MVBURNER_ERROR_NO_ERROR, MVBURNER_ERROR_DEVICE_BUSY, MVBURNER_ERROR_NO_MEDIUM, MVBURNER_ERROR_NOT_DVD_BURNER,
        MVBURNER_ERROR_MEDIA_NOT_BLANK, MVBURNER_ERROR_MEDIA_NOT_WRITABLE, MVBURNER_ERROR_NOT_COMPATIABLE,
        MVBURNER_ERROR_BURN_FILE_MISSING, MVBURNER_ERROR_CONFIG_MISSING, MVBURNER_ERROR_DEVICE_IN_USE,
        MVBURNER_ERROR_NO_BURNING_DEVIE, MVBURNER_ERROR_NOT_SVCD_BURNER, MVBURNER_ERROR_NOT_VCD_BURNER,
        MVBURNER_ERROR_UNKNOWN, MVBURNER_ERROR_IMPORT_FAILED, MVBURNER_ERROR_INTERNAL
    }
    public enum _MVBURNER_MEDIA_BLANK_STATE { MVBURNER_BLANK_UNKNOWN, MVBURNER_BLANK_YES, MVBURNER_BLANK_NO }
    public enum _MVBURNER_END_OF_BURN { MVBURNER_EOB_OPEN_MANUAL }
    public enum _MVBURNER_BURN_MESSAGE { MVBURN_MESSAGE_NONE, MVBURN_MESSAGE_MEDIA_EJECT }
    public enum _MVBURNER_DIVX_FORMAT { MVBURNER_DIVX_FORMAT_HOME_THEATER, MVBURNER_DIVX_FORMAT_HD, MVBURNER_DIVX_FORMAT_HOME_THEATER_WITH_SUBTITLES }
    public enum _MVBURNER_THEME_LAYOUT { MVBURNER_THEME_LAYOUT_LEFT_ANCHOR = 0, MVBURNER_THEME_LAYOUT_CENTER = 1, MVBURNER_THEME_LAYOUT_RIGHT_ANCHOR = 2 }

    public interface IDualMVExportBurnerTab
    {
        void AddBurnerFile(string sPath, _MVBURNER_MEDIA_TYPE mediaType, _MVBURNER_TV_SYSTEM tvSystem, string sName, int nFlag);
        void AddSourceFile(string sPath, long llSizeDur, bool bSelected, bool bBurnt);
        void CancelBurn();
        void CheckFolderUsable(string sFolder, out bool bWritable);
        void CreateSaveFolder();
        void DeleteSaveFolder();
        void EjectMedia(int nEndOfBurn);
        void GetAddonFlag(out uint lFlag);
        int GetBurnCancelledByUser();
        int GetBurnCompleted();
        string GetBurnProgressMessage();
        _MVBURNER_BURN_MESSAGE GetBurnProgressStatus();
        bool GetBurnSourceFlag();
        int GetBurnTerminatedByError();
        _MVBURNER_BURNER_FORMAT GetBurnerFormat();
        void GetDefaultThemeFrameIndex(ref uint nIndex);
        string GetDeviceNameAt(int n);
        bool GetDivxFlag();
        ulong GetEstimateFileSize();
        _MVBURNER_ERROR GetLastErrorCode();
        ulong GetMediaCapacity();
        double GetOverallProgressPercentage();
        int GetRecordingDevicesCount();
        string GetSaveFolder();
        string GetSaveSettingsFile();
        _MVBURNER_TV_SYSTEM GetTVSystem();
        void GetTalmedorExtension(out string sExtension);
        string GetThemeAt(int n);
        void GetThemeBackgroundFile(ref string sPath);
        void GetThemeDisplayFileAt(int n, ref string sPath);
        void GetThemeFontLabel(ref string sFont, ref uint nColor, ref int nSize, ref bool bItalic, ref int nWeight, ref int nAlign);
        void GetThemeFontTitle(ref string sFont, ref uint nColor, ref int nSize, ref bool bItalic, ref int nWeight, ref int nAlign);
        void GetThemeFrameDisplayFileAt(int n, ref string sPath);
        void GetThemeFrameFile(ref string sPath);
        void GetThemeFrameNameAt(int n, ref string sName);
        void GetThemeFrameThumbFolder(ref string sFolder);
        int GetThemeLayout();
        string GetThemePreviewFilePath(int n);
        uint GetThemesCount();
        void GetThemesFrameCount(ref int nCount);
        ulong GetTotalSourceSize();
        float GetTotalTalmedorDuration();
        void InitProject();
        int IsDeviceAndMediaCompatible();
        int IsDeviceAndMediaReady();
        void IsImageFile(string sPath, out bool bImage);
        void IsLimitsLifted(out int nLifted, out int nHasFeatureLimit);
        _MVBURNER_MEDIA_BLANK_STATE IsMediaBlank();
        void IsPurchased(out int nPurchased, out int nHasFeatureLimit);
        void LoadDevices();
        void LoadThemes();
        void LogUsageProfile(uint nTalmedorCount, string sFilePath);
        void QuitProject();
        void RemoveAllSourceFiles();
        string RotatePic(string sPath, int nRotation);
        void SetAspectRatio(int nAspectRatio);
        void SetBurnCopies(uint nCopies);
        void SetBurnSourceFlag(bool bBurnSource);
        void SetBurnToDisc(bool bToDisc);
        void SetBurnerFormat(_MVBURNER_BURNER_FORMAT format);
        void SetCustomizeTheme(bool bCustomized);
        void SetDiscTitle(string sTitle);
        void SetDivxFormat(_MVBURNER_DIVX_FORMAT format);
        void SetLangID(string sLang);
        void SetSaveFolder(string sFolder);
        void SetSelectedRecordingDeviceAt(int n);
        void SetSelectedThemeAt(int n);
        void SetTVSystem(_MVBURNER_TV_SYSTEM tvSystem);
        void SetThemeBackgroundFile(string sPath);
        void SetThemeFontLabel(string sFont, uint nColor, int nSize, bool bItalic, int nWeight, int nAlign);
        void SetThemeFontTitle(string sFont, uint nColor, int nSize, bool bItalic, int nWeight, int nAlign);
        void SetThemeFrameFile(string sPath, int nWidth, int nHeight);
        void SetTotalTalmedorDuration(float fSeconds);
        void SetWindowHandle(int hWnd);
        void StartBurn(bool bFromHDD);
        void StoreSaveSettings();
    }

    public interface MVExportBurnerTab : IDualMVExportBurnerTab
    {
    }

    public class MVExportBurnerTabClass : MVExportBurnerTab
    {
        private class ThemeFont { public string Name; public uint Color; public int Size; public bool Italic; public int Weight; public int Align; }
        private class Source { public string Path; public bool Selected; public bool Burnt; }

        private static string DataFile { get { return Path.Combine(Path.GetDirectoryName(typeof(MVExportBurnerTabClass).Assembly.Location), "ExportBurnerTabLib.txt"); } }
        // the theme pictures drawn from the data file, and the usage log
        private static string WorkDir { get { return Path.Combine(Path.GetTempPath(), "ExportBurnerTabLib"); } }

        // name|DVD or CD|capacity|folder ; name|layout|colour|default frame|title font|colour|size|label font|colour|size ; name|colour
        private List<string[]> m_Devices = new List<string[]>();
        private List<string[]> m_Themes = new List<string[]>();
        private List<string[]> m_Frames = new List<string[]>();
        private int m_nDevice = -1;
        private int m_nTheme = -1;

        private _MVBURNER_TV_SYSTEM m_TVSystem = _MVBURNER_TV_SYSTEM.MVBURNER_SYSTEM_NTSC;
        private _MVBURNER_BURNER_FORMAT m_Format = _MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_DVD;
        private _MVBURNER_DIVX_FORMAT m_DivxFormat = _MVBURNER_DIVX_FORMAT.MVBURNER_DIVX_FORMAT_HOME_THEATER;
        private float m_fDuration;
        private bool m_bBurnSource;
        private List<Source> m_Sources = new List<Source>();
        private List<string> m_BurnerFiles = new List<string>();
        private string m_sSaveFolder = "";
        private string m_sLang = "", m_sTitle = "";
        private uint m_nCopies = 1;
        private int m_nAspectRatio, m_nWindow;
        private bool m_bToDisc = true, m_bCustomized;
        private ThemeFont m_TitleFont = new ThemeFont(), m_LabelFont = new ThemeFont();
        private string m_sBackground = "", m_sFrameFile = "";
        private int m_nFrameWidth, m_nFrameHeight;

        // the running burn: its files, how many are on the disc, and the outcome
        private List<string> m_Job = new List<string>();
        private int m_nDone;
        private string m_sDiscFolder;
        private bool m_bBurning;
        private int m_nCompleted, m_nCancelled, m_nError;
        private _MVBURNER_ERROR m_LastError = _MVBURNER_ERROR.MVBURNER_ERROR_NO_ERROR;
        private _MVBURNER_BURN_MESSAGE m_Status = _MVBURNER_BURN_MESSAGE.MVBURN_MESSAGE_NONE;
        private string m_sMessage = "";

        private static List<string[]> Values(string key)
        {
            return File.ReadAllLines(DataFile).Where(l => l.StartsWith(key + "=")).Select(l => l.Substring(key.Length + 1).Split('|')).ToList();
        }

        // RRGGBB of the data file to the engine's 0x00BBGGRR
        private static uint ToColorRef(string sHex)
        {
            uint c = Convert.ToUInt32(sHex, 16);
            return ((c & 0xFF) << 16) | (c & 0xFF00) | ((c >> 16) & 0xFF);
        }

        // A 24-bit BMP of w x h in colour RRGGBB, with an edge of another colour.
        private static void WriteBmp(string sPath, int w, int h, string sFill, string sEdge, int nEdge)
        {
            int fill = Convert.ToInt32(sFill, 16), edge = Convert.ToInt32(sEdge, 16), stride = (w * 3 + 3) & ~3;
            using (BinaryWriter bw = new BinaryWriter(File.Create(sPath)))
            {
                bw.Write((short)0x4D42); bw.Write(54 + stride * h); bw.Write(0); bw.Write(54);
                bw.Write(40); bw.Write(w); bw.Write(h); bw.Write((short)1); bw.Write((short)24);
                bw.Write(0); bw.Write(stride * h); bw.Write(2835); bw.Write(2835); bw.Write(0); bw.Write(0);
                for (int y = 0; y < h; y++)
                {
                    for (int x = 0; x < w; x++)
                    {
                        int c = (x < nEdge || y < nEdge || x >= w - nEdge || y >= h - nEdge) ? edge : fill;
                        bw.Write((byte)c); bw.Write((byte)(c >> 8)); bw.Write((byte)(c >> 16));
                    }
                    for (int p = w * 3; p < stride; p++) bw.Write((byte)0);
                }
            }
        }

        private static string ThemeFile(string[] theme) { return Path.Combine(WorkDir, "theme_" + theme[0] + ".bmp"); }
        private static string FrameFile(string[] frame) { return Path.Combine(WorkDir, "frame_" + frame[0] + ".bmp"); }
        private static string ThumbFolder { get { return Path.Combine(WorkDir, "thumbs"); } }

        private string DiscFolder { get { return Path.Combine(Path.GetTempPath(), m_Devices[m_nDevice][3]); } }
        private bool HasDevice { get { return m_nDevice >= 0 && m_nDevice < m_Devices.Count; } }

        private int Fail(_MVBURNER_ERROR error)
        {
            m_LastError = error;
            return 0;
        }

        // Sources are copied to the disc and the burn is started after the save (bits 1 and 2).
        public void GetAddonFlag(out uint lFlag) { lFlag = 3; }

        // An unpaid trial copy: the feature limit applies and is neither lifted nor purchased.
        public void IsLimitsLifted(out int nLifted, out int nHasFeatureLimit) { nLifted = 0; nHasFeatureLimit = 1; }
        public void IsPurchased(out int nPurchased, out int nHasFeatureLimit) { nPurchased = 0; nHasFeatureLimit = 1; }

        public bool GetDivxFlag() { return true; }

        public void InitProject()
        {
            m_BurnerFiles.Clear();
            m_LastError = _MVBURNER_ERROR.MVBURNER_ERROR_NO_ERROR;
        }

        public void QuitProject()
        {
            CancelBurn();
            m_BurnerFiles.Clear();
        }

        public void SetLangID(string sLang) { m_sLang = sLang; }
        public void SetDiscTitle(string sTitle) { m_sTitle = sTitle; }
        public void SetBurnCopies(uint nCopies) { m_nCopies = nCopies; }
        public void SetAspectRatio(int nAspectRatio) { m_nAspectRatio = nAspectRatio; }
        public void SetBurnToDisc(bool bToDisc) { m_bToDisc = bToDisc; }
        public void SetWindowHandle(int hWnd) { m_nWindow = hWnd; }
        public void SetTVSystem(_MVBURNER_TV_SYSTEM tvSystem) { m_TVSystem = tvSystem; }
        public _MVBURNER_TV_SYSTEM GetTVSystem() { return m_TVSystem; }
        public void SetBurnerFormat(_MVBURNER_BURNER_FORMAT format) { m_Format = format; }
        public _MVBURNER_BURNER_FORMAT GetBurnerFormat() { return m_Format; }
        public void SetDivxFormat(_MVBURNER_DIVX_FORMAT format) { m_DivxFormat = format; }
        public void SetTotalTalmedorDuration(float fSeconds) { m_fDuration = fSeconds; }
        public float GetTotalTalmedorDuration() { return m_fDuration; }
        public void SetBurnSourceFlag(bool bBurnSource) { m_bBurnSource = bBurnSource; }
        public bool GetBurnSourceFlag() { return m_bBurnSource; }

        public void GetTalmedorExtension(out string sExtension)
        {
            sExtension = m_Format == _MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_DIVX ? ".avi" : ".mpg";
        }

        // Output size from the total duration and the bit rate of the disc format.
        public ulong GetEstimateFileSize()
        {
            double bytesPerSecond;
            if (m_Format == _MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_DVD) bytesPerSecond = 6200000 / 8;
            else if (m_Format == _MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_VCD) bytesPerSecond = 1374000 / 8;
            else if (m_DivxFormat == _MVBURNER_DIVX_FORMAT.MVBURNER_DIVX_FORMAT_HD) bytesPerSecond = 8000000 / 8;
            else bytesPerSecond = 4000000 / 8;
            return (ulong)(Math.Max(m_fDuration, 0f) * bytesPerSecond);
        }

        // llSizeDur is a picture's size or a video's length; the burner counts the files themselves.
        public void AddSourceFile(string sPath, long llSizeDur, bool bSelected, bool bBurnt)
        {
            m_Sources.Add(new Source { Path = sPath, Selected = bSelected, Burnt = bBurnt });
        }

        public void RemoveAllSourceFiles() { m_Sources.Clear(); }

        // The bytes of the selected source files, counted only while they go on the disc.
        public ulong GetTotalSourceSize()
        {
            return m_bBurnSource ? (ulong)m_Sources.Where(s => s.Selected && File.Exists(s.Path)).Sum(s => new FileInfo(s.Path).Length) : 0;
        }

        public void LoadDevices()
        {
            m_Devices = Values("device");
        }

        public int GetRecordingDevicesCount() { return m_Devices.Count; }
        public string GetDeviceNameAt(int n) { return m_Devices[n][0]; }
        public void SetSelectedRecordingDeviceAt(int n) { m_nDevice = n; }

        public ulong GetMediaCapacity()
        {
            return HasDevice ? ulong.Parse(m_Devices[m_nDevice][2]) : 0;
        }

        public int IsDeviceAndMediaReady()
        {
            if (!HasDevice) return Fail(_MVBURNER_ERROR.MVBURNER_ERROR_NO_BURNING_DEVIE);
            if (m_bBurning) return Fail(_MVBURNER_ERROR.MVBURNER_ERROR_DEVICE_BUSY);
            if (GetMediaCapacity() == 0) return Fail(_MVBURNER_ERROR.MVBURNER_ERROR_NO_MEDIUM);
            return 1;
        }

        // A CD writer cannot burn a DVD.
        public int IsDeviceAndMediaCompatible()
        {
            if (m_Format == _MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_DVD && m_Devices[m_nDevice][1] != "DVD")
                return Fail(_MVBURNER_ERROR.MVBURNER_ERROR_NOT_DVD_BURNER);
            return 1;
        }

        // The disc is blank while its folder is missing or empty.
        public _MVBURNER_MEDIA_BLANK_STATE IsMediaBlank()
        {
            if (!HasDevice) return _MVBURNER_MEDIA_BLANK_STATE.MVBURNER_BLANK_UNKNOWN;
            return !Directory.Exists(DiscFolder) || !Directory.EnumerateFileSystemEntries(DiscFolder).Any()
                ? _MVBURNER_MEDIA_BLANK_STATE.MVBURNER_BLANK_YES : _MVBURNER_MEDIA_BLANK_STATE.MVBURNER_BLANK_NO;
        }

        // A folder has no tray to open.
        public void EjectMedia(int nEndOfBurn) { }

        public _MVBURNER_ERROR GetLastErrorCode() { return m_LastError; }

        public void LoadThemes()
        {
            m_Themes = Values("theme");
            m_Frames = Values("frame");
            Directory.CreateDirectory(ThumbFolder);
            foreach (string[] theme in m_Themes)
                if (!File.Exists(ThemeFile(theme))) WriteBmp(ThemeFile(theme), 640, 480, theme[2], theme[2], 0);
            foreach (string[] frame in m_Frames)
                if (!File.Exists(FrameFile(frame))) WriteBmp(FrameFile(frame), 80, 66, "404040", frame[1], 6);
            string[] shades = { "808080", "909090", "A0A0A0", "B0B0B0" };
            for (int i = 0; i < shades.Length; i++)
            {
                string sThumb = Path.Combine(ThumbFolder, (i + 1) + ".bmp");
                if (!File.Exists(sThumb)) WriteBmp(sThumb, 80, 66, shades[i], shades[i], 0);
            }
        }

        public uint GetThemesCount() { return (uint)m_Themes.Count; }
        public string GetThemeAt(int n) { return m_Themes[n][0]; }
        public void GetThemeDisplayFileAt(int n, ref string sPath) { sPath = ThemeFile(m_Themes[n]); }
        public string GetThemePreviewFilePath(int n) { return ThemeFile(m_Themes[n]); }

        // Selecting a theme brings back its own fonts, frame and background.
        public void SetSelectedThemeAt(int n)
        {
            if (n < 0 || n >= m_Themes.Count) return;
            m_nTheme = n;
            string[] t = m_Themes[n];
            int layout = int.Parse(t[1]);
            m_TitleFont = new ThemeFont { Name = t[4], Color = ToColorRef(t[5]), Size = int.Parse(t[6]), Weight = 700, Align = layout };
            m_LabelFont = new ThemeFont { Name = t[7], Color = ToColorRef(t[8]), Size = int.Parse(t[9]), Weight = 400, Align = layout };
            GetThemeFrameDisplayFileAt(int.Parse(t[3]), ref m_sFrameFile);
            m_sBackground = "";
        }

        public int GetThemeLayout() { return m_nTheme < 0 ? 1 : int.Parse(m_Themes[m_nTheme][1]); }
        public void GetDefaultThemeFrameIndex(ref uint nIndex) { if (m_nTheme >= 0) nIndex = uint.Parse(m_Themes[m_nTheme][3]); }
        public void GetThemesFrameCount(ref int nCount) { nCount = m_Frames.Count; }
        public void GetThemeFrameNameAt(int n, ref string sName) { sName = m_Frames[n][0]; }

        public void GetThemeFrameDisplayFileAt(int n, ref string sPath)
        {
            sPath = (n >= 0 && n < m_Frames.Count) ? FrameFile(m_Frames[n]) : "";
        }

        public void GetThemeFrameThumbFolder(ref string sFolder) { sFolder = ThumbFolder; }
        public void GetThemeFrameFile(ref string sPath) { sPath = m_sFrameFile; }
        public void GetThemeBackgroundFile(ref string sPath) { sPath = m_sBackground; }
        public void SetThemeBackgroundFile(string sPath) { m_sBackground = sPath ?? ""; }
        public void SetCustomizeTheme(bool bCustomized) { m_bCustomized = bCustomized; }

        public void SetThemeFrameFile(string sPath, int nWidth, int nHeight)
        {
            m_sFrameFile = sPath ?? "";
            m_nFrameWidth = nWidth;
            m_nFrameHeight = nHeight;
        }

        private static void GetFont(ThemeFont f, ref string sFont, ref uint nColor, ref int nSize, ref bool bItalic, ref int nWeight, ref int nAlign)
        {
            sFont = f.Name; nColor = f.Color; nSize = f.Size; bItalic = f.Italic; nWeight = f.Weight; nAlign = f.Align;
        }

        // A font name left empty keeps the theme's font.
        private static ThemeFont SetFont(ThemeFont f, string sFont, uint nColor, int nSize, bool bItalic, int nWeight, int nAlign)
        {
            return new ThemeFont { Name = string.IsNullOrEmpty(sFont) ? f.Name : sFont, Color = nColor, Size = nSize, Italic = bItalic, Weight = nWeight, Align = nAlign };
        }

        public void GetThemeFontTitle(ref string sFont, ref uint nColor, ref int nSize, ref bool bItalic, ref int nWeight, ref int nAlign)
        {
            GetFont(m_TitleFont, ref sFont, ref nColor, ref nSize, ref bItalic, ref nWeight, ref nAlign);
        }

        public void GetThemeFontLabel(ref string sFont, ref uint nColor, ref int nSize, ref bool bItalic, ref int nWeight, ref int nAlign)
        {
            GetFont(m_LabelFont, ref sFont, ref nColor, ref nSize, ref bItalic, ref nWeight, ref nAlign);
        }

        public void SetThemeFontTitle(string sFont, uint nColor, int nSize, bool bItalic, int nWeight, int nAlign)
        {
            m_TitleFont = SetFont(m_TitleFont, sFont, nColor, nSize, bItalic, nWeight, nAlign);
        }

        public void SetThemeFontLabel(string sFont, uint nColor, int nSize, bool bItalic, int nWeight, int nAlign)
        {
            m_LabelFont = SetFont(m_LabelFont, sFont, nColor, nSize, bItalic, nWeight, nAlign);
        }

        // JPEG, PNG, BMP, GIF or TIFF, told by the first bytes of the file.
        public void IsImageFile(string sPath, out bool bImage)
        {
            byte[] head = new byte[4];
            try
            {
                using (FileStream fs = File.OpenRead(sPath)) fs.Read(head, 0, 4);
            }
            catch (Exception)
            {
                bImage = false;
                return;
            }
            string sHead = System.Text.Encoding.ASCII.GetString(head);
            bImage = (head[0] == 0xFF && head[1] == 0xD8) || sHead.Substring(1, 3) == "PNG" || sHead.StartsWith("BM")
                || sHead.StartsWith("GIF8") || sHead == "II*\0" || sHead == "MM\0*";
        }

        // The rotated copy goes into the save folder. The rotation is clockwise, in degrees or in quarter turns.
        public string RotatePic(string sPath, int nRotation)
        {
            string sRotated = Path.Combine(m_sSaveFolder, "rotated", Path.GetFileName(sPath));
            Directory.CreateDirectory(Path.GetDirectoryName(sRotated));
            using (Image img = Image.FromFile(sPath))
            {
                img.RotateFlip((RotateFlipType)((nRotation >= 90 ? nRotation / 90 : nRotation) % 4));
                img.Save(sRotated, img.RawFormat);
            }
            return sRotated;
        }

        public void CheckFolderUsable(string sFolder, out bool bWritable)
        {
            try
            {
                string sProbe = Path.Combine(sFolder, Path.GetRandomFileName());
                File.WriteAllText(sProbe, "");
                File.Delete(sProbe);
                bWritable = true;
            }
            catch (Exception)
            {
                bWritable = false;
            }
        }

        public void CreateSaveFolder()
        {
            m_sSaveFolder = Path.Combine(Path.GetTempPath(), "tmpBurnFiles_" + DateTime.Now.Ticks.ToString("x"));
            Directory.CreateDirectory(m_sSaveFolder);
        }

        public void SetSaveFolder(string sFolder) { m_sSaveFolder = sFolder; }
        public string GetSaveFolder() { return m_sSaveFolder; }

        public void DeleteSaveFolder()
        {
            if (!string.IsNullOrEmpty(m_sSaveFolder) && Directory.Exists(m_sSaveFolder))
                Directory.Delete(m_sSaveFolder, true);
        }

        public string GetSaveSettingsFile() { return Path.Combine(m_sSaveFolder, "BurnerSettings.txt"); }

        // The writer settings the program saves the outputs with.
        public void StoreSaveSettings()
        {
            string sExtension;
            GetTalmedorExtension(out sExtension);
            File.WriteAllLines(GetSaveSettingsFile(), new[] { "format=" + m_Format, "divxformat=" + m_DivxFormat,
                "tvsystem=" + m_TVSystem, "aspectratio=" + m_nAspectRatio, "extension=" + sExtension });
        }

        public void AddBurnerFile(string sPath, _MVBURNER_MEDIA_TYPE mediaType, _MVBURNER_TV_SYSTEM tvSystem, string sName, int nFlag)
        {
            m_BurnerFiles.Add(sPath);
        }

        // The burn takes the files added so far; a used disc is written anew. Burning from the hard disk
        // (bFromHDD) is the only way this stand-in burns.
        public void StartBurn(bool bFromHDD)
        {
            m_Job = m_BurnerFiles;
            m_BurnerFiles = new List<string>();
            m_nDone = m_nCompleted = m_nCancelled = m_nError = 0;
            m_LastError = _MVBURNER_ERROR.MVBURNER_ERROR_NO_ERROR;
            m_Status = _MVBURNER_BURN_MESSAGE.MVBURN_MESSAGE_NONE;
            m_sDiscFolder = m_bToDisc ? DiscFolder : Path.Combine(m_sSaveFolder, "DISC");
            if (Directory.Exists(m_sDiscFolder)) Directory.Delete(m_sDiscFolder, true);
            Directory.CreateDirectory(m_sDiscFolder);
            m_sMessage = "Starting to burn";
            m_bBurning = true;
        }

        // Each poll writes the next file to the disc, then the disc's description (title, menu, format),
        // then ejects the disc; the poll after that reports the burn completed.
        public int GetBurnCompleted()
        {
            if (!m_bBurning) return m_nCompleted;
            if (m_nDone < m_Job.Count)
            {
                string sFile = m_Job[m_nDone];
                m_sMessage = "Writing " + Path.GetFileName(sFile) + " (" + (m_nDone + 1) + "/" + m_Job.Count + ")";
                try
                {
                    File.Copy(sFile, Path.Combine(m_sDiscFolder, Path.GetFileName(sFile)), true);
                    m_nDone++;
                }
                catch (Exception ex)
                {
                    m_bBurning = false;
                    m_nError = 1;
                    m_LastError = (ex is FileNotFoundException || ex is DirectoryNotFoundException)
                        ? _MVBURNER_ERROR.MVBURNER_ERROR_BURN_FILE_MISSING : _MVBURNER_ERROR.MVBURNER_ERROR_MEDIA_NOT_WRITABLE;
                }
                return 0;
            }
            if (m_Status != _MVBURNER_BURN_MESSAGE.MVBURN_MESSAGE_MEDIA_EJECT)
            {
                string sTheme = m_nTheme < 0 ? "" : m_Themes[m_nTheme][0];
                File.WriteAllLines(Path.Combine(m_sDiscFolder, "DISC.TXT"), new[] { "title=" + m_sTitle,
                    "format=" + m_Format + (m_Format == _MVBURNER_BURNER_FORMAT.MVBURNER_BURNER_FORMAT_DIVX ? " " + m_DivxFormat : ""),
                    "tvsystem=" + m_TVSystem, "aspectratio=" + m_nAspectRatio, "copies=" + m_nCopies, "language=" + m_sLang,
                    "theme=" + sTheme + (m_bCustomized ? " (customized)" : ""), "background=" + m_sBackground,
                    "frame=" + m_sFrameFile + " " + m_nFrameWidth + "x" + m_nFrameHeight,
                    "titlefont=" + string.Join(",", m_TitleFont.Name, m_TitleFont.Color, m_TitleFont.Size, m_TitleFont.Italic, m_TitleFont.Weight, m_TitleFont.Align),
                    "labelfont=" + string.Join(",", m_LabelFont.Name, m_LabelFont.Color, m_LabelFont.Size, m_LabelFont.Italic, m_LabelFont.Weight, m_LabelFont.Align) }
                    .Concat(m_Job.Select(f => "file=" + Path.GetFileName(f))));
                m_Status = _MVBURNER_BURN_MESSAGE.MVBURN_MESSAGE_MEDIA_EJECT;
                m_sMessage = "Ejecting the disc";
                return 0;
            }
            m_bBurning = false;
            m_Status = _MVBURNER_BURN_MESSAGE.MVBURN_MESSAGE_NONE;
            m_nCompleted = 1;
            m_sMessage = "Burning completed";
            return 1;
        }

        public double GetOverallProgressPercentage()
        {
            if (m_nCompleted != 0) return 100.0;
            return 100.0 * (m_nDone + (m_Status == _MVBURNER_BURN_MESSAGE.MVBURN_MESSAGE_MEDIA_EJECT ? 1 : 0)) / (m_Job.Count + 2);
        }

        public string GetBurnProgressMessage() { return m_sMessage; }
        public _MVBURNER_BURN_MESSAGE GetBurnProgressStatus() { return m_Status; }
        public int GetBurnCancelledByUser() { return m_nCancelled; }
        public int GetBurnTerminatedByError() { return m_nError; }

        public void CancelBurn()
        {
            if (!m_bBurning) return;
            m_bBurning = false;
            m_nCancelled = 1;
            m_Status = _MVBURNER_BURN_MESSAGE.MVBURN_MESSAGE_NONE;
            m_sMessage = "Burning cancelled";
        }

        public void LogUsageProfile(uint nTalmedorCount, string sFilePath)
        {
            Directory.CreateDirectory(WorkDir);
            File.AppendAllText(Path.Combine(WorkDir, "usage.log"), DateTime.Now.ToString("s") + " burned " + nTalmedorCount + " " + sFilePath + Environment.NewLine);
        }
    }
}
