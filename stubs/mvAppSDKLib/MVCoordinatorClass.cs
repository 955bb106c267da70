// Stand-in for the video engine: the COM coclass mvAppSDKLib.MVCoordinatorClass.
//
// The real engine renders movies and is not rebuilt. This stand-in lets the program run:
// - It keeps in memory what the program hands it (sources with ids, style and its parameter
//   values, durations, titles and credits, captions, watermark, audio mix, aspect ratio, made
//   movies, folders) and answers the Get calls from that state. Values are kept by name in one
//   dictionary; names that start with "p:" belong to the project.
// - Data files beside this assembly, copied there by the build: styles.txt (styles, their groups,
//   parameters and artist music, e.g. groove.wav), addons.txt (add-ons; their DLL paths are the
//   add-on DLLs beside this assembly, next to telviVel.exe) and edition.txt (for whom and family:
//   edit it to try the netbook, basic or HP main windows; Retail/plus without it).
// - A source's format is told by its first bytes, and its size and length read from its header
//   (MediaInfo.cs); a file of no format known for its kind is refused. A video's shots start every
//   four seconds of its file.
// - Analysis, making and writing advance their progress by a quarter on each poll, up to 1.0. The
//   made movie's timeline comes from the sources and the duration settings; WriteMuveeToFile writes
//   a text file that records it. No video is drawn: previews keep a state and a clock position.
// - SaveProject/OpenProject write and read a tab-separated text file of their own; each made
//   movie of the batch gets one (movie1.rvl ...) under the work folder %TEMP%\telviVel.
// - Kept between runs in %TEMP%\telviVel\settings.txt: recent projects, the update-check
//   preference and last check, the launch count, the ask-again answers, the window position and
//   whether a session is open (a start that finds one open reports the last exit as not OK).
// - The desktop shortcut is a telviVel.url file on the desktop pointing at telviVel.exe.
// - Licence: an unpaid trial copy (not purchased, limits not lifted, every feature limited);
//   EnterKey refuses every key. The update check is due a week after the last one unless turned
//   off; it and the server calls answer as an unreachable server; URLs point at localhost.
// Numbers shared with the program's own enums are the constants below.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace mvAppSDKLib
{
    public class MVCoordinatorClass : MVCoordinator
    {
        // telviVel.API_TYPE
        private const uint ACCESS_MAIN = 0, ACCESS_SRC_VID = 1, ACCESS_SRC_MUS = 2, ACCESS_HX = 3, ACCESS_TITLE = 4, ACCESS_CREDITS = 5, ACCESS_TWEAK = 6, ACCESS_VO = 7;
        // telviVel.MV_COORD_ERR
        private const uint ERR_ALL_MEDIA_ANALYSED = 1, ERR_LTD_TOO_MANY_FILES = 2, ERR_TGT_NO_RESOURCES = 3, ERR_TC_BGIMG_MISSING = 4, ERR_WATERMARK_IMAGE_MISSING = 5;
        // telviVel.DURATION_TYPE (DURATION_PICTURES_VIDEOS is 1)
        private const uint DURATION_MUSIC = 0, DURATION_USER = 2;
        // Media collection kinds, as ClearMediaCollection takes them
        private const int COLLECTION_MUSIC = 0;
        // Limits of the unpaid trial
        private const uint MAX_IMAGES = 50, MAX_VIDEOS = 10, MAX_MUSIC = 5;
        private const int TRIAL_DAYS = 30, SKU_PLUS = 4;
        // Progress made per poll; seconds of a picture, a title or credits, a brief highlight or
        // caption, a shot of a video; days between update checks
        private const double STEP = 0.25, PICTURE_LEN = 4, TITLE_LEN = 5, BRIEF_LEN = 2, SHOT_LEN = 4, CALLIN_DAYS = 7;
        // Magic-moment range types (the program's MagicMomentBarType)
        private const uint HX_INCLUDE = 0, HX_EXCLUDE = 1, HX_NEUTRAL = 3;
        // mvLifeSaver.CONST.MVCALLIN_PERMISSION
        private const uint CALLIN_DISABLE = 0, CALLIN_MANUAL = 2;
        // Style parameter types by their number (the program's STYLE_PARAM_TYPE)
        private static readonly string[] PARAM_TYPES = { "", "checkbox", "combo", "slider", "steps", "colour", "radio" };
        // Settings kept between runs in the work folder; "running" is set while a session is open
        private static readonly string[] KEPT = { "mru", "callin", "callinlast", "launch", "askshortcut", "askreg", "window", "running" };
        // The full screen the preview is fitted into (no display is asked)
        private const int SCREEN_W = 1920, SCREEN_H = 1080;
        private const string URL = "http://localhost/telviVel/";
        private static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

        /// <summary>A loaded source: Kind 0 picture, 1 video, 2 music. Times in seconds.</summary>
        private class Src
        {
            public int Id, Kind, W, H, Rot, RedEye, Enh, Noise, Split = -1, Sel = 1, Burnt;
            public string File, Thumb = "", Name = "";
            public double Start, Stop, Dur, Fps, MinDur;

            public Src Copy() { return (Src)MemberwiseClone(); }

            public string Line()
            {
                return string.Join("\t", new object[] { Kind, Id, File, Start, Stop, Thumb, Split, RedEye, Enh, Noise, Rot, MinDur }.Select(o => Convert.ToString(o, Inv)));
            }

            public static Src Parse(string[] f)
            {
                return new Src { Kind = I(f[1]), Id = I(f[2]), File = f[3], Start = double.Parse(f[4], Inv), Stop = double.Parse(f[5], Inv), Thumb = f[6], Split = I(f[7]), RedEye = I(f[8]), Enh = I(f[9]), Noise = I(f[10]), Rot = I(f[11]), MinDur = f.Length > 12 ? double.Parse(f[12], Inv) : 0 };
            }

            private static int I(string s) { return int.Parse(s, Inv); }
        }

        /// <summary>A preview: state (PREVIEW_STATUS_TYPE) and position, in seconds for the HX and
        /// voice-over previews and as a fraction of the length for the others.</summary>
        private class Preview
        {
            public uint Access, State = (uint)PREVIEW_STATUS_TYPE.PREVIEW_STOPPED;
            public int Id;
            public double Pos, Vol = 1;
            public DateTime T0;
            public bool Secs => Access == ACCESS_HX || Access == ACCESS_VO;
        }

        private readonly string m_sDir = Path.GetDirectoryName(typeof(MVCoordinatorClass).Assembly.Location);
        private readonly string m_sWork = Path.Combine(Path.GetTempPath(), "telviVel");
        private readonly string m_sBatchDir = Path.Combine(Path.GetTempPath(), "telviVel", "batch", Guid.NewGuid().ToString("N"));
        private readonly Dictionary<string, object[]> v = new Dictionary<string, object[]>();
        private readonly Dictionary<string, Stack<KeyValuePair<string, object[]>>[]> m_undo = new Dictionary<string, Stack<KeyValuePair<string, object[]>>[]>();
        private readonly Dictionary<int, Src> m_media = new Dictionary<int, Src>();
        private readonly List<int> m_vis = new List<int>(), m_mus = new List<int>();
        private readonly Dictionary<int, double> m_analysis = new Dictionary<int, double>();
        private readonly HashSet<string> m_analysed = new HashSet<string>();
        private readonly Dictionary<uint, Preview> m_previews = new Dictionary<uint, Preview>();
        private readonly List<object[]> m_batch = new List<object[]>(), m_makeErrors = new List<object[]>(), m_missing = new List<object[]>();
        private List<Src> m_saveSrc = new List<Src>(), m_projVis = new List<Src>(), m_projMus = new List<Src>(), m_failed = new List<Src>(), m_batchSrc = new List<Src>();
        private List<string[]> m_styles = new List<string[]>(), m_params = new List<string[]>(), m_imports = new List<string[]>(), m_exports = new List<string[]>();
        private List<string> m_groups = new List<string>();
        private int m_nStyle, m_nImport, m_nExport, m_nLastId, m_nAdjust = -1, m_nBatch = -1;
        private double m_dblMake = -1, m_dblWrite = -1, m_dblHeld = -1, m_dblRecStart = -1, m_dblRecLen;
        private DateTime m_tRec;
        private bool m_bLimited, m_bLastExitOK = true;
        private uint m_uLastErr;
        private string m_sLastErr = "", m_sLang = "", m_sWriterCfg = "", m_sOutput = "", m_sMissingProj = "", m_sParamStyle = "";
        private float[] m_paramVals = new float[0];

        #region stored values and undo
        private object[] G(string k, params object[] d) { return v.TryGetValue(k, out object[] a) ? a : d; }

        /// <summary>Sets a value; a setting kept between runs is written to the settings file at once.</summary>
        private void S(string k, params object[] a)
        {
            v[k] = a;
            if (KEPT.Contains(k))
                try { File.WriteAllLines(SettingsFile, KEPT.Where(v.ContainsKey).Select(n => n + "\t" + string.Join("\t", v[n].Select(Enc)))); } catch (Exception ex) when (IoError(ex)) { }
        }

        private string SettingsFile => Path.Combine(m_sWork, "settings.txt");

        private Stack<KeyValuePair<string, object[]>>[] Stacks(string sScope)
        {
            if (!m_undo.TryGetValue(sScope, out var s))
                m_undo[sScope] = s = new[] { new Stack<KeyValuePair<string, object[]>>(), new Stack<KeyValuePair<string, object[]>>() };
            return s;
        }

        /// <summary>Sets a list value so that UndoRedo can take it back.</summary>
        private void Do(string sScope, string k, object[] a)
        {
            var s = Stacks(sScope);
            s[0].Push(new KeyValuePair<string, object[]>(k, G(k)));
            s[1].Clear();
            v[k] = a;
        }

        /// <summary>Undoes (from 0) or redoes (from 1) the last change of the scope.</summary>
        private int UndoRedo(string sScope, int nFrom)
        {
            var s = Stacks(sScope);
            if (s[nFrom].Count == 0)
                return 0;
            var e = s[nFrom].Pop();
            s[1 - nFrom].Push(new KeyValuePair<string, object[]>(e.Key, G(e.Key)));
            v[e.Key] = e.Value;
            return 1;
        }

        /// <summary>Keeps (accept) or takes back every change of the scope, then forgets them.</summary>
        private void Confirm(string sScope, int nAccept)
        {
            while (nAccept == 0 && UndoRedo(sScope, 0) == 1) { }
            m_undo.Remove(sScope);
        }

        private int Fail(uint uErr, string sWhat)
        {
            m_uLastErr = uErr; m_sLastErr = sWhat;
            return 0;
        }

        private static string Url(object sPage) { return URL + sPage; }

        private static bool IoError(Exception ex) { return ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException || ex is NotSupportedException; }
        #endregion

        #region start-up, styles and add-ons
        public void Initialize(uint p0, out int nResult)
        {
            try { m_sLang = CultureInfo.GetCultureInfo((int)p0).Name; } catch (ArgumentException) { }
            Directory.CreateDirectory(m_sWork);
            List<string[]> styles = ReadData("styles.txt");
            m_styles = styles.Where(a => a[0] != "param").ToList(); m_params = styles.Where(a => a[0] == "param" && a.Length > 5).ToList();
            List<string[]> addons = ReadData("addons.txt").Where(a => a.Length > 5 && File.Exists(Path.Combine(m_sDir, a[5]))).ToList();
            m_imports = addons.Where(a => a[0] == "import").ToList(); m_exports = addons.Where(a => a[0] == "export").ToList();
            // The kept settings; a session still marked running did not end with Shutdown.
            foreach (string[] f in ReadData(SettingsFile).Where(f => KEPT.Contains(f[0])))
                v[f[0]] = f.Skip(1).Where(x => x.Length > 0).Select(Dec).ToArray();
            m_bLastExitOK = (int)G("running", 0)[0] == 0;
            S("launch", (int)G("launch", 0)[0] + 1);
            S("running", 1);
            nResult = 1;
        }

        /// <summary>The lines of a data file beside this assembly (or of the file at a full path), split at tabs.</summary>
        private List<string[]> ReadData(string sName)
        {
            string sFile = Path.Combine(m_sDir, sName);
            if (!File.Exists(sFile))
                return new List<string[]>();
            return File.ReadAllLines(sFile).Where(l => l.Trim().Length > 0 && !l.StartsWith("#")).Select(l => l.Split('\t')).ToList();
        }

        public void Shutdown(out int nResult)
        {
            m_previews.Clear();
            m_analysis.Clear();
            m_dblMake = m_dblWrite = -1; nResult = 1;
            S("running", 0);
            try { Directory.Delete(m_sBatchDir, true); } catch (Exception ex) when (IoError(ex)) { }
        }

        public int InitImportAddonManager(string sLangName) { m_nImport = 0; return m_imports.Count > 0 ? 1 : 0; }
        public int InitExportAddonManager(string sLangName) { m_nExport = 0; return m_exports.Count > 0 ? 1 : 0; }
        public int EnumNextImportAddon() { return m_nImport < m_imports.Count ? ++m_nImport : 0; }
        public int EnumNextExportAddon() { return m_nExport < m_exports.Count ? ++m_nExport : 0; }
        public void GetImportAddonManagerCount(out uint n, out int nResult) { n = (uint)m_nImport; nResult = 1; }
        public void GetExportAddonTabsCount(out uint n, out int nResult) { n = (uint)m_nExport; nResult = 1; }

        /// <summary>Column c of loaded add-on i (1 title, 2 description, 3 id, 4 flags, 5 DLL).</summary>
        private string Addon(List<string[]> list, int nLoaded, uint i, int c, out int nResult)
        {
            nResult = i < nLoaded ? 1 : 0;
            if (nResult == 0)
                return "";
            return c == 5 ? Path.Combine(m_sDir, list[(int)i][5]) : list[(int)i][c];
        }

        private uint AddonNum(List<string[]> list, int nLoaded, uint i, int c, out int nResult)
        {
            uint.TryParse(Addon(list, nLoaded, i, c, out nResult), out uint u);
            return u;
        }

        public void GetManagerMenuStr(uint i, out string s, out int nResult) { s = Addon(m_imports, m_nImport, i, 1, out nResult); }
        public void GetImportUIDllPath(uint i, out string s, out int nResult) { s = Addon(m_imports, m_nImport, i, 5, out nResult); }
        public void GetImportAddonIdAt(uint i, out uint u, out int nResult) { u = AddonNum(m_imports, m_nImport, i, 3, out nResult); }
        public void GetImportedMediaType(uint i, out uint u, out int nResult) { u = 0; nResult = 0; }
        public void GetExportAddonTitleAt(uint i, out string s, out int nResult) { s = Addon(m_exports, m_nExport, i, 1, out nResult); }
        public void GetExportAddonDescriptionAt(uint i, out string s, out int nResult) { s = Addon(m_exports, m_nExport, i, 2, out nResult); }
        public void GetExportAddonUIPathAt(uint i, out string s, out int nResult) { s = Addon(m_exports, m_nExport, i, 5, out nResult); }
        public void GetAddonIdAt(uint i, out uint u, out int nResult) { u = AddonNum(m_exports, m_nExport, i, 3, out nResult); }
        public void GetAddonId2At(uint i, out uint u, out int nResult) { u = 0; Addon(m_exports, m_nExport, i, 3, out nResult); }
        public void GetExportAddonFlag(uint i, out uint u, out int nResult) { u = AddonNum(m_exports, m_nExport, i, 4, out nResult); }

        public void GetExportAddonIconAt(uint i, out string sDefault, out string sHover, out string sDisable, out int nResult)
        {
            // The data file names no icons.
            Addon(m_exports, m_nExport, i, 1, out nResult);
            sDefault = sHover = sDisable = "";
        }

        public void IsHDAddonExist(out bool bExist, out int nResult) { bExist = false; nResult = 1; }
        public void IsAC3AddonExist(out bool bExist, out int nResult) { bExist = false; nResult = 1; }
        public void IsQTExist(out bool bExist, out int nResult) { bExist = true; nResult = 1; }

        private string[] Style(string sName) { return m_styles.FirstOrDefault(s => s[0] == sName); }

        private string Beside(string[] a, int c) { return a != null && a.Length > c && a[c].Length > 0 ? Path.Combine(m_sDir, a[c]) : ""; }

        public void EnumNextStyle(out string sInternal, out string sLocal, out string sDescription, out string sIcon, out string sSample, out int nResult)
        {
            string[] a = m_nStyle < m_styles.Count ? m_styles[m_nStyle++] : null;
            sInternal = a?[0]; sLocal = a?[1]; sDescription = a?[2]; sIcon = a == null ? null : Beside(a, 5);
            sSample = a == null ? null : ""; nResult = a == null ? 0 : 1;
        }

        public void EnumNextTextStyle(out string s, out int nResult) { s = null; nResult = 0; }

        public int EnumerateStyleGroups()
        {
            m_groups = m_styles.Where(s => s.Length > 3).SelectMany(s => s[3].Split(',')).Select(g => g.Trim()).Where(g => g.Length > 0).Distinct().ToList();
            return m_groups.Count > 0 ? 1 : 0;
        }

        public void GetStyleGroupCount(out uint n, out int nResult) { n = (uint)m_groups.Count; nResult = 1; }
        public void GetStyleGroupName(uint i, out string s, out int nResult) { s = i < m_groups.Count ? m_groups[(int)i] : null; nResult = s == null ? 0 : 1; }

        public void IsStyleInGroup(string sGroup, string sStyle, out int bIn, out int nResult)
        {
            string[] a = Style(sStyle);
            bIn = a != null && a.Length > 3 && a[3].Split(',').Any(g => g.Trim() == sGroup) ? 1 : 0;
            nResult = a == null ? 0 : 1;
        }

        public void IsArtistStyle(string sStyle, out int bArtist, out string sMusic, out int nResult)
        {
            string[] a = Style(sStyle);
            sMusic = Beside(a, 4); bArtist = sMusic.Length > 0 ? 1 : 0; nResult = a == null ? 0 : 1;
        }

        #region style parameters
        // A style's parameters are the "param" lines of styles.txt that name it: {"param", style,
        // type, name, label, default, then a slider's minimum, maximum and their labels, or a
        // choice's options}. LoadStyleParameter makes a style the current one; the Get calls read
        // its parameters by index, SetStyleParam sets a value and ApplyStyleParams keeps the values
        // in the project ("p:sparam|style"), where they are saved with it and written with the movie.
        private List<string[]> Params(string sStyle) { return m_params.Where(p => p[1] == sStyle).ToList(); }

        private static float Default(string[] p) { return p[2] == "colour" ? Convert.ToUInt32(p[5], 16) : float.Parse(p[5], Inv); }

        /// <summary>Parameter i of the current style if it has the type; then its value is sel.</summary>
        private string[] Param(uint i, uint nType, out float sel, out int nResult)
        {
            List<string[]> l = Params(m_sParamStyle);
            string[] p = i < l.Count && (nType == 0 || nType < PARAM_TYPES.Length && l[(int)i][2] == PARAM_TYPES[nType]) ? l[(int)i] : null;
            nResult = p == null ? 0 : 1; sel = p == null ? 0 : m_paramVals[i];
            return p ?? new[] { "", "", "", "", "", "0", "0", "0", "", "" };
        }

        private static string Col(string[] p, int c) { return p.Length > c ? p[c] : ""; }

        public void SupportStyleParameter(string sStyle, out int bSuper, out int nResult) { bSuper = Params(sStyle).Count > 0 ? 1 : 0; nResult = Style(sStyle) == null ? 0 : 1; }

        public void LoadStyleParameter(string sStyle, out uint nSize, out int nResult)
        {
            List<string[]> l = Params(sStyle);
            object[] kept = G("p:sparam|" + sStyle);
            m_sParamStyle = sStyle; nSize = (uint)l.Count; nResult = Style(sStyle) == null ? 0 : 1;
            m_paramVals = kept.Length == l.Count ? kept.Cast<float>().ToArray() : l.Select(Default).ToArray();
        }

        public void GetStyleBasicParam(uint i, out uint t, out string s, out int nResult) { string[] p = Param(i, 0, out _, out nResult); t = (uint)Array.IndexOf(PARAM_TYPES, p[2]); s = p[3]; }
        public void GetStyleCheckboxParam(uint i, out int d, out int sel, out string s, out int nResult) { string[] p = Param(i, 1, out float f, out nResult); d = (int)Default(p); sel = (int)f; s = p[4]; }
        public void GetStyleColorParam(uint i, out int d, out int sel, out string s, out int nResult) { string[] p = Param(i, 5, out float f, out nResult); d = (int)Default(p); sel = (int)f; s = p[4]; }
        public void GetStyleComboParam(uint i, out int d, out int sel, out uint n, out string s, out int nResult) { string[] p = Param(i, 2, out float f, out nResult); d = (int)Default(p); sel = (int)f; n = (uint)p.Skip(6).Count(); s = p[4]; }
        public void GetStyleRadioParam(uint i, out int d, out int sel, out uint n, out string s, out int nResult) { string[] p = Param(i, 6, out float f, out nResult); d = (int)Default(p); sel = (int)f; n = (uint)p.Skip(6).Count(); s = p[4]; }

        public void GetStyleContinuousSliderParam(uint i, out float d, out float sel, out float min, out float max, out string sMin, out string sMax, out string s, out int nResult)
        {
            string[] p = Param(i, 3, out sel, out nResult);
            d = Default(p); min = float.Parse(Col(p, 6), Inv); max = float.Parse(Col(p, 7), Inv); sMin = Col(p, 8); sMax = Col(p, 9); s = p[4];
        }

        public void GetStyleDiscreteSliderParam(uint i, out int d, out int sel, out int min, out int max, out string sMin, out string sMax, out string s, out int nResult)
        {
            string[] p = Param(i, 4, out float f, out nResult);
            d = (int)Default(p); sel = (int)f; min = int.Parse(Col(p, 6), Inv); max = int.Parse(Col(p, 7), Inv); sMin = Col(p, 8); sMax = Col(p, 9); s = p[4];
        }

        public void GetStyleParamOption(uint i, uint nOp, out string s, out int nResult) { s = Col(Param(i, 0, out _, out nResult), 6 + (int)nOp); nResult = s.Length > 0 ? nResult : 0; }

        public void SetStyleParam(uint i, uint t, float f, out int nResult)
        {
            Param(i, t, out _, out nResult);
            if (nResult == 1)
                m_paramVals[i] = f;
        }

        public void ApplyStyleParams(string sStyle, out int nResult)
        {
            nResult = Style(sStyle) == null || sStyle != m_sParamStyle ? 0 : 1;
            if (nResult == 1)
                S("p:sparam|" + sStyle, m_paramVals.Cast<object>().ToArray());
        }

        /// <summary>The values opened with a project are already among its values.</summary>
        public void LoadStyleParamsInProj(out int nResult) { nResult = 1; }
        #endregion
        public void SetStyleUseDefaultParam(int n, out int nResult) { S("p:styledef", n); nResult = 1; }
        public void GetStyleUseDefaultParam(out int n, out int nResult) { n = (int)G("p:styledef", 1)[0]; nResult = 1; }
        private IEnumerable<string> Blocked() { return m_styles.Where(s => s.Length > 6 && s[6] == "blocked").Select(s => s[0]); }
        public void GetStylesBlockedList(out string s, out int nResult) { s = string.Join(",", Blocked()); nResult = 1; }
        public void GetStyleNumber(out uint nLtd, out uint nFull, out int nResult) { nFull = (uint)m_styles.Count; nLtd = nFull - (uint)Blocked().Count(); nResult = 1; }

        public void SetActiveStyle(string sStyle, out int nResult)
        {
            nResult = Style(sStyle) == null ? 0 : 1;
            if (nResult == 1)
                S("p:style", sStyle);
        }

        public void GetStyleInProj(out string s, out int nResult) { s = (string)G("p:style", "")[0]; nResult = 1; }
        public void GetDefaultStyle(out string s, out int nResult) { s = (string)G("p:style", m_styles.Count > 0 ? m_styles[0][0] : "")[0]; nResult = 1; }
        #endregion

        #region sources
        /// <summary>Reads a source's facts from its file; null if there is no such file or its format
        /// is none the stand-in knows for that kind (MediaInfo.cs).</summary>
        private Src Info(string sFile, int nKind)
        {
            if (string.IsNullOrEmpty(sFile) || !File.Exists(sFile))
            {
                Fail(ERR_TGT_NO_RESOURCES, "File not found: " + sFile);
                return null;
            }
            int w = 0, h = 0, nKinds = 0;
            double dblDur = 0, dblFps = 0;
            try { nKinds = MediaInfo.Read(sFile, ref w, ref h, ref dblDur, ref dblFps); } catch (Exception ex) when (IoError(ex)) { }
            if ((nKinds >> nKind & 1) == 0)
            {
                Fail(ERR_TGT_NO_RESOURCES, "Not a supported " + new[] { "picture", "video", "music" }[nKind] + " file: " + sFile);
                return null;
            }
            Src s = new Src { Kind = nKind, File = sFile, W = w > 0 ? w : 640, H = h > 0 ? h : 480, Fps = dblFps > 0 ? dblFps : 30 };
            // Lengths the header does not give: 10 s of video, 60 s of music.
            s.Stop = s.Dur = nKind == 0 ? 0 : dblDur > 0 ? dblDur : nKind == 1 ? 10 : 60;
            return s;
        }

        private int Load(string sFile, int nKind, out int nResult)
        {
            Src s = Info(sFile, nKind);
            nResult = s == null ? 0 : 1;
            if (s == null)
                return -1;
            s.Id = ++m_nLastId; m_media[s.Id] = s;
            return s.Id;
        }

        /// <summary>The source with this id, or an empty stand-in (and nResult 0) if none.</summary>
        private Src M(int nId, out int nResult)
        {
            nResult = m_media.TryGetValue(nId, out Src s) ? 1 : 0;
            return s ?? new Src { File = "" };
        }

        public void LoadImageSrc(string sFile, int p1, out int nId, out int nResult) { nId = Load(sFile, 0, out nResult); }
        public void LoadVideoSrc(string sFile, int p1, out int nId, out int nResult) { nId = Load(sFile, 1, out nResult); }
        public void LoadMusicSrc(string sFile, int p1, out int nId, out int nResult) { nId = Load(sFile, 2, out nResult); }

        public void ResetSourcePath(int nId, string sFile, out int nResult)
        {
            Src s = M(nId, out nResult);
            if (nResult == 1 && File.Exists(sFile))
                s.File = sFile;
            else
                nResult = 0;
        }

        public void DeleteMedia(int nId, out int nResult)
        {
            nResult = m_media.Remove(nId) ? 1 : 0;
            m_vis.Remove(nId);
            m_mus.Remove(nId);
        }

        public int DeleteAllMedia()
        {
            m_media.Clear();
            m_vis.Clear();
            m_mus.Clear();
            return 1;
        }

        public void ClearMediaCollection(int p0, out int nResult)
        {
            (p0 == COLLECTION_MUSIC ? m_mus : m_vis).Clear();
            nResult = 1;
        }

        public void AddMediaToCollection(int nId, out int nResult)
        {
            Src s = M(nId, out nResult);
            if (nResult == 1)
                (s.Kind == 2 ? m_mus : m_vis).Add(nId);
        }

        private IEnumerable<Src> Collection(List<int> ids) { return ids.Where(m_media.ContainsKey).Select(i => m_media[i]); }

        public void GetImageInfo(int nId, int bRedEye, int bAutoEnhance, int bNoiseRemove, out string sEnhancedFile, out int nWidth, out int nHeight, out string sTimeTaken, int nMaxW, int nMaxH, out uint uBuf, out uint uBufSize, out int nResult)
        {
            Src s = M(nId, out nResult);
            sEnhancedFile = s.File; nWidth = s.W; nHeight = s.H;
            sTimeTaken = nResult == 1 ? File.GetLastWriteTime(s.File).ToString("yyyy:MM:dd HH:mm:ss", Inv) : "";
            uBuf = uBufSize = 0;
        }

        public void GetVideoInfo(int nId, out string sThumb, out double dblStart, out double dblEnd, out double dblDur, out double dblFps, out uint uIs16x9, out int nWidth, out int nHeight, out int nResult)
        {
            Src s = M(nId, out nResult);
            sThumb = nResult == 1 ? VideoThumb() : ""; dblStart = s.Start; dblEnd = s.Stop; dblDur = s.Dur; dblFps = s.Fps;
            uIs16x9 = s.H > 0 && s.W / (double)s.H > 1.5 ? 1u : 0u; nWidth = s.W; nHeight = s.H;
        }

        public void QuickloadVideo(string sFile, uint dwUnsupportedFmt, out int nSupported, out int nResult) { nSupported = Info(sFile, 1) == null ? 0 : 1; nResult = 1; }

        public void GetQuickloadVideoInfo(string sFile, out string sThumb, out double dblDur, out uint uIs16x9, out int nWidth, out int nHeight, out int nResult)
        {
            Src s = Info(sFile, 1) ?? new Src();
            nResult = s.File == null ? 0 : 1; sThumb = nResult == 1 ? VideoThumb() : ""; dblDur = s.Dur;
            uIs16x9 = s.H > 0 && s.W / (double)s.H > 1.5 ? 1u : 0u; nWidth = s.W; nHeight = s.H;
        }

        /// <summary>
        /// No frame can be decoded, so every video gets the same plain grey 160x90 picture.
        /// </summary>
        private string VideoThumb()
        {
            string sFile = Path.Combine(m_sWork, "video.bmp");
            if (!File.Exists(sFile))
            {
                byte[] b = new byte[54 + 160 * 90 * 3];
                Buffer.BlockCopy(new[] { (short)0x4D42 }, 0, b, 0, 2);
                Buffer.BlockCopy(new[] { b.Length, 0, 54, 40, 160, 90 }, 0, b, 2, 24);
                Buffer.BlockCopy(new[] { (short)1, (short)24 }, 0, b, 26, 4);
                for (int i = 54; i < b.Length; i++)
                    b[i] = 0x60;
                try { Directory.CreateDirectory(m_sWork); File.WriteAllBytes(sFile, b); } catch (IOException) { } // another engine may be writing it

            }
            return sFile;
        }

        public void GetCachedVideoThumbnail(string sFile, double dStartLoc, out string sThumb, out int nResult)
        {
            nResult = File.Exists(sFile) ? 1 : 0; sThumb = nResult == 1 ? VideoThumb() : "";
        }

        /// <summary>Where the program caches a small copy of a picture.</summary>
        public void GetCachedImageThumbnail(string sFile, out string sThumb, out int nResult)
        {
            sThumb = Path.Combine(m_sWork, "thumbs", Path.GetFileNameWithoutExtension(sFile) + "_" + ((uint)sFile.ToLowerInvariant().GetHashCode()).ToString("x8") + ".jpg");
            nResult = 1;
        }

        public void CreateMVFile(string sFile, out int nResult)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sFile)));
                if (!File.Exists(sFile))
                    File.WriteAllBytes(sFile, new byte[0]);
                nResult = 1;
            }
            catch (Exception ex) when (IoError(ex))
            {
                nResult = Fail(ERR_TGT_NO_RESOURCES, ex.Message);
            }
        }

        public void LoadImageCaption(int nId, int p1, out int nResult) { M(nId, out nResult); }
        public void LoadImageOrientation(int nId, out int nRotate, out int nResult) { nRotate = M(nId, out nResult).Rot; }
        public void SetImageOrientation(int nId, int nRotate, out int nResult) { M(nId, out nResult).Rot = nRotate; }
        public void GetImageMinSegDur(int nId, out double d, out int nResult) { d = M(nId, out nResult).MinDur; }
        public void SetImageMinSegDur(int nId, double d, out int nResult) { M(nId, out nResult).MinDur = d; }
        public void GetImageIPTC(int nId, out string s, out int nResult) { s = ""; M(nId, out nResult); }

        public void SetImageCaption(int nId, string sCaption, uint nColor, string sFont, double x, double y, double w, double h, uint nAlign, uint nForAR, out int nResult)
        {
            S("icap|" + M(nId, out nResult).File, sCaption, nColor, sFont, x, y, w, h, nAlign, nForAR);
        }

        public void GetImageCaption(int nId, out string sCaption, out uint nColor, out string sFont, out double x, out double y, out double w, out double h, out uint nAlign, out uint nForAR, out int nResult)
        {
            object[] a = G("icap|" + M(nId, out nResult).File, "", 0xFFFFFFFFu, "", -1.0, -1.0, -1.0, -1.0, 9u, uint.MaxValue);
            sCaption = (string)a[0]; nColor = (uint)a[1]; sFont = (string)a[2]; x = (double)a[3]; y = (double)a[4];
            w = (double)a[5]; h = (double)a[6]; nAlign = (uint)a[7]; nForAR = (uint)a[8];
        }

        public void EnhanceImage(int nId, int nRedEye, int nAutoEnhance, int nNoiseRemove, out string sEnhancedFile, int nMaxW, int nMaxH, out uint uBuf, out uint uBufSize, out int nResult)
        {
            // Nothing is changed in the picture; the choices are kept.
            Src s = M(nId, out nResult);
            s.RedEye = nRedEye; s.Enh = nAutoEnhance; s.Noise = nNoiseRemove; sEnhancedFile = s.File; uBuf = uBufSize = 0;
        }

        public void GetLastEnhanceFlags(int nId, out int nRedEye, out int nAutoEnhance, out int nNoiseRemove, out int nResult)
        {
            Src s = M(nId, out nResult);
            nRedEye = s.RedEye; nAutoEnhance = s.Enh; nNoiseRemove = s.Noise;
        }

        public void GetImageEnhanceConfig(out int bRedEye, out int bAutoEnhance, out int bNoiseRemove, out int nResult) { bRedEye = bAutoEnhance = bNoiseRemove = 1; nResult = 1; }

        public void GetMusicInfo(int nId, out double dblStart, out double dblStop, out double dblDur, out int nBitRate, out int nProtected, out string sAlbum, out string sSong, out string sArtist, out int nResult)
        {
            Src s = M(nId, out nResult);
            dblStart = s.Start; dblStop = s.Stop; dblDur = s.Dur;
            nBitRate = nResult == 1 && s.Dur > 0 ? (int)(new FileInfo(s.File).Length * 8 / s.Dur / 1000) : 0;
            nProtected = 0; sAlbum = sArtist = ""; sSong = nResult == 1 ? Path.GetFileNameWithoutExtension(s.File) : "";
        }

        public void GetAlbumArtData(int nId, out uint unNull, out uint unAlbumArt, out uint unSize, out int nResult) { unNull = unAlbumArt = unSize = 0; M(nId, out nResult); }

        public void SetSourceClipTiming(int nId, double dStart, double dStop, out int nResult)
        {
            Src s = M(nId, out nResult);
            s.Start = dStart; s.Stop = dStop;
        }

        public void SplitSourceToClips(int nId, double dLoc, out double dblNewEnd, out int nNewId, out int nResult)
        {
            Src s = M(nId, out nResult);
            dblNewEnd = s.Stop; nNewId = -1;
            if (nResult == 0 || dLoc <= s.Start || dLoc >= s.Stop)
            {
                nResult = 0;
                return;
            }
            Src n = s.Copy();
            n.Id = nNewId = ++m_nLastId; n.Start = dLoc; n.Split = s.Split >= 0 ? s.Split : s.Id; m_media[n.Id] = n;
            s.Stop = dblNewEnd = dLoc;
        }

        public void GetTargetRectInfo(int nId, out double aL, out double aT, out double aR, out double aB, out double cL, out double cT, out double cR, out double cB, out double fL, out double fT, out double fR, out double fB, out double sL, out double sT, out double sR, out double sB, out double eL, out double eT, out double eR, out double eB, out uint uType, out int nResult)
        {
            // Without analysis the automatic rectangle is the whole picture.
            object[] a = G("rect|" + M(nId, out nResult).File, 0.0, 0.0, 1.0, 1.0, 0.0, 0.0, 1.0, 1.0, 0.0, 0.0, 1.0, 1.0, 0.1, 0.1, 0.9, 0.9, (uint)TARGET_TYPE.TARGET_TYPE_NONE);
            aL = aT = 0; aR = aB = 1;
            cL = (double)a[0]; cT = (double)a[1]; cR = (double)a[2]; cB = (double)a[3];
            fL = (double)a[4]; fT = (double)a[5]; fR = (double)a[6]; fB = (double)a[7];
            sL = (double)a[8]; sT = (double)a[9]; sR = (double)a[10]; sB = (double)a[11];
            eL = (double)a[12]; eT = (double)a[13]; eR = (double)a[14]; eB = (double)a[15];
            uType = (uint)a[16];
        }

        public void SetTargetRectInfo(int nId, double cL, double cT, double cR, double cB, double fL, double fT, double fR, double fB, double sL, double sT, double sR, double sB, double eL, double eT, double eR, double eB, uint nType, out int nResult)
        {
            S("rect|" + M(nId, out nResult).File, cL, cT, cR, cB, fL, fT, fR, fB, sL, sT, sR, sB, eL, eT, eR, eB, nType);
        }

        public void LoadDscrpTargetRects(int nId, int nLoadAnalyse, int nLoadUser, out int nResult) { M(nId, out nResult); }

        /// <summary>The movement the picture would make: from the whole picture to the given rectangle.</summary>
        public void GetMockPreviewForAutoTargetRect(int nId, double l, double t, double r, double b, out double sL, out double sT, out double sR, out double sB, out double eL, out double eT, out double eR, out double eB, out int nResult)
        {
            M(nId, out nResult);
            sL = sT = 0; sR = sB = 1;
            eL = l; eT = t; eR = r; eB = b;
        }
        #endregion

        #region analysis
        private IEnumerable<Src> Targets(int nId)
        {
            return nId == -1 ? Collection(m_vis).Concat(Collection(m_mus)) : m_media.Where(kv => kv.Key == nId).Select(kv => kv.Value);
        }

        public void AnalyseMedia(int nId, uint p1, int x, int y, int w, int h, out int nResult)
        {
            nResult = nId == -1 || m_media.ContainsKey(nId) ? 1 : 0;
            if (nResult == 1)
                m_analysis[nId] = 0;
        }

        public void GetAnalysisProgress(int nId, out double dblProgress, out int nResult)
        {
            nResult = 1;
            if (!m_analysis.TryGetValue(nId, out dblProgress))
            {
                dblProgress = Targets(nId).All(s => m_analysed.Contains(s.File)) ? 1 : 0;
                return;
            }
            m_analysis[nId] = dblProgress = Math.Min(1, dblProgress + STEP);
            if (dblProgress < 1)
                return;
            m_analysis.Remove(nId);
            if (nId == -1)
                m_failed = Targets(nId).Where(s => !File.Exists(s.File)).ToList();
            foreach (Src s in Targets(nId).Where(s => File.Exists(s.File)))
                m_analysed.Add(s.File);
        }

        public void CancelAnalysis(int nId, out int nResult) { nResult = m_analysis.Remove(nId) ? 1 : 0; }
        public void IsMediaAnalysed(int nId, out int b, out int nResult) { b = m_analysed.Contains(M(nId, out nResult).File) ? 1 : 0; }
        public void EnumFailedAnalysisMedia(out uint n, out int nResult) { n = (uint)m_failed.Count; nResult = 1; }

        public void GetFailedAnalysisMedia(uint i, out int nId, out string sFile, out int nErrHR, out int nResult)
        {
            nResult = i < m_failed.Count ? 1 : 0; nId = nResult == 1 ? m_failed[(int)i].Id : -1;
            sFile = nResult == 1 ? m_failed[(int)i].File : "";
            nErrHR = unchecked((int)0x80070002); // file not found
        }

        /// <summary>
        /// The source being analysed (MVMain asks with id 0): among those the running analysis has
        /// still to do, the one its progress has reached. Kinds 1 video, 2 picture, 3 music; id 0
        /// when no analysis runs.
        /// </summary>
        public void GetAnalysisDetails(ref int nId, out string sFile, out string sThumb, out uint nSrcType, out int nResult)
        {
            var run = m_analysis.FirstOrDefault();
            List<Src> todo = m_analysis.Count == 0 ? new List<Src>() : Targets(run.Key).Where(t => !m_analysed.Contains(t.File)).ToList();
            Src s = todo.Count == 0 ? null : todo[Math.Min(todo.Count - 1, (int)(run.Value * todo.Count))];
            nResult = s == null ? 0 : 1; nId = s?.Id ?? 0; sFile = s?.File ?? "";
            sThumb = s == null || s.Kind == 2 ? "" : s.Kind == 1 ? VideoThumb() : s.File; nSrcType = s == null ? 0u : new uint[] { 2, 1, 3 }[s.Kind];
        }

        public void RefreshAnalysisPreview(int p0, uint p1, int x, int y, int w, int h, out int nResult) { nResult = 1; }
        public void EnableAutoBackgroundAnalysis(int p0, out int nResult) { S("bganalysis", p0); nResult = 1; }
        public void IsBackgroundMediaLoadingEnabled(out int n, out int nResult) { n = 1; nResult = 1; }
        public int PauseBackgroundAnalysis() { return BackgroundAnalysis(1); }
        public int ResumeBackgroundAnalysis() { return BackgroundAnalysis(0); }

        private int BackgroundAnalysis(int nPaused)
        {
            if (m_media.Values.All(s => m_analysed.Contains(s.File)))
                return Fail(ERR_ALL_MEDIA_ANALYSED, "All media analysed");
            S("bgpaused", nPaused);
            return 1;
        }
        #endregion

        #region highlights (magic moments) and video captions
        // Kept per source file, as the engine's per-file descriptors: "hx|file|type" holds the
        // ranges {start, end} of one kind, "cap|file" the captions {start, end, text, colour, font,
        // x, y, width, height, align, for aspect ratio}. Changes can be undone until saved.
        private string HxScope(int nId) { return "hx|" + M(nId, out _).File; }
        private string HxKey(int nId, uint nType) { return HxScope(nId) + "|" + nType; }
        private string CapKey(int nId) { return "cap|" + M(nId, out _).File; }

        /// <summary>Start and end of a range or a caption.</summary>
        private static double[] Bounds(object a) { return a as double[] ?? new[] { (double)((object[])a)[0], (double)((object[])a)[1] }; }

        private double HxPos() { return m_previews.TryGetValue(ACCESS_HX, out Preview p) ? Now(p) : 0; }

        private void SetRanges(int nId, string k, IEnumerable<object> items) { Do(HxScope(nId), k, items.OrderBy(a => Bounds(a)[0]).ToArray()); }

        private int IndexAt(string k, double dPos)
        {
            object[] a = G(k);
            for (int i = 0; i < a.Length; i++)
                if (dPos >= Bounds(a[i])[0] && dPos <= Bounds(a[i])[1])
                    return i;
            return -1;
        }

        public void GetHXInfoCount(int nId, uint nType, out uint n, out int nResult) { n = (uint)G(HxKey(nId, nType)).Length; M(nId, out nResult); }

        public void GetHXInfo(int nId, uint nType, uint i, out double dblStart, out double dblEnd, out int nResult)
        {
            string k = HxKey(nId, nType);
            double[] a = i < G(k).Length ? Bounds(G(k)[i]) : null;
            nResult = a == null ? 0 : 1; dblStart = a?[0] ?? 0; dblEnd = a?[1] ?? 0;
        }

        /// <summary>Adds an include or exclude range; a neutral range instead clears both over its span.</summary>
        private void AddRange(int nId, uint nType, double s, double e, out int nResult)
        {
            e = Math.Min(e, M(nId, out nResult).Dur);
            if (nResult == 0 || e <= s)
                return;
            if (nType != HX_NEUTRAL)
                SetRanges(nId, HxKey(nId, nType), G(HxKey(nId, nType)).Append(new[] { s, e }));
            foreach (string k in nType != HX_NEUTRAL ? new string[0] : new[] { HxKey(nId, HX_INCLUDE), HxKey(nId, HX_EXCLUDE) })
                if (G(k).Select(Bounds).Any(r => r[0] < e && r[1] > s))
                    SetRanges(nId, k, G(k).Select(Bounds).SelectMany(r => new[] { new[] { r[0], Math.Min(r[1], s) }, new[] { Math.Max(r[0], e), r[1] } }).Where(r => r[1] > r[0]));
        }

        public void DoHXBrief(int nId, uint nType, out int nResult) { double p = HxPos(); AddRange(nId, nType, p, p + BRIEF_LEN, out nResult); }
        public void DoHXHeldStart(int nId, uint nType, double dblDelay, out int nResult) { m_dblHeld = Math.Max(0, HxPos() - dblDelay); M(nId, out nResult); }
        public void DoHXHeldDown(int nId, uint nType, out int nResult) { nResult = m_dblHeld < 0 ? 0 : 1; }
        public void GetHXHeldInterval(int nId, uint nType, out double s, out double e, out int nResult) { s = Math.Max(0, m_dblHeld); e = Math.Max(s, HxPos()); nResult = m_dblHeld < 0 ? 0 : 1; }

        public void DoHXHeldEnd(int nId, uint nType, out int nResult)
        {
            AddRange(nId, nType, m_dblHeld, HxPos(), out nResult);
            m_dblHeld = -1;
        }

        /// <summary>Remembers which range is being dragged; AdjustEnd gives it its new bounds.</summary>
        public void DoHXAdjustStart(int nId, uint nType, double s, double e, out int nResult) { m_nAdjust = IndexAt(HxKey(nId, nType), (s + e) / 2); nResult = m_nAdjust < 0 ? 0 : 1; }
        public void DoCaptionAdjustStart(int nId, double s, double e, out int nResult) { m_nAdjust = IndexAt(CapKey(nId), (s + e) / 2); nResult = m_nAdjust < 0 ? 0 : 1; }

        public void DoHXAdjustEnd(int nId, uint nType, double s, double e, out int nResult)
        {
            string k = HxKey(nId, nType);
            nResult = m_nAdjust >= 0 && m_nAdjust < G(k).Length ? 1 : 0;
            if (nResult == 1)
                SetRanges(nId, k, G(k).Select((a, i) => i == m_nAdjust ? new[] { s, e } : a));
        }

        public void DoCaptionAdjustEnd(int nId, double s, double e, out int nResult)
        {
            string k = CapKey(nId);
            nResult = m_nAdjust >= 0 && m_nAdjust < G(k).Length ? 1 : 0;
            if (nResult == 1)
                SetRanges(nId, k, G(k).Select((a, i) => i == m_nAdjust ? new object[] { s, e }.Concat(((object[])a).Skip(2)).ToArray() : a));
        }

        public void DoHXNeutralizeCurrent(int nId, uint nType, out int nResult)
        {
            string k = HxKey(nId, nType);
            int n = IndexAt(k, HxPos());
            nResult = n < 0 ? 0 : 1;
            if (n >= 0)
                SetRanges(nId, k, G(k).Where((a, i) => i != n));
        }

        public void DoCaptionNeutralizeCurrent(int nId, out int nResult)
        {
            string k = CapKey(nId);
            int n = IndexAt(k, HxPos());
            nResult = n < 0 ? 0 : 1;
            if (n >= 0)
                SetRanges(nId, k, G(k).Where((a, i) => i != n));
        }

        /// <summary>No picture is looked at: a video's shots start every SHOT_LEN seconds of its file, from 0.</summary>
        private static double[] Shots(Src s) { return s.Kind != 1 ? new double[0] : Enumerable.Range(0, (int)Math.Ceiling(s.Dur / SHOT_LEN)).Select(i => i * SHOT_LEN).ToArray(); }

        /// <summary>Marks the shot under the play position, within the clip.</summary>
        public void DoHXShot(int nId, uint nType, out int nResult)
        {
            Src s = M(nId, out nResult);
            double p = HxPos(), a = Shots(s).Where(b => b <= p).DefaultIfEmpty(0).Max(), z = Shots(s).Where(b => b > p).DefaultIfEmpty(s.Dur).Min();
            AddRange(nId, nType, Math.Max(a, s.Start), Math.Min(z, s.Stop), out nResult);
        }

        public void GetShotboundCount(int nId, out uint n, out int nResult) { n = (uint)Shots(M(nId, out nResult)).Length; }

        public void GetShotboundInfo(int nId, uint i, out double d, out int nResult)
        {
            double[] a = Shots(M(nId, out _));
            nResult = i < a.Length ? 1 : 0; d = nResult == 1 ? a[i] : 0;
        }

        public void ClearAllHXInfo(int nId, int nClearHL, int nClearEX, out int nResult)
        {
            M(nId, out nResult);
            if (nClearHL != 0)
                Do(HxScope(nId), HxKey(nId, HX_INCLUDE), new object[0]);
            if (nClearEX != 0)
                Do(HxScope(nId), HxKey(nId, HX_EXCLUDE), new object[0]);
        }

        public void CheckLastHiliteStatus(int nId, out int nTooLong, out int nCrossShot, out int nResult) { nTooLong = nCrossShot = 0; M(nId, out nResult); }
        public void UndoHX(int nId, out int nResult) { nResult = UndoRedo(HxScope(nId), 0); }
        public void RedoHX(int nId, out int nResult) { nResult = UndoRedo(HxScope(nId), 1); }
        public void CanUndoRedoHX(int nId, out int bUndo, out int bRedo, out int nResult) { var s = Stacks(HxScope(nId)); bUndo = s[0].Count > 0 ? 1 : 0; bRedo = s[1].Count > 0 ? 1 : 0; nResult = 1; }
        public void SaveHXInfo(int nId, out int nResult) { Confirm(HxScope(nId), 1); M(nId, out nResult); }
        public void FinalizeCaptionHXInfo(int nId, out int nResult) { M(nId, out nResult); }
        public void SaveVideoCaption(int nId, out int nResult) { M(nId, out nResult); }
        public void LoadHXInfo(int nId, out int nResult) { M(nId, out nResult); }
        public void LoadVideoCaption(int nId, out uint uAnalyzed, out int nResult) { uAnalyzed = m_analysed.Contains(M(nId, out nResult).File) ? 1u : 0u; }

        public void SeekHXFrame(int nId, int nNext, out int nResult)
        {
            Src s = M(nId, out nResult);
            SeekPreviewToPos(ACCESS_HX, Math.Max(0, HxPos() + (nNext != 0 ? 1 : -1) / s.Fps), nId, out nResult);
        }

        /// <summary>Moves to the next or previous start or end of a highlight, exclusion or caption.</summary>
        public void SeekHXSnappoint(int nId, int nNext, out int nResult)
        {
            double p = HxPos();
            var points = v.Where(kv => kv.Key.StartsWith(HxScope(nId) + "|")).SelectMany(kv => kv.Value).Concat(G(CapKey(nId))).SelectMany(Bounds);
            var next = nNext != 0 ? points.Where(x => x > p + 1e-6).DefaultIfEmpty(M(nId, out _).Stop).Min() : points.Where(x => x < p - 1e-6).DefaultIfEmpty(0).Max();
            SeekPreviewToPos(ACCESS_HX, next, nId, out nResult);
        }

        public void DoVideoCaptionBrief(int nId, string sCaption, uint nColor, string sFont, double x, double y, double w, double h, uint nAlign, uint nForAR, out int nResult)
        {
            // The caption under the play position gets the text, or a new one starts there.
            Src s = M(nId, out nResult);
            string k = CapKey(nId);
            double p = HxPos();
            int n = IndexAt(k, p);
            object[] c = n >= 0 ? (object[])G(k)[n] : new object[] { p, Math.Min(p + BRIEF_LEN, s.Dur) };
            object[] rec = { c[0], c[1], sCaption, nColor, sFont, x, y, w, h, nAlign, nForAR };
            if (nResult == 1)
                SetRanges(nId, k, G(k).Where((a, i) => i != n).Append(rec));
            S("capformat", nColor, sFont, x, y, w, h, nAlign);
        }

        public void GetVideoCaptionCount(int nId, out uint n, out int nResult) { n = (uint)G(CapKey(nId)).Length; M(nId, out nResult); }

        private object[] Caption(int nId, int i, out int nResult)
        {
            object[] a = G(CapKey(nId));
            nResult = i >= 0 && i < a.Length ? 1 : 0;
            object[] f = G("capformat", 0xFFFFFFFFu, "", -1.0, -1.0, -1.0, -1.0, 9u);
            return nResult == 1 ? (object[])a[i] : new object[] { 0.0, 0.0, "" }.Concat(f).Append(uint.MaxValue).ToArray();
        }

        public void GetVideoCaption(int nId, uint i, out double dblStart, out double dblEnd, out string sCaption, out uint nColor, out string sFont, out double x, out double y, out double w, out double h, out uint nAlign, out uint nForAR, out int nResult)
        {
            object[] c = Caption(nId, (int)i, out nResult);
            dblStart = (double)c[0]; dblEnd = (double)c[1];
            GetCaptionFormat(c, out sCaption, out nColor, out sFont, out x, out y, out w, out h, out nAlign, out nForAR);
        }

        public void GetCurVideoCaption(int nId, out string sCaption, out uint nColor, out string sFont, out double x, out double y, out double w, out double h, out uint nAlign, out uint nForAR, out int nResult)
        {
            GetCaptionFormat(Caption(nId, IndexAt(CapKey(nId), HxPos()), out _), out sCaption, out nColor, out sFont, out x, out y, out w, out h, out nAlign, out nForAR);
            M(nId, out nResult);
        }

        private static void GetCaptionFormat(object[] c, out string sCaption, out uint nColor, out string sFont, out double x, out double y, out double w, out double h, out uint nAlign, out uint nForAR)
        {
            sCaption = (string)c[2]; nColor = (uint)c[3]; sFont = (string)c[4]; x = (double)c[5]; y = (double)c[6];
            w = (double)c[7]; h = (double)c[8]; nAlign = (uint)c[9]; nForAR = (uint)c[10];
        }

        public void GetGlobalTextFormat(out uint nColor, out string sFont, out double x, out double y, out double w, out double h, out uint nAlign, out int nResult)
        {
            object[] f = G("capformat", 0xFFFFFFFFu, "", -1.0, -1.0, -1.0, -1.0, 9u);
            nColor = (uint)f[0]; sFont = (string)f[1]; x = (double)f[2]; y = (double)f[3]; w = (double)f[4]; h = (double)f[5];
            nAlign = (uint)f[6]; nResult = 1;
        }
        #endregion

        #region settings
        public void GetDurationSettings(out uint nType, out int nCusDuration, out int nPicMinDur, out int nResult)
        {
            object[] a = G("p:dur", DURATION_MUSIC, 60, 0);
            nType = (uint)a[0]; nCusDuration = (int)a[1]; nPicMinDur = (int)a[2]; nResult = 1;
        }

        public void SetDurationSettings(uint nType, int nDur, int nPicMinDur, out int nResult) { S("p:dur", nType, nDur, nPicMinDur); nResult = 1; }

        public void GetVideoSettings(out uint nSeqType, out double dblShuffle, out int nInterleavePic, out int nNoRepeatOrDropPic, out int nUseStyleDefault, out int nFace, out double dblFace, out int nMotion, out double dblMotion, out int nBrightness, out double dblBrightness, out int nVarSpeed, out int nKenBurns, out int nZoomfit, out int nResult)
        {
            object[] a = G("p:video", 0u, 0.0, 1, 0, 1, 0, 0.5, 0, 0.5, 0, 0.5, 1, 1, 0);
            nSeqType = (uint)a[0]; dblShuffle = (double)a[1]; nInterleavePic = (int)a[2]; nNoRepeatOrDropPic = (int)a[3];
            nUseStyleDefault = (int)a[4]; nFace = (int)a[5]; dblFace = (double)a[6]; nMotion = (int)a[7];
            dblMotion = (double)a[8]; nBrightness = (int)a[9]; dblBrightness = (double)a[10]; nVarSpeed = (int)a[11];
            nKenBurns = (int)a[12]; nZoomfit = (int)a[13]; nResult = 1;
        }

        public void SetVideoSettings(uint nSeqType, double dblShuffle, int nInterleavePic, int nNoRepeatOrDropPic, int nUseStyleDefault, int nFace, double dblFace, int nMotion, double dblMotion, int nBrightness, double dblBrightness, int nVarSpeed, int nKenBurns, int nZoomfit, out int nResult)
        {
            S("p:video", nSeqType, dblShuffle, nInterleavePic, nNoRepeatOrDropPic, nUseStyleDefault, nFace, dblFace, nMotion, dblMotion, nBrightness, dblBrightness, nVarSpeed, nKenBurns, nZoomfit);
            nResult = 1;
        }

        /// <summary>Text 1 is the title, text 0 the credits.</summary>
        public void GetTextSettings(int nTitle, out string sText, out uint nFontType, out uint nFontColor, out string sLogFont, out uint nBgType, out uint nBgColor, out string sBgImage, out int nUseDefaultTE, out uint nEffect, out int nEnable, out int nResult)
        {
            object[] a = G("p:text" + nTitle, "", 0u, 0xFFFFFFFFu, "", (uint)TEXTEFFECTS_BGTYPE.TEXTEFFECTSBGTYPE_FOLLOWSTYLE, 0xFF000000u, "", 1, (uint)TC_TXTEFFECTS_TYPE.TXTEFFECTS_USE_DEFAULT, 1);
            sText = (string)a[0]; nFontType = (uint)a[1]; nFontColor = (uint)a[2]; sLogFont = (string)a[3]; nBgType = (uint)a[4];
            nBgColor = (uint)a[5]; sBgImage = (string)a[6]; nUseDefaultTE = (int)a[7]; nEffect = (uint)a[8]; nEnable = (int)a[9];
            nResult = 1;
        }

        public void ApplyTextSettings(int nTitle, string sText, uint nFontType, uint nFontColor, string sLogFont, uint nBgType, uint nBgColor, string sBgImage, int nUseDefaultTE, uint nEffect, int nEnable, int nRender, out int nResult)
        {
            S("p:text" + nTitle, sText ?? "", nFontType, nFontColor, sLogFont ?? "", nBgType, nBgColor, sBgImage ?? "", nUseDefaultTE, nEffect, nEnable);
            nResult = 1;
        }

        /// <summary>isDefault 1 gives the style's mix instead of the current one.</summary>
        public void GetAudioMix(int isDefault, out double dblMusic, out double dblSoundTrack, out double dblSFX, out double dblVoiceOver, out int nResult)
        {
            object[] d = { 1.0, 0.5, 1.0, 1.0 };
            object[] a = isDefault == 1 ? d : G("p:mix", d);
            dblMusic = (double)a[0]; dblSoundTrack = (double)a[1]; dblSFX = (double)a[2]; dblVoiceOver = (double)a[3];
            nResult = 1;
        }

        public void ApplyAudioMix(double dblMusic, double dblSoundTrack, double dblSFX, double dblVoiceOver, uint nRenderType, out int nResult) { S("p:mix", dblMusic, dblSoundTrack, dblSFX, dblVoiceOver); nResult = 1; }

        public void GetAudioSettings(out int nFadeMusic, out int nUseVisTrackAudioFP, out int nAutoDetectContent, out int nResult)
        {
            object[] a = G("p:audio", 1, 0, 1);
            nFadeMusic = (int)a[0]; nUseVisTrackAudioFP = (int)a[1]; nAutoDetectContent = (int)a[2]; nResult = 1;
        }

        public void SetAudioSettings(int nFadeMusic, int nUseVisTrackAudioFP, int nAutoDetectContent, out int nResult) { S("p:audio", nFadeMusic, nUseVisTrackAudioFP, nAutoDetectContent); nResult = 1; }

        public void GetWatermarkInfo(out string sImage, out double x1, out double y1, out double x2, out double y2, out double mx, out double my, out double w, out double h, out double dOpacity, out int nResult)
        {
            object[] a = G("p:watermark", "", 0.0, 0.0, 1.0, 1.0, 0.9, 0.9, 0.15, 0.15, 1.0);
            sImage = (string)a[0];
            x1 = (double)a[1]; y1 = (double)a[2]; x2 = (double)a[3]; y2 = (double)a[4];
            mx = (double)a[5]; my = (double)a[6]; w = (double)a[7]; h = (double)a[8];
            dOpacity = (double)a[9]; nResult = 1;
        }

        public void ApplyWatermarkInfo(string sImage, double x1, double y1, double x2, double y2, double mx, double my, double w, double h, double dOpacity, out int nResult)
        {
            S("p:watermark", sImage ?? "", x1, y1, x2, y2, mx, my, w, h, dOpacity);
            nResult = 1;
        }

        public void GetCopyrightInfo(out int nEnabled, out string sText, out uint nFontColor, out string sLogFont, out uint nEffect, out uint nBgType, out uint nBgColor, out double l, out double t, out double w, out double h, out int nResult)
        {
            object[] a = G("p:copyright", 0, "", 0xFFFFFFFFu, "", (uint)TXTEFFECTS_ADDON.TXTEFFECTS_STATIC, 0u, 0x80C0C0C0u, 0.0, 0.9, 1.0, 0.1);
            nEnabled = (int)a[0]; sText = (string)a[1]; nFontColor = (uint)a[2]; sLogFont = (string)a[3]; nEffect = (uint)a[4];
            nBgType = (uint)a[5]; nBgColor = (uint)a[6];
            l = (double)a[7]; t = (double)a[8]; w = (double)a[9]; h = (double)a[10];
            nResult = 1;
        }

        public void ApplyCopyrightInfo(int nEnabled, string sText, uint nFontColor, string sLogFont, uint nEffect, uint nBgType, uint nBgColor, double l, double t, double w, double h, out int nResult)
        {
            S("p:copyright", nEnabled, sText ?? "", nFontColor, sLogFont ?? "", nEffect, nBgType, nBgColor, l, t, w, h);
            nResult = 1;
        }

        public void GetAspectRatio(out uint u, out int nResult) { u = (uint)G("p:aspect", 0u)[0]; nResult = 1; }
        public void ApplyAspectRatio(uint u, out int nResult) { S("p:aspect", u); nResult = 1; }

        public void GetLastStoreFolder(uint nType, out string s, out int nResult) { s = (string)G("folder|" + nType, Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments))[0]; nResult = 1; }
        public void SetLastStoreFolder(uint nType, string s, out int nResult) { S("folder|" + nType, s ?? ""); nResult = 1; }
        #endregion

        #region making and writing
        private object[] Timeline() { return G("tl"); }
        private double[] Seg(int i) { return (double[])Timeline()[i]; }
        private double Duration() { return Timeline().Length == 0 ? 0 : Seg(Timeline().Length - 1)[2]; }

        /// <summary>
        /// Lays the pictures and videos of the collection end to end: a video for its clip, a
        /// picture for its own or the set minimum time (4 s if none). The lengths are then scaled
        /// to the music's length or the user's duration, as the duration settings say. A segment is
        /// {source id, start, end, source start, source end, is video}.
        /// </summary>
        private object[] Build()
        {
            GetDurationSettings(out uint nType, out int nUser, out int nPicMin, out _);
            List<Src> vis = Collection(m_vis).ToList();
            double[] len = vis.Select(s => s.Kind == 1 ? s.Stop - s.Start : s.MinDur > 0 ? s.MinDur : nPicMin > 0 ? nPicMin : PICTURE_LEN).ToArray();
            double dblMusic = Collection(m_mus).Sum(s => s.Stop - s.Start), dblSum = len.Sum();
            double dblTarget = nType == DURATION_USER && nUser > 0 ? nUser : nType == DURATION_MUSIC && dblMusic > 0 ? dblMusic : dblSum;
            double k = dblSum > 0 ? dblTarget / dblSum : 0, t = 0;
            var tl = new List<object>();
            for (int i = 0; i < vis.Count; i++)
            {
                tl.Add(new double[] { vis[i].Id, t, t + len[i] * k, vis[i].Start, vis[i].Kind == 1 ? vis[i].Start + Math.Min(len[i], len[i] * k) : 0, vis[i].Kind });
                t += len[i] * k;
            }
            return tl.ToArray();
        }

        private int Make()
        {
            m_makeErrors.Clear();
            var missing = Collection(m_vis).Concat(Collection(m_mus)).Where(s => !File.Exists(s.File)).Select(s => new object[] { ERR_TGT_NO_RESOURCES, 0u, s.File }).ToList();
            if (!Collection(m_vis).Any())
                missing.Add(new object[] { ERR_TGT_NO_RESOURCES, 0u, "no pictures or videos" });
            string sMark = (string)G("p:watermark", "")[0];
            if (sMark.Length > 0 && !File.Exists(sMark))
                missing.Add(new object[] { ERR_WATERMARK_IMAGE_MISSING, 0u, sMark });
            foreach (int nText in new[] { 0, 1 })
            {
                GetTextSettings(nText, out _, out _, out _, out _, out uint nBg, out _, out string sBg, out _, out _, out _, out _);
                if (nBg == (uint)TEXTEFFECTS_BGTYPE.TEXTEFFECTSBGTYPE_IMAGE && !File.Exists(sBg))
                    missing.Add(new object[] { ERR_TC_BGIMG_MISSING, (uint)nText, sBg });
            }
            m_makeErrors.AddRange(missing);
            if (m_makeErrors.Count > 0)
                return Fail((uint)m_makeErrors[0][0], (string)m_makeErrors[0][2]);

            Confirm("tl", 1);
            S("tl", Build());
            S("p:made", Duration());
            var all = Collection(m_vis).ToList();
            m_bLimited = all.Count(s => s.Kind == 0) > MAX_IMAGES || all.Count(s => s.Kind == 1) > MAX_VIDEOS || m_mus.Count > MAX_MUSIC;
            m_dblMake = 0;
            return 1;
        }

        public void MakeMuveeForPreview(int bCacheToBatch, int nIncludeAll, out int nResult)
        {
            nResult = Make();
            if (nResult == 0 || bCacheToBatch == 0)
                return;
            // A made movie joins the batch with a project of its own; made again unchanged, it stays one.
            List<string> lines = ProjectLines(Collection(m_vis).Concat(Collection(m_mus)));
            if (m_nBatch >= 0 && File.Exists((string)m_batch[m_nBatch][1]) && File.ReadAllLines((string)m_batch[m_nBatch][1]).SequenceEqual(lines))
                return;
            string sProj = Path.Combine(m_sBatchDir, "movie" + (m_batch.Count + 1) + ".rvl");
            WriteProject(sProj, lines);
            m_batch.Add(new object[] { "", sProj, "", Collection(m_vis).FirstOrDefault(s => s.Kind == 0)?.File ?? "", DateTime.Now.ToString("g", Inv), G("p:style", "")[0], (int)Duration(), G("p:aspect", 0u)[0], 0, 0 });
            m_nBatch = m_batch.Count - 1;
        }

        public int MakeMuveeForWriting() { return Make(); }
        public int CancelMakeMuvee() { m_dblMake = -1; return 1; }

        public void GetMakeProgress(int p0, out double dblProgress, out int nResult)
        {
            nResult = m_dblMake < 0 ? 0 : 1;
            if (m_bLimited)
                nResult = Fail(ERR_LTD_TOO_MANY_FILES, "More sources than the trial allows");
            dblProgress = m_dblMake = nResult == 0 ? -1 : Math.Min(1, m_dblMake + STEP);
        }

        public void GetMakeErrorCount(out uint n, out int nResult) { n = (uint)m_makeErrors.Count; nResult = 1; }

        public void GetMakeErrorDetails(uint i, out uint nErr, out uint nErrData, out string sErrData, out int nResult)
        {
            nResult = i < m_makeErrors.Count ? 1 : 0;
            object[] e = nResult == 1 ? m_makeErrors[(int)i] : new object[] { 0u, 0u, "" };
            nErr = (uint)e[0]; nErrData = (uint)e[1]; sErrData = (string)e[2];
        }

        public void GetMuveeForPreviewDuration(out double d, out int nResult) { d = Duration(); nResult = Timeline().Length > 0 ? 1 : 0; }
        public void PrepareWriter(string sCfg, out int nResult) { m_sWriterCfg = sCfg ?? ""; nResult = 1; }

        /// <summary>
        /// The movie is not rendered: the file written records the timeline and what goes with it.
        /// </summary>
        public void WriteMuveeToFile(string sPath, uint p1, int x, int y, int w, int h, out int nResult)
        {
            if (Timeline().Length == 0)
            {
                nResult = Fail(ERR_TGT_NO_RESOURCES, "Nothing made to write");
                return;
            }
            GetTextSettings(1, out string sTitle, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _);
            GetTextSettings(0, out string sCredits, out _, out _, out _, out _, out _, out _, out _, out _, out _, out _);
            Func<string, string> text = t => t.Replace("\\", "\\\\").Replace("\t", "\\t").Replace("\r", "\\r").Replace("\n", "\\n");
            var lines = new List<string> { "telviVel movie (stand-in engine: the timeline of the made movie)", "style\t" + G("p:style", "")[0], "duration\t" + Duration().ToString(Inv), "aspect\t" + G("p:aspect", 0u)[0], "writer\t" + m_sWriterCfg, "title\t" + text(sTitle), "credits\t" + text(sCredits), "watermark\t" + G("p:watermark", "")[0], "style parameters\t" + string.Join("\t", G("p:sparam|" + G("p:style", "")[0]).Select(o => Convert.ToString(o, Inv))) };
            lines.AddRange(Timeline().Cast<double[]>().Select(s => string.Join("\t", new object[] { s[5] == 1 ? "video" : "picture", s[1], s[2], M((int)s[0], out _).File, s[3], s[4] }.Select(o => Convert.ToString(o, Inv)))));
            lines.AddRange(Collection(m_mus).Select(s => string.Join("\t", new object[] { "music", s.File, s.Start, s.Stop }.Select(o => Convert.ToString(o, Inv)))));
            object[] vo = G("p:vo");
            for (int i = 0; i + 2 < vo.Length; i += 3)
                lines.Add(string.Join("\t", new object[] { "voiceover", vo[i], vo[i + 1], vo[i + 2] }.Select(o => Convert.ToString(o, Inv))));
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sPath)));
                File.WriteAllLines(sPath, lines);
            }
            catch (Exception ex) when (IoError(ex))
            {
                nResult = Fail(ERR_TGT_NO_RESOURCES, ex.Message);
                return;
            }
            m_sOutput = sPath;
            if (m_nBatch >= 0 && m_nBatch < m_batch.Count)
                m_batch[m_nBatch][2] = sPath;
            m_dblWrite = 0; nResult = 1;
        }

        public void GetWritingProgress(out double dblProgress, out int nResult)
        {
            nResult = m_dblWrite < 0 ? 0 : 1;
            dblProgress = m_dblWrite = nResult == 0 ? -1 : Math.Min(1, m_dblWrite + STEP);
            if (dblProgress >= 1)
                m_dblWrite = -1;
        }

        public int CancelWriteMuvee()
        {
            if (m_dblWrite >= 0 && File.Exists(m_sOutput))
                File.Delete(m_sOutput);
            m_dblWrite = -1;
            return 1;
        }

        public void RefreshWritingPreview(uint p0, int x, int y, int w, int h, out int nResult) { nResult = 1; }
        public void GetLastError(out uint uErr, out int nErrData) { uErr = m_uLastErr; nErrData = 0; }
        public string GetLastErrorDetails() { return m_sLastErr; }
        public string GetLastCoreError() { return ""; }
        public void GetPostMakeStatus(out uint nStatus, out int bAlert, out string sTip, out int nResult) { nStatus = 0; bAlert = 0; sTip = ""; nResult = 1; }
        #endregion

        #region previews
        private double Length(Preview p)
        {
            Src s = M(p.Id, out _);
            // A source music preview plays the trimmed part of the song.
            return p.Access == ACCESS_TITLE || p.Access == ACCESS_CREDITS ? TITLE_LEN : p.Access == ACCESS_SRC_MUS ? s.Stop - s.Start : p.Access == ACCESS_HX || p.Access == ACCESS_SRC_VID ? s.Dur : Duration();
        }

        /// <summary>The position now: a playing preview moves with the clock and ends at its end.</summary>
        private double Now(Preview p)
        {
            if (p.State == (uint)PREVIEW_STATUS_TYPE.PREVIEW_PLAYING)
            {
                double dblLen = Length(p), dblEnd = p.Secs ? dblLen : 1, d = (DateTime.Now - p.T0).TotalSeconds;
                p.T0 = DateTime.Now;
                p.Pos = Math.Min(dblEnd, p.Pos + (p.Secs ? d : dblLen > 0 ? d / dblLen : 1));
                if (p.Pos >= dblEnd)
                    p.State = (uint)PREVIEW_STATUS_TYPE.PREVIEW_END;
            }
            return p.Pos;
        }

        private Preview P(uint nAccess, out int nResult)
        {
            nResult = m_previews.TryGetValue(nAccess, out Preview p) ? 1 : 0;
            return p ?? new Preview();
        }

        public void SetupPreview(uint nAccess, uint p1, int x, int y, int w, int h, int nId, out int nResult)
        {
            m_previews[nAccess] = new Preview { Access = nAccess, Id = nId, Vol = P(nAccess, out _).Vol };
            nResult = 1;
        }

        public void StartPreview(uint nAccess, int nId, out int nResult)
        {
            Preview p = P(nAccess, out nResult);
            if (nResult == 0 || Length(p) <= 0)
            {
                nResult = 0;
                return;
            }
            if (p.State == (uint)PREVIEW_STATUS_TYPE.PREVIEW_END)
                p.Pos = 0;
            p.State = (uint)PREVIEW_STATUS_TYPE.PREVIEW_PLAYING; p.T0 = DateTime.Now;
        }

        public void PausePreview(uint nAccess, out double dblPos, int nId, out int nResult)
        {
            Preview p = P(nAccess, out nResult);
            dblPos = Now(p);
            if (nResult == 1 && p.State == (uint)PREVIEW_STATUS_TYPE.PREVIEW_PLAYING)
                p.State = (uint)PREVIEW_STATUS_TYPE.PREVIEW_PAUSED;
        }

        public void StopPreview(uint nAccess, int nId, out int nResult)
        {
            Preview p = P(nAccess, out nResult);
            p.State = (uint)PREVIEW_STATUS_TYPE.PREVIEW_STOPPED; p.Pos = 0;
        }

        public void ShutdownPreview(uint nAccess, int nId, out int nResult) { nResult = m_previews.Remove(nAccess) ? 1 : 0; }

        public void SeekPreviewToPos(uint nAccess, double dblPos, int nId, out int nResult)
        {
            Preview p = P(nAccess, out nResult);
            Now(p);
            p.Pos = Math.Max(0, Math.Min(dblPos, p.Secs ? Length(p) : 1));
            if (p.State == (uint)PREVIEW_STATUS_TYPE.PREVIEW_END)
                p.State = (uint)PREVIEW_STATUS_TYPE.PREVIEW_PAUSED;
        }

        public void GetPreviewPos(uint nAccess, out double dblPos, int nId, out int nResult) { dblPos = Now(P(nAccess, out nResult)); }

        public void GetPreviewStatus(uint nAccess, int nId, out uint nState, out int nResult)
        {
            Preview p = P(nAccess, out nResult);
            Now(p);
            nState = nResult == 1 ? p.State : (uint)PREVIEW_STATUS_TYPE.PREVIEW_INVALID;
        }

        public void SetPreviewVolume(uint nAccess, double dblVl, int nId, out int nResult) { P(nAccess, out nResult).Vol = dblVl; }
        public void GetPreviewVolume(uint nAccess, out double dblVl, int nId, out int nResult) { dblVl = P(nAccess, out nResult).Vol; }
        public void RefreshPreview(uint nAccess, uint p1, int x, int y, int w, int h, int nId, out int nResult) { P(nAccess, out nResult); }
        public void SwitchMESFullScreen(uint p0, int bOn, out int nResult) { P(p0, out nResult); }

        public void GetFullScreenRects(uint nARType, out int nScreenW, out int nScreenH, out int nLeft, out int nTop, out int nW, out int nH, out int nResult)
        {
            // Aspect ratio 0 is 4:3, otherwise 16:9; the preview is centred in the screen.
            nScreenW = SCREEN_W;
            nScreenH = SCREEN_H;
            double dblAR = nARType == 0 ? 4.0 / 3 : 16.0 / 9;
            nW = (int)Math.Min(SCREEN_W, SCREEN_H * dblAR); nH = (int)(nW / dblAR); nLeft = (SCREEN_W - nW) / 2;
            nTop = (SCREEN_H - nH) / 2; nResult = 1;
        }

        public void SuspendSession(out int nResult)
        {
            foreach (Preview p in m_previews.Values.Where(p => p.State == (uint)PREVIEW_STATUS_TYPE.PREVIEW_PLAYING))
                PausePreview(p.Access, out _, p.Id, out _);
            nResult = 1;
        }

        public void ResumeSession(out int nResult) { nResult = 1; }

        // The system mixer is not reached; the values the program sets are kept.
        public void SetupVistaAppMixerVolume(string sMuteEvent, string sVolumeEvent, out int nResult) { nResult = 1; }
        public void AdjustVistaAppMixerVolume(double dblVl, out int nResult) { S("mixer", G("mixer", 0, 1.0)[0], dblVl); nResult = 1; }
        public void MuteVistaAppMixerVolume(int p0, out int nResult) { S("mixer", p0, G("mixer", 0, 1.0)[1]); nResult = 1; }
        public void GetVistaAppMixerVolume(out int nMute, out double dblVl, out int nResult) { nMute = (int)G("mixer", 0, 1.0)[0]; dblVl = (double)G("mixer", 0, 1.0)[1]; nResult = 1; }
        #endregion

        #region timeline tweaks
        private double TlPos() { return m_previews.TryGetValue(ACCESS_TWEAK, out Preview p) ? Now(p) * Duration() : 0; }

        private int SegAt(double dblLoc)
        {
            object[] tl = Timeline();
            for (int i = 0; i < tl.Length; i++)
                if (dblLoc < Seg(i)[2] || i == tl.Length - 1)
                    return i;
            return -1;
        }

        private void SegInfo(double dblLoc, out int nSrcID, out double dblSrcLoc, out double dblSrcStart, out double dblSrcEnd, out int nIsVideo, out int nResult)
        {
            int i = SegAt(dblLoc);
            nResult = i < 0 ? 0 : 1;
            double[] s = i < 0 ? new double[6] : Seg(i);
            nSrcID = (int)s[0]; dblSrcStart = s[3]; dblSrcEnd = s[4];
            dblSrcLoc = s[5] == 1 ? Math.Min(s[4], s[3] + dblLoc - s[1]) : 0; nIsVideo = (int)s[5];
        }

        public void GetTLSegBoundCount(out uint n, out int nResult) { n = (uint)Timeline().Length; nResult = 1; }
        public void GetTLSegBoundInfo(uint i, out double d, out int nResult) { nResult = i < Timeline().Length ? 1 : 0; d = nResult == 1 ? Seg((int)i)[1] : Duration(); }
        public void GetTLSegSrcInfo(double dblLoc, out int nSrcID, out double dblSrcLoc, out double dblSrcStart, out double dblSrcEnd, out int nIsVideo, out int nResult) { SegInfo(dblLoc, out nSrcID, out dblSrcLoc, out dblSrcStart, out dblSrcEnd, out nIsVideo, out nResult); }

        public void GetTLSegCurInfo(out int nSrcID, out double dblLoc, out double dblSrcLoc, out double dblSrcStart, out double dblSrcEnd, out int nIsVideo, out int nResult)
        {
            dblLoc = TlPos();
            SegInfo(dblLoc, out nSrcID, out dblSrcLoc, out dblSrcStart, out dblSrcEnd, out nIsVideo, out nResult);
        }

        /// <summary>The source of the collection used least in the movie, other than the current one.</summary>
        public void GetBestTweakCandidate(int nContrast, out int nSrcID, out double dblStart, out double dblEnd, out int nIsVideo, out int nResult)
        {
            int i = SegAt(TlPos());
            double[] cur = i < 0 ? new double[6] : Seg(i);
            Src s = Collection(m_vis).Where(c => c.Id != (int)cur[0]).OrderBy(c => Timeline().Count(t => (int)((double[])t)[0] == c.Id)).FirstOrDefault();
            nResult = s == null ? 0 : 1; nSrcID = s?.Id ?? -1; nIsVideo = s?.Kind == 1 ? 1 : 0; dblStart = s?.Start ?? 0;
            dblEnd = nIsVideo == 1 ? Math.Min(s.Stop, s.Start + cur[4] - cur[3]) : 0;
        }

        public void AutoTweak(int nContrast, out int nResult)
        {
            GetBestTweakCandidate(nContrast, out int nSrc, out double s, out double e, out _, out nResult);
            if (nResult == 1)
                ManualTweak(nSrc, s, e, out nResult);
        }

        /// <summary>The segment under the tweak preview's position shows the given source instead.</summary>
        public void ManualTweak(int nNewSrcID, double dblStart, double dblEnd, out int nResult)
        {
            int i = SegAt(TlPos());
            Src s = M(nNewSrcID, out nResult);
            if (i < 0 || nResult == 0)
            {
                nResult = 0;
                return;
            }
            double[] cur = Seg(i);
            Do("tl", "tl", Timeline().Select((t, n) => n == i ? new[] { s.Id, cur[1], cur[2], dblStart, dblEnd, s.Kind == 1 ? 1 : 0 } : t).ToArray());
        }

        public void UndoTweak(out int nResult) { nResult = UndoRedo("tl", 0); }
        public void RedoTweak(out int nResult) { nResult = UndoRedo("tl", 1); }
        public void CanUndoRedoTweak(out int nUndo, out int nRedo, out int nResult) { nUndo = Stacks("tl")[0].Count > 0 ? 1 : 0; nRedo = Stacks("tl")[1].Count > 0 ? 1 : 0; nResult = 1; }
        public void ConfirmAllTweaks(int nAccept, out int nResult) { Confirm("tl", nAccept); nResult = 1; }
        #endregion

        #region voice-over
        // "p:vo" holds the recorded clips as {start, end, file} triples on the movie's time line.
        // No sound is captured: a clip is the stretch of time it was recorded over.
        private double VoPos() { return m_previews.TryGetValue(ACCESS_VO, out Preview p) ? Now(p) : 0; }

        public void SetupRecordDevice(out int nResult) { nResult = 1; }
        public void GetMicAmplitude(out int nAmp, out int nResult) { nAmp = 0; nResult = 1; }

        public void StartRecord(out int nResult) { m_dblRecStart = VoPos(); m_tRec = DateTime.Now; nResult = 1; }

        public void StopRecord(out double dblDur, out int bOverlapped, out int nResult)
        {
            nResult = m_dblRecStart < 0 ? 0 : 1;
            dblDur = m_dblRecLen = nResult == 0 ? 0 : Math.Min((DateTime.Now - m_tRec).TotalSeconds, Math.Max(0, Duration() - m_dblRecStart));
            object[] vo = G("p:vo");
            bOverlapped = 0;
            for (int i = 0; i + 2 < vo.Length; i += 3)
                if ((double)vo[i] < m_dblRecStart + dblDur && (double)vo[i + 1] > m_dblRecStart)
                    bOverlapped = 1;
        }

        public void CancelRecord(out int nResult) { m_dblRecStart = -1; nResult = 1; }

        public void AddRecordClip(out int nResult)
        {
            nResult = m_dblRecStart < 0 ? 0 : 1;
            if (nResult == 1)
                Do("vo", "p:vo", G("p:vo").Concat(new object[] { m_dblRecStart, m_dblRecStart + m_dblRecLen, "" }).ToArray());
            m_dblRecStart = -1;
        }

        public void RemoveRecordClip(out double dblLoc, out int nResult)
        {
            object[] vo = G("p:vo");
            double p = VoPos();
            int n = -1;
            for (int i = 0; i + 2 < vo.Length; i += 3)
                if ((double)vo[i] <= p && p <= (double)vo[i + 1])
                    n = i;
            nResult = n < 0 ? 0 : 1; dblLoc = n < 0 ? 0 : (double)vo[n];
            if (n >= 0)
                Do("vo", "p:vo", vo.Where((o, i) => i < n || i > n + 2).ToArray());
        }

        public void GetRecordClipsCount(out uint n, out int nResult) { n = (uint)G("p:vo").Length / 3; nResult = 1; }

        public void GetRecordClipsInfo(uint i, out double dblStart, out double dblEnd, out string sFile, out int nResult)
        {
            object[] vo = G("p:vo");
            nResult = i * 3 + 2 < vo.Length ? 1 : 0; dblStart = nResult == 1 ? (double)vo[i * 3] : 0;
            dblEnd = nResult == 1 ? (double)vo[i * 3 + 1] : 0; sFile = nResult == 1 ? (string)vo[i * 3 + 2] : "";
        }

        public void ClearAllRecords(out int nResult) { Do("vo", "p:vo", new object[0]); nResult = 1; }
        public void ConfirmAllRecords(int bAccept, out int nResult) { Confirm("vo", bAccept); nResult = 1; }
        public void UndoRecord(out int nResult) { nResult = UndoRedo("vo", 0); }
        public void RedoRecord(out int nResult) { nResult = UndoRedo("vo", 1); }
        public void CanUndoRedoRecord(out int bUndo, out int bRedo, out int nResult) { bUndo = Stacks("vo")[0].Count > 0 ? 1 : 0; bRedo = Stacks("vo")[1].Count > 0 ? 1 : 0; nResult = 1; }
        #endregion

        #region projects
        // A project file: a header line with the format version, one line per project value
        // ("p:name", then each value as a type letter and its text), one line per source ("src").
        private const int PROJECT_VERSION = 1;

        private static string Enc(object o)
        {
            return o is string s ? "s" + Uri.EscapeDataString(s) : (o is int ? "i" : o is uint ? "u" : o is float ? "f" : "d") + Convert.ToString(o, Inv);
        }

        private static object Dec(string s)
        {
            string t = s.Substring(1);
            switch (s[0])
            {
                case 's': return Uri.UnescapeDataString(t);
                case 'i': return int.Parse(t, Inv);
                case 'u': return uint.Parse(t, Inv);
                case 'f': return float.Parse(t, Inv);
                default: return double.Parse(t, Inv);
            }
        }

        private List<string> ProjectLines(IEnumerable<Src> srcs)
        {
            var lines = new List<string> { "telviVel project\t" + PROJECT_VERSION };
            lines.AddRange(v.Where(kv => kv.Key.StartsWith("p:")).OrderBy(kv => kv.Key).Select(kv => kv.Key + "\t" + string.Join("\t", kv.Value.Select(Enc))));
            lines.AddRange(srcs.Select(s => "src\t" + s.Line()));
            return lines;
        }

        private int WriteProject(string sFile, List<string> lines)
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(sFile)));
                File.WriteAllLines(sFile, lines);
                return 1;
            }
            catch (Exception ex) when (IoError(ex))
            {
                return Fail(ERR_TGT_NO_RESOURCES, ex.Message);
            }
        }

        /// <summary>Reads a project file; null if it is missing or not a project.</summary>
        private Dictionary<string, object[]> ReadProject(string sFile, out List<Src> srcs, out int nVersion)
        {
            srcs = new List<Src>(); nVersion = 0;
            string[] lines = File.Exists(sFile) ? File.ReadAllLines(sFile) : new string[0];
            if (lines.Length == 0 || !lines[0].StartsWith("telviVel project\t"))
                return null;
            nVersion = int.Parse(lines[0].Split('\t')[1], Inv);
            var values = new Dictionary<string, object[]>();
            foreach (string[] f in lines.Skip(1).Select(l => l.Split('\t')))
            {
                if (f[0] == "src")
                    srcs.Add(Src.Parse(f));
                else if (f[0].StartsWith("p:"))
                    values[f[0]] = f.Skip(1).Where(s => s.Length > 0).Select(Dec).ToArray();
            }
            return values;
        }

        public void NewProject(out int nResult)
        {
            foreach (string k in v.Keys.Where(k => k.StartsWith("p:")).ToList())
                v.Remove(k);
            m_undo.Remove("vo");
            m_projVis.Clear();
            m_projMus.Clear();
            nResult = 1;
        }

        public void ClearSrcForSaveProj(int nSourceType, out int nResult)
        {
            m_saveSrc.RemoveAll(s => (s.Kind == 2) == (nSourceType == COLLECTION_MUSIC));
            nResult = 1;
        }

        private void AddForSave(int nId, Action<Src> set, out int nResult)
        {
            Src s = M(nId, out nResult).Copy();
            set(s);
            if (nResult == 1)
                m_saveSrc.Add(s);
        }

        public void AddVideoForSaveProj(int nId, string sThumb, int nSplitParentID, out int nResult) { AddForSave(nId, s => { s.Thumb = sThumb ?? ""; s.Split = nSplitParentID; }, out nResult); }
        public void AddImageForSaveProj(int nId, int nRedEye, int nAutoEnhance, int nNoiseRemove, out int nResult) { AddForSave(nId, s => { s.RedEye = nRedEye; s.Enh = nAutoEnhance; s.Noise = nNoiseRemove; }, out nResult); }
        public void AddMusicForSaveProj(int nId, out int nResult) { AddForSave(nId, s => { }, out nResult); }

        public void SaveProject(string sFile, out int nMajor, out int nMinor, out int nResult)
        {
            nMajor = PROJECT_VERSION; nMinor = 0; nResult = WriteProject(sFile, ProjectLines(m_saveSrc));
        }

        public void OpenProject(string sFile, out int bWarnForward, out int bWarnRewind, int nSilent, out int nResult)
        {
            var values = ReadProject(sFile, out List<Src> srcs, out int nVersion);
            bWarnForward = (int)SRC_WARNING_TYPE.SRC_TYPE_NO_WARN_S;
            bWarnRewind = (int)(nVersion > PROJECT_VERSION ? SRC_WARNING_TYPE.SRC_TYPE_WARN_NEWER_VERSION : SRC_WARNING_TYPE.SRC_TYPE_NO_WARN_S);
            nResult = values == null ? Fail(ERR_TGT_NO_RESOURCES, "Not a project: " + sFile) : 1;
            if (values == null)
                return;
            NewProject(out _);
            foreach (var kv in values)
                v[kv.Key] = kv.Value;
            m_projVis = srcs.Where(s => s.Kind != 2).ToList(); m_projMus = srcs.Where(s => s.Kind == 2).ToList();
            // The sources come back under the ids saved with them, and make up the collection.
            m_vis.Clear();
            m_mus.Clear();
            foreach (Src p in srcs.Where(p => Register(p, p.File, p.Id) != null))
                (p.Kind == 2 ? m_mus : m_vis).Add(p.Id);
        }

        /// <summary>Loads a project source from sFile under the id nId, with its saved clip and picture settings (a picture's own duration too).</summary>
        private Src Register(Src p, string sFile, int nId)
        {
            Src s = Info(sFile, p.Kind);
            if (s == null)
                return null;
            s.Id = nId; s.Start = p.Start; s.Stop = Math.Min(p.Stop, s.Dur); s.Rot = p.Rot; s.RedEye = p.RedEye; s.Enh = p.Enh;
            s.Noise = p.Noise; s.Split = p.Split; s.Thumb = p.Thumb; s.MinDur = p.MinDur;
            m_media[nId] = s;
            m_nLastId = Math.Max(m_nLastId, nId);
            return s;
        }

        public void GetSrcCountInProj(out uint nVis, out uint nMus, out int nResult) { nVis = (uint)m_projVis.Count; nMus = (uint)m_projMus.Count; nResult = 1; }

        private Src ProjSrc(List<Src> list, uint i, out int nResult)
        {
            nResult = i < list.Count ? 1 : 0;
            return nResult == 1 ? list[(int)i] : new Src { File = "" };
        }

        public void GetVisualSrcInProj(uint i, out int nVid, out string sFile, out int nId, out double dblStart, out double dblStop, out int bSplitted, out string sThumb, out int nSplitParentID, out int nResult)
        {
            Src s = ProjSrc(m_projVis, i, out nResult);
            nVid = s.Kind == 1 ? 1 : 0; sFile = s.File; nId = s.Id; dblStart = s.Start; dblStop = s.Stop;
            bSplitted = s.Split >= 0 ? 1 : 0; sThumb = s.Thumb; nSplitParentID = s.Split;
        }

        public void GetSrcImageInfoInProj(uint i, out int nRedEye, out int nAutoEnhance, out int nNoiseRemove, out int nRotate, out int nResult)
        {
            Src s = ProjSrc(m_projVis, i, out nResult);
            nRedEye = s.RedEye; nAutoEnhance = s.Enh; nNoiseRemove = s.Noise; nRotate = s.Rot;
        }

        public void GetMusicSrcInProj(uint i, out string sFile, out int nId, out double dblStart, out double dblStop, out int bSplitted, out int nResult)
        {
            Src s = ProjSrc(m_projMus, i, out nResult);
            sFile = s.File; nId = s.Id; dblStart = s.Start; dblStop = s.Stop; bSplitted = s.Split >= 0 ? 1 : 0;
        }

        /// <summary>Loads a source of the opened project (from sRelocatedFile if given) under the id
        /// the program holds for it, or else its saved id.</summary>
        public void LoadSrcInProj(uint i, int nVis, string sRelocatedFile, ref int nId, out int nResult)
        {
            Src p = ProjSrc(nVis != 0 ? m_projVis : m_projMus, i, out nResult);
            Src s = nResult == 0 ? null : Register(p, string.IsNullOrEmpty(sRelocatedFile) ? p.File : sRelocatedFile, nId > 0 ? nId : p.Id);
            nResult = s == null ? 0 : 1;
            nId = s?.Id ?? nId;
        }

        public void GetSavedMuveeAspectRatio(string sFile, uint nUserAR, out uint nARType, out int nResult)
        {
            var values = ReadProject(sFile, out _, out _);
            nARType = values != null && values.TryGetValue("p:aspect", out object[] a) ? (uint)a[0] : nUserAR;
            nResult = 1;
        }

        /// <summary>Lists the files a project names that are not there: sources, title and credits backgrounds, watermark.</summary>
        public void CheckForMissingFiles(string sFile, out uint nCount, out int nResult)
        {
            m_missing.Clear();
            m_sMissingProj = sFile;
            var values = ReadProject(sFile, out List<Src> srcs, out _);
            nResult = values == null ? 0 : 1;
            if (values != null)
            {
                var files = srcs.Select(s => new object[] { s.File, s.Kind == 0 ? MISSING_FILE_TYPE.MFT_IMAGE : s.Kind == 1 ? MISSING_FILE_TYPE.MFT_VIDEO : MISSING_FILE_TYPE.MFT_MUSIC }).ToList();
                foreach (var t in new[] { Tuple.Create("p:text1", 6, MISSING_FILE_TYPE.MFT_TITLE_BG), Tuple.Create("p:text0", 6, MISSING_FILE_TYPE.MFT_CREDITS_BG), Tuple.Create("p:watermark", 0, MISSING_FILE_TYPE.MFT_WATERMARK) })
                    if (values.TryGetValue(t.Item1, out object[] a) && a.Length > t.Item2)
                        files.Add(new object[] { a[t.Item2], t.Item3 });
                m_missing.AddRange(files.Where(f => ((string)f[0]).Length > 0 && !File.Exists((string)f[0])).Select(f => new object[] { f[0], f[1], f[0] }));
            }
            nCount = (uint)m_missing.Count;
        }

        public void GetMissingFile(int i, out string sFile, out uint uType, out int nResult)
        {
            nResult = i >= 0 && i < m_missing.Count ? 1 : 0; sFile = nResult == 1 ? (string)m_missing[i][0] : "";
            uType = nResult == 1 ? (uint)(MISSING_FILE_TYPE)m_missing[i][1] : 0;
        }

        public void ResetMissingPath(int i, string sFile, out int nResult)
        {
            nResult = i >= 0 && i < m_missing.Count && File.Exists(sFile) ? 1 : 0;
            if (nResult == 1)
                m_missing[i][2] = sFile;
        }

        /// <summary>Writes the new places of the missing files into the project, without the voice-over if asked.</summary>
        public void SaveMissingFileProject(int bRemoveVO, out int nResult)
        {
            nResult = File.Exists(m_sMissingProj) ? 1 : 0;
            if (nResult == 0)
                return;
            var lines = File.ReadAllLines(m_sMissingProj).Where(l => bRemoveVO == 0 || !l.StartsWith("p:vo\t")).Select(l => "\t" + l + "\t").ToList();
            foreach (object[] m in m_missing)
                for (int i = 0; i < lines.Count; i++)
                    lines[i] = lines[i].Replace("\t" + m[0] + "\t", "\t" + m[2] + "\t").Replace("\ts" + Uri.EscapeDataString((string)m[0]) + "\t", "\ts" + Uri.EscapeDataString((string)m[2]) + "\t");
            File.WriteAllLines(m_sMissingProj, lines.Select(l => l.Substring(1, l.Length - 2)));
        }

        public void GetCrashRecoveryProject(out string sFile, out int nResult) { sFile = Path.Combine(m_sWork, "AutoRecover.rvl"); nResult = 1; }
        public void SetEnableAutoRecovery(int p0, out int nResult) { S("autorecovery", p0); nResult = 1; }
        public void IsAutoRecoveryEnabled(out int n, out int nResult) { n = (int)G("autorecovery", 1)[0]; nResult = 1; }
        public void IsLastExitOK(out int bOK, out int nResult) { bOK = m_bLastExitOK ? 1 : 0; nResult = 1; }

        public void AddMRUToList(string sFile, out int nResult)
        {
            // The four most recent projects, the newest first.
            S("mru", new object[] { sFile }.Concat(G("mru").Where(f => !string.Equals((string)f, sFile, StringComparison.OrdinalIgnoreCase))).Take(4).ToArray());
            nResult = 1;
        }

        public void GetMRUCount(out uint n, out int nResult) { n = (uint)G("mru").Length; nResult = 1; }
        public void GetMRUInfo(int i, out string sFile, out int nResult) { nResult = i >= 0 && i < G("mru").Length ? 1 : 0; sFile = nResult == 1 ? (string)G("mru")[i] : ""; }
        public void ClearMRUList(out int nResult) { S("mru"); nResult = 1; }

        public void IsFolderOkForWriting(string sFolder, out int bOK, out int nResult)
        {
            nResult = 1;
            try
            {
                Directory.CreateDirectory(sFolder);
                string sTest = Path.Combine(sFolder, Guid.NewGuid().ToString("N") + ".tmp");
                File.WriteAllBytes(sTest, new byte[0]);
                File.Delete(sTest);
                bOK = 1;
            }
            catch (Exception ex) when (IoError(ex))
            {
                bOK = 0;
            }
        }
        #endregion

        #region batch of made movies
        // A batch entry: {name, project, output, thumbnail, date, style, duration (s), aspect ratio, selected, burnt}.
        private object[] Batch(string sProj) { return m_batch.FirstOrDefault(b => string.Equals((string)b[1], sProj, StringComparison.OrdinalIgnoreCase)); }

        public void EnumBatchMuvees(string sNamePrefix, int p1, out int nResult)
        {
            for (int i = 0; i < m_batch.Count; i++)
                if (((string)m_batch[i][0]).Length == 0)
                    m_batch[i][0] = sNamePrefix + " " + (i + 1);
            nResult = 1;
        }

        public void GetBatchMuveeCount(out uint n, out int nResult) { n = (uint)m_batch.Count; nResult = 1; }

        public void GetBatchMuveeInfo(int i, out string sName, out string sProj, out string sOutput, out string sThumb, out string sDate, out string sStyle, out int nDuration, out uint nAspectRatio, out int nSelected, out int nBurnt, out int nResult)
        {
            nResult = i >= 0 && i < m_batch.Count ? 1 : 0;
            object[] b = nResult == 1 ? m_batch[i] : new object[] { "", "", "", "", "", "", 0, 0u, 0, 0 };
            sName = (string)b[0]; sProj = (string)b[1]; sOutput = (string)b[2]; sThumb = (string)b[3]; sDate = (string)b[4];
            sStyle = (string)b[5]; nDuration = (int)b[6]; nAspectRatio = (uint)b[7]; nSelected = (int)b[8]; nBurnt = (int)b[9];
        }

        public void ModifyBatchMuveeInfo(string sProj, string sName, string sOutput, int nBurnt, out int nResult)
        {
            object[] b = Batch(sProj);
            nResult = b == null ? 0 : 1;
            if (b == null)
                return;
            b[0] = sName ?? ""; b[2] = sOutput ?? ""; b[9] = nBurnt;
        }

        public void SelectBatchMuvee(string sProj, int nSelected, int nUpdateSrcList, out int nResult)
        {
            object[] b = Batch(sProj);
            nResult = b == null ? 0 : 1;
            if (b != null)
                b[8] = nSelected;
            if (b != null && nUpdateSrcList != 0)
                EnumBatchSources(out _);
        }

        public void ClearBatchMuveeList(out int nResult) { m_batch.Clear(); m_batchSrc.Clear(); m_nBatch = -1; nResult = 1; }

        public void AddMuveeToBatchList(string sProj, out int nResult)
        {
            var values = ReadProject(sProj, out _, out _);
            nResult = values == null ? 0 : 1;
            if (values == null || Batch(sProj) != null)
                return;
            object Val(string k, object d) => values.TryGetValue(k, out object[] a) && a.Length > 0 ? a[0] : d;
            m_batch.Add(new object[] { "", sProj, "", "", File.GetLastWriteTime(sProj).ToString("g", Inv), Val("p:style", ""), (int)(double)Val("p:made", 0.0), Val("p:aspect", 0u), 0, 0 });
        }

        /// <summary>Gathers the sources of the selected movies, each once.</summary>
        public void EnumBatchSources(out int nResult)
        {
            m_batchSrc = m_batch.Where(b => (int)b[8] != 0).SelectMany(b => { ReadProject((string)b[1], out List<Src> l, out _); return l; })
                .GroupBy(s => s.File.ToLowerInvariant()).Select(g => g.First()).Select(p => { Src s = Info(p.File, p.Kind) ?? p; s.Start = p.Start; s.Stop = p.Stop; s.Rot = p.Rot; s.Name = Path.GetFileName(p.File); return s; }).ToList();
            nResult = 1;
        }

        public void GetBatchSrcCount(out uint n, out int nResult) { n = (uint)m_batchSrc.Count; nResult = 1; }

        public void GetBatchSrcInfo(int i, out string sName, out string sFile, out string sThumb, out string sProxy, out int bIsVideo, out long llSizeDur, out int nWidth, out int nHeight, out int nRotation, out int bSelected, out int bBurnt, out int nResult)
        {
            nResult = i >= 0 && i < m_batchSrc.Count ? 1 : 0;
            Src s = nResult == 1 ? m_batchSrc[i] : new Src { File = "" };
            sName = s.Name; sFile = s.File; sThumb = s.Kind == 1 ? VideoThumb() : s.File; sProxy = "";
            bIsVideo = s.Kind == 1 ? 1 : 0;
            // Seconds of a video, bytes of a picture.
            llSizeDur = s.Kind == 1 ? (long)(s.Stop - s.Start) : File.Exists(s.File) ? new FileInfo(s.File).Length : 0;
            // A picture's height, a video's TV system from its frame rate: 0 NTSC, 1 PAL, -1 unknown.
            int nFps = (int)Math.Round(s.Fps);
            nHeight = s.Kind != 1 ? s.H : nFps == 25 || nFps == 50 ? 1 : nFps == 24 || nFps == 30 || nFps == 60 ? 0 : -1;
            nWidth = s.W; nRotation = s.Rot; bSelected = s.Sel; bBurnt = s.Burnt;
        }

        public void ModifyBatchSrcInfo(int i, string sName, int bBurnt, out int nResult)
        {
            nResult = i >= 0 && i < m_batchSrc.Count ? 1 : 0;
            if (nResult == 0)
                return;
            m_batchSrc[i].Name = sName ?? ""; m_batchSrc[i].Burnt = bBurnt;
        }

        public void SelectBatchSrc(int i, int bSelected, out int nResult)
        {
            nResult = i >= 0 && i < m_batchSrc.Count ? 1 : 0;
            if (nResult == 1)
                m_batchSrc[i].Sel = bSelected;
        }

        public void GetBatchTotalDurSize(out long lMvDur, out long lVidDur, out long lImgSize, out int nResult)
        {
            lMvDur = m_batch.Where(b => (int)b[8] != 0).Sum(b => (long)(int)b[6]);
            lVidDur = lImgSize = 0;
            for (int i = 0; i < m_batchSrc.Count; i++)
            {
                GetBatchSrcInfo(i, out _, out _, out _, out _, out int bVideo, out long n, out _, out _, out _, out int bSel, out _, out _);
                if (bSel != 0 && bVideo != 0)
                    lVidDur += n;
                else if (bSel != 0)
                    lImgSize += n;
            }
            nResult = 1;
        }

        public void ConfirmAllBatchSelection(int nAccepted, out int nResult) { nResult = 1; }
        public void GetLastMadeMuveeProject(out string sFile, out int nResult) { nResult = m_batch.Count > 0 ? 1 : 0; sFile = nResult == 1 ? (string)m_batch[m_batch.Count - 1][1] : ""; }
        #endregion

        #region licence, edition and server
        // An unpaid trial copy of the plus family.
        public void IsPurchased(out int n, out int nResult) { n = (int)LICENSE_TYPE.NOT_PURCHASED; nResult = 1; }
        public void IsLimitsLifted(out int n, out int nResult) { n = 0; nResult = 1; }
        public void IsLimited(int nFeature, out int n, out int nResult) { n = 1; nResult = 1; }
        public void GetMaxMediaLimit(out uint nImages, out uint nVideos, out uint nMusic, out int nResult) { nImages = MAX_IMAGES; nVideos = MAX_VIDEOS; nMusic = MAX_MUSIC; nResult = 1; }
        public void GetInputLimit(out int n, out int nResult) { n = (int)MAX_IMAGES; nResult = 1; }
        public void GetTrialPeriod(out int nExpired, out int nDaysLeft, out int nPeriod, out int nResult) { nExpired = 0; nDaysLeft = nPeriod = TRIAL_DAYS; nResult = 1; }
        public void IsFirstTimeExpired(out int b, out int nResult) { b = 0; nResult = 1; }
        public void GetFirstTrialKey(out string s, out int nResult) { s = ""; nResult = 0; }
        public void GetSKU(out int n, out int nResult) { n = SKU_PLUS; nResult = 1; }
        /// <summary>For whom and family from edition.txt beside this assembly; Retail and plus when it gives none.</summary>
        public void ForWhom(out string sForWhom, out string sFamily, out int nResult)
        {
            string[] a = ReadData("edition.txt").FirstOrDefault() ?? new string[0];
            sForWhom = a.Length > 0 ? a[0] : "Retail"; sFamily = a.Length > 1 ? a[1] : "plus"; nResult = 1;
        }
        public void GetAppOEMInfo(out string sOemVar, out string sLibVer, out int nSku, out int nResult) { sOemVar = "00000010"; sLibVer = "1.0"; nSku = SKU_PLUS; nResult = 1; }

        /// <summary>Every key is refused, as by a licence server that says no.</summary>
        public void EnterKey(string sName, string sKey, int p2, out int nError, out int nResult)
        {
            nError = (int)(string.IsNullOrWhiteSpace(sKey) ? ProdKeyRes.INVALID_KEY : ProdKeyRes.INVALID_PRODUCT);
            nResult = 0;
        }

        public void GetServerURL(uint nType, string sExtra, out string s, out int nResult) { s = Url(nType) + (string.IsNullOrEmpty(sExtra) ? "" : "?" + sExtra); nResult = 1; }
        public void GetOnlineHelpURL(uint nTopic, out string s, out int nResult) { s = Url("help/" + nTopic); nResult = 1; }
        public void GetCrashUploadURL(out string s, out int nResult) { s = Url("crash"); nResult = 1; }
        public void InitServerConnect(out int nResult) { nResult = 0; }
        /// <summary>
        /// Due when checking is not disabled and the last check is a week old or there was none;
        /// with the manual preference the user is to be told first.
        /// </summary>
        public void IsCallinDue(out int bDue, out int bNotify, out int bEnabled, out int nResult)
        {
            uint nPref = (uint)G("callin", CALLIN_MANUAL)[0];
            string sLast = (string)G("callinlast", "")[0];
            bEnabled = nPref != CALLIN_DISABLE ? 1 : 0;
            bDue = bEnabled == 1 && (sLast.Length == 0 || (DateTime.Now - DateTime.Parse(sLast, Inv)).TotalDays >= CALLIN_DAYS) ? 1 : 0;
            bNotify = bDue == 1 && nPref == CALLIN_MANUAL ? 1 : 0; nResult = 1;
        }

        /// <summary>The server is not reached (see GetCallinServerResponse); the check's date is kept.</summary>
        public void InvokeCallin(int bAuto, out int nResult) { S("callinlast", DateTime.Now.ToString("s", Inv)); nResult = 1; }
        /// <summary>Response 3: no valid answer from the server.</summary>
        public void GetCallinServerResponse(out uint nResponse, out string sURL, out int nResult) { nResponse = 3; sURL = Url("callin"); nResult = 1; }
        public void SetCallinPreference(uint n, out int nResult) { S("callin", n); nResult = 1; }
        public void GetCallinPreference(out uint n, out int nResult) { n = (uint)G("callin", CALLIN_MANUAL)[0]; nResult = 1; }
        public void UploadEventsLog(out int nResult) { nResult = 0; }
        public void EnableEventsLogging(int b, out int nResult) { S("events", b); nResult = 1; }
        public void IsEventsLogEnabled(out int b, out int nResult) { b = (int)G("events", 0)[0]; nResult = 1; }
        public void GenerateEventLogPath(out string s, out int nResult) { s = Path.Combine(m_sWork, "events.log"); nResult = 1; }

        public void GenerateImportMediaLog(int nPictures, double dblVideoDur, string sDevice, out int nResult)
        {
            GenerateEventLogPath(out string sLog, out nResult);
            if ((int)G("events", 0)[0] != 0)
                File.AppendAllText(sLog, string.Format(Inv, "{0:s}\timport\t{1}\t{2}\t{3}\n", DateTime.Now, sDevice, nPictures, dblVideoDur));
        }

        public void CreateDebugLogs(string sDir, int p1, out int nResult)
        {
            try
            {
                Directory.CreateDirectory(sDir);
                File.WriteAllLines(Path.Combine(sDir, "engine.log"), v.Select(kv => kv.Key + "\t" + string.Join("\t", kv.Value.Select(o => o is Array ? "[list]" : Convert.ToString(o, Inv)))));
                nResult = 1;
            }
            catch (Exception ex) when (IoError(ex))
            {
                nResult = Fail(ERR_TGT_NO_RESOURCES, ex.Message);
            }
        }

        public void GetAppLanguage(out string s, out int nRes) { s = m_sLang; nRes = 1; }
        public void GetAppVersionInfo(out string sVersion, out string sBuild, out int nResult) { sVersion = "1.0.0.0"; sBuild = "stand-in"; nResult = 1; }
        public void GetCommonModulesVersionInfo(out uint n, out int nResult) { n = 1; nResult = 1; }
        public void GetAppLaunchCount(out uint n, out int nResult) { n = (uint)(int)G("launch", 0)[0]; nResult = 1; }
        public void ResetAppLaunchCount(out int nResult) { S("launch", 0); nResult = 1; }
        public void LaunchQuickTour(uint nLcid, out int nResult) { nResult = 0; }
        public void IsGraphicsOK(out uint nIssue, out int nResult) { nIssue = 0; nResult = 1; }
        public void GuideToUpgradeGraphics(out int nResult) { nResult = 1; }
        /// <summary>The desktop shortcut: an Internet shortcut file to telviVel.exe beside this assembly; null without a desktop.</summary>
        private static string Shortcut()
        {
            string sDesktop = Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            return sDesktop.Length == 0 ? null : Path.Combine(sDesktop, "telviVel.url");
        }

        public void CreateDesktopShortcut(string sLang, out int nResult)
        {
            try
            {
                File.WriteAllLines(Shortcut(), new[] { "[InternetShortcut]", "URL=" + new Uri(Path.Combine(m_sDir, "telviVel.exe")).AbsoluteUri });
                nResult = 1;
            }
            catch (Exception ex) when (IoError(ex))
            {
                nResult = Fail(ERR_TGT_NO_RESOURCES, ex.Message);
            }
        }

        public void ShortcutAlreadyExist(out int b, out int nResult) { b = File.Exists(Shortcut()) ? 1 : 0; nResult = 1; }
        /// <summary>How often the shortcut was offered; 0 until it is.</summary>
        public void SetAskForCreateShortcut(uint n, out int nResult) { S("askshortcut", n); nResult = 1; }
        public void GetAskForCreateShortcut(out uint n, out int nResult) { n = (uint)G("askshortcut", 0u)[0]; nResult = 1; }
        public void SetAskForRegAgain(uint n, out int nResult) { S("askreg", n); nResult = 1; }
        public void GetAskForRegAgain(out uint n, out int nResult) { n = (uint)G("askreg", 1u)[0]; nResult = 1; }
        public void SaveWinPosition(uint nState, int nTop, int nLeft, int nHeight, int nWidth, out int nResult) { S("window", nState, nTop, nLeft, nHeight, nWidth); nResult = 1; }

        public void RecallWinPosition(out int bAvailable, out uint nState, out int nTop, out int nLeft, out int nHeight, out int nWidth, out int nResult)
        {
            object[] a = G("window", 0u, 0, 0, 0, 0);
            bAvailable = v.ContainsKey("window") ? 1 : 0; nState = (uint)a[0]; nTop = (int)a[1]; nLeft = (int)a[2];
            nHeight = (int)a[3]; nWidth = (int)a[4]; nResult = 1;
        }
        #endregion
    }
}
