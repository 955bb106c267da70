/*
 * Wraps one COM MVCoordinator engine object behind a single class that the WPF UI calls to load
 * styles and media, preview, make, save and check licensing. Each engine call reports through an
 * integer result, which the wrappers turn into a bool, a default value or an early return. Long
 * operations are polled rather than awaited: one DispatcherTimer drives UpdateTimer, which
 * switches on m_nCurState, reads progress from the engine and reports each step through
 * evTimerUpdate. Init walks the state through import addons, styles and export addons. MakeMV and
 * MakeMV4Save chain analysis into making and then into preview or file writing by changing state
 * inside the tick. All preview kinds share one window handle and rectangle, and the highlight
 * calls share m_nCurHXVidID, so the order in which callers set these fields matters.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using mvAppSDKLib;
using System.Diagnostics;
using System.Threading;
using Toolbox;
namespace telviVel
{
    /// <summary>
    /// Holds all engine-facing state: the coordinator, the polling timer, the current engine state,
    /// the preview geometry and the cached owner and family codes. Its public methods mostly
    /// forward to m_mvAppCoord and either drop its result code or map it to a return value.
    /// </summary>
    public class MVRTL
    {
        /// <summary>
        /// Created once in the constructor. Most engine calls in this class go through it, and Init
        /// calls its Initialize before the timer is started.
        /// </summary>
        private mvAppSDKLib.MVCoordinator m_mvAppCoord;
        /// <summary>
        /// Marker file checked by UpdateUnsupportedFormat for the basic theme. Only its presence
        /// matters; its content is never read.
        /// </summary>
        private const string BASIC_ENABLE_HD = @"C:\NorthwindDebug\basic_enablehd.txt";
        /// <summary>
        /// Styles that IsStyleBlocked marked locked during LoadStyles, kept in enumeration order;
        /// LoadBlockedStyles walks this list by index. The same objects may also sit in
        /// m_vStylesList, so changing one changes the entry the UI shows.
        /// </summary>
        private List<Styles> m_arrBlockedStyleList;
        /// <summary>
        /// Lower-cased blocked-style list, fetched from the engine on first use and then reused. It
        /// stays null if the engine returns null, in which case the fetch is repeated on the next
        /// check.
        /// </summary>
        private string _sBlockedStyles;
        /// <summary>
        /// Set from IsForNetbook in the LOADING_STYLE tick. When true, blocked styles are still
        /// added to the visible list, but with IsLocked set.
        /// </summary>
        private bool m_bShowBlockedStyles;
        /// <summary>
        /// Reports suspended while the named mutex created by BeginSystemSuspend is open; no engine
        /// state is consulted.
        /// </summary>
        public Boolean IsSystemSuspended()
        {
            return m_systemSuspendMutex != null;
        }
        /// <summary>
        /// Idempotent: a second call while already suspended neither logs nor creates another
        /// handle.
        /// </summary>
        public void BeginSystemSuspend()
        {
            if (m_systemSuspendMutex == null)
            {
                Utils.MVLOG("BeginSystemSuspend");
                // initiallyOwned is false, so the handle only acts as a marker. Because the mutex
                // is named, other processes can see it by that name while it is open.
                m_systemSuspendMutex = new Mutex(false, "telviVelSystemSuspendMutex");
            }
        }
        /// <summary>
        /// Closes the marker mutex and clears the field that IsSystemSuspended tests. UpdateTimer
        /// calls it when a make for play or a make for save completes.
        /// </summary>
        public void EndSystemSuspend()
        {
            if (m_systemSuspendMutex != null)
            {
                m_systemSuspendMutex.Close();
                m_systemSuspendMutex = null;
                Utils.MVLOG("EndSystemSuspend");
            }
        }
        /// <summary>
        /// Null means not suspended; non-null holds the open named-mutex handle.
        /// </summary>
        private Mutex m_systemSuspendMutex;
        /// <summary>
        /// Filled by CheckAnalysisResult whenever a whole-collection analysis reaches full progress
        /// in UpdateTimer, for play or for save. It keeps its last value until the next analysis
        /// completes.
        /// </summary>
        private UInt32 m_uFailedAnalysisMediaCount;
        public UInt32 FailedAnalysisMediaCount
        {
            get
            {
                return m_uFailedAnalysisMediaCount;
            }
        }
        /// <summary>
        /// Set from GetMuveeForPreviewDuration when a make for play reaches full progress.
        /// </summary>
        private Double m_dblMuveeDuration;
        public Double MuveeDuration
        {
            get
            {
                return m_dblMuveeDuration;
            }
        }
        /// <summary>
        /// Set true by the Stop methods, by successful shutdowns and when a tick sees a preview
        /// end. The main, HX, source, tweak and voice-over Play methods clear it, but only when
        /// StartPreview succeeds.
        /// </summary>
        private bool m_bPreviewStopped;
        public bool PreviewStopped
        {
            get
            {
                return m_bPreviewStopped;
            }
        }
        /// <summary>
        /// Progress handed to subscribers, meant as 0..1. TimerStart and TimerStop reset it to 0,
        /// and the saving phase maps the engine's figure into 0.05..1.
        /// </summary>
        private Double m_dblMainUIProgress;
        public Double MainUIProgress
        {
            get
            {
                return m_dblMainUIProgress;
            }
        }
        /// <summary>
        /// Status text for the main progress UI. It is set to the analysing or making resource when
        /// those phases start, and cleared by TimerStop and SaveMuvee.
        /// </summary>
        private string m_sMainUIProgressText;
        public string MainUIProgressText
        {
            get
            {
                return m_sMainUIProgressText;
            }
        }
        /// <summary>
        /// Native window used by every SetupPreview, RefreshPreview, AnalyseMedia and
        /// WriteMuveeToFile call here. Zero means no window yet, and every setup method except
        /// SetupPreviewSrcMus returns early in that case.
        /// </summary>
        private IntPtr m_hPreviewWnd;
        public void SetPreviewWndHandle(IntPtr hwnd)
        {
            m_hPreviewWnd = hwnd;
        }
        /// <summary>
        /// Preview rectangle inside m_hPreviewWnd, passed with the handle on every setup and
        /// refresh call. Changing these values does not refresh anything by itself; a Refresh
        /// method has to be called.
        /// </summary>
        private int m_nPreviewWinX;
        public int PreviewWinX
        {
            get
            {
                return m_nPreviewWinX;
            }
            set
            {
                m_nPreviewWinX = value;
            }
        }
        private int m_nPreviewWinY;
        public int PreviewWinY
        {
            get
            {
                return m_nPreviewWinY;
            }
            set
            {
                m_nPreviewWinY = value;
            }
        }
        private int m_nPreviewWinW;
        public int PreviewWinW
        {
            get
            {
                return m_nPreviewWinW;
            }
            set
            {
                m_nPreviewWinW = value;
            }
        }
        private int m_nPreviewWinH;
        public int PreviewWinH
        {
            get
            {
                return m_nPreviewWinH;
            }
            set
            {
                m_nPreviewWinH = value;
            }
        }
        /// <summary>
        /// Single UI-thread timer shared by every polling phase, so UpdateTimer and every
        /// evTimerUpdate handler it raises run on the dispatcher thread. The interval is 100 ms
        /// during start-up loading, 5 ms while splitting, and 400 ms once start-up or splitting
        /// ends.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer m_timer = new System.Windows.Threading.DispatcherTimer();
        /// <summary>
        /// Selects which branch of UpdateTimer runs on each tick. TimerStop forces it back to IDLE,
        /// so code that chains phases sets the next state only after calling TimerStop.
        /// </summary>
        private ENGINE_STATE m_nCurState;
        public ENGINE_STATE EngineCurState
        {
            get
            {
                return m_nCurState;
            }
        }
        /// <summary>
        /// Destination path that SaveMuvee passes to WriteMuveeToFile; Init resets it to empty.
        /// </summary>
        private string m_sOutputPath;
        public string OutputPath
        {
            get
            {
                return m_sOutputPath;
            }
            set
            {
                m_sOutputPath = value;
            }
        }
        /// <summary>
        /// Only creates the COM coordinator; nothing talks to the engine until Init is called.
        /// </summary>
        public MVRTL()
        {
            m_mvAppCoord = new MVCoordinatorClass();
	        m_arrBlockedStyleList = new List<Styles>();
        }
	    /// <summary>
	    /// Backing delegate of evTimerUpdate. It is invoked with an ENGINE_STATE after state
	    /// changes and on progress ticks, and with ERR_* states on failures. Most call sites test
	    /// it for null first.
	    /// </summary>
	    private TalmedorEventHandler cc = null;
        /// <summary>
        /// Custom accessors that forward straight to the backing delegate, so handlers run on
        /// whichever thread raises the event: the timer tick or the UI call that caused the change.
        /// </summary>
        public event TalmedorEventHandler evTimerUpdate
        {
            add { cc += value; }
            remove { cc -= value; }
        }
	    /// <summary>
	    /// Assigned in Init from the application resource named StylesList, so styles added here
	    /// appear in the UI collection that uses the same instance.
	    /// </summary>
	    private StylesList m_vStylesList;
        public StylesList MVStylesList
        {
            get
            {
                return m_vStylesList;
            }
        }
	    /// <summary>
	    /// One entry per engine style group, in engine order. Built by LoadStyleGroups; it stays
	    /// null when there are no groups or the first query fails.
	    /// </summary>
	    private string[] m_vStyleGroupList;
        public string[] MVStyleGroups
        {
            get
            {
                return m_vStyleGroupList;
            }
        }
	    /// <summary>
	    /// Set true once the LOADING_STYLE tick has added all styles and built the groups.
	    /// </summary>
	    public bool m_bInitDone = false;
        private DURATION_TYPE m_nDurCata;
        public DURATION_TYPE DurationCategory
        {
            get
            {
                return m_nDurCata;
            }
            set
            {
                m_nDurCata = value;
            }
        }
        public bool _bMultiSplit = true;
	    /// <summary>
	    /// Engine id of the video that the highlight, caption, shot-boundary and HX preview calls
	    /// act on; -1 means none. Several methods overwrite it as a side effect, including
	    /// IsMediaAnalyzedHX, LoadShotBoundary and AnalyseHXVid.
	    /// </summary>
	    private int m_nCurHXVidID = -1;
        public int CurHXVidID
        {
            get
            {
                return m_nCurHXVidID;
            }
            set
            {
                m_nCurHXVidID = value;
            }
        }
	    /// <summary>
	    /// Duration and start offset of the HX preview clip. The PLAYING_HX tick turns a preview
	    /// position p into (p - offset) / duration.
	    /// </summary>
	    private double m_dblCurHXVidDur;
        private double m_dblCurHXVidDurOffset;
        /// <summary>
        /// Engine ids of the source video and source music being previewed. SetPreviewVolume skips
        /// either one while it is 0, and the music stop and shutdown calls also treat 0 as nothing
        /// to act on.
        /// </summary>
        private int m_nCurSrcVidIdx;
        private int m_nCurSrcMusIdx;
	    /// <summary>
	    /// Read once per make: when a make for play completes, UpdateTimer uses it to decide
	    /// whether to start playback and then sets it back to true.
	    /// </summary>
	    private bool m_bPlayAfterMake = true;
	    public bool PlayAfterMake
        {
            get
            {
                return m_bPlayAfterMake;
            }
            set
            {
                m_bPlayAfterMake = value;
            }
        }
	    /// <summary>
	    /// Copy of MakeMV's argument, read by the make-complete branch of UpdateTimer to decide
	    /// whether the main preview is set up again.
	    /// </summary>
	    private bool m_bNeed2SetupPreview4Making = true;
	    /// <summary>
	    /// Copy of MakeMV's argument, passed to MakeMuveeForPreview as 1 or 0 by MakeTLForPlay.
	    /// </summary>
	    private bool m_bNeed2CacheMuveeToBatch = true;
        /// <summary>
        /// Copy of MakeMV's third argument, passed to MakeMuveeForPreview as 1 or 0 for its
        /// include-all argument.
        /// </summary>
        private bool m_bIncludeAllTracks = false;
	    /// <summary>
	    /// Position to seek to after the next make for play. 0 means no seek, and the field is
	    /// reset to 0 once it has been used.
	    /// </summary>
	    private double m_dblPosAfterMake;
        public double PosAfterMake
        {
            get
            {
                return m_dblPosAfterMake;
            }
            set
            {
                m_dblPosAfterMake = value;
            }
        }
	    /// <summary>
	    /// When set, the next completed make sets up the voice-over preview, and plays it if
	    /// PlayAfterMake allows, instead of the main preview. UpdateTimer then clears it.
	    /// </summary>
	    private bool _setupPreviewForVO = false;
	    public bool SetupPreviewForVO
        {
            get
            {
                return _setupPreviewForVO;
            }
            set
            {
                _setupPreviewForVO = value;
            }
        }
        /// <summary>
        /// One-shot request: after a completed make, UpdateTimer clears it and raises
        /// LAUNCH_ADDON_TAB without a null test. A handler must therefore be attached to
        /// evTimerUpdate whenever this is set.
        /// </summary>
        private bool _launchAddonAfterMake = false;
        public bool LaunchAddonAfterMake
        {
            get
            {
                return _launchAddonAfterMake;
            }
            set
            {
                _launchAddonAfterMake = value;
            }
        }
        private bool m_bGoingToSleep = false;
        public bool GoingToSleep
        {
            get
            {
                return m_bGoingToSleep;
            }
            set
            {
                m_bGoingToSleep = value;
            }
        }
	    /// <summary>
	    /// Path that SaveProject writes to. OpenProject sets it only on success, and NewProject
	    /// clears it only on success.
	    /// </summary>
	    private string m_sCurProj = "";
        public string CurrentProject
        {
            get
            {
                return m_sCurProj;
            }
            set
            {
                m_sCurProj = value;
            }
        }
        /// <summary>
        /// Style that ApplyStyleParams applies to; GetStyleParameterCount records it.
        /// </summary>
        private string m_sCurSuperStyle = "";
        public string CurrentSuperStyle
        {
            get
            {
                return m_sCurSuperStyle;
            }
            set
            {
                m_sCurSuperStyle = value;
            }
        }
        private bool _isForBurn;
        public bool IsForBurn
        {
            get
            {
                return _isForBurn;
            }
            set
            {
                _isForBurn = value;
            }
        }
        /// <summary>
        /// Chooses the title by family, testing PLUS before BASIC, so a family that passes both
        /// tests gets the Pro title. The result is cached in _mvAppTitle after the first call.
        /// </summary>
        private string _mvAppTitle = "";
        public string MvAppTitle()
        {
            // An empty cache means not resolved yet. If the chosen resource were itself empty, the
            // lookup would simply run again on the next call.
            if (_mvAppTitle.Length <= 0)
            {
                if (IsForFamily((uint)FAMILY_TYPE.REVEAL_PLUS))
                    _mvAppTitle = telviVel.Properties.Resources.MVAppTitlePro;
                else if (IsForFamily((uint)FAMILY_TYPE.REVEAL_BASIC))
                    _mvAppTitle = telviVel.Properties.Resources.MVAppTitleBasic;
                else
                    _mvAppTitle = telviVel.Properties.Resources.MVAppTitle;
            }
            return _mvAppTitle;
        }
	    public string m_sCurSavingExt = "";
        private bool m_bImportAddonExist;
        public bool ImportAddonExist
        {
            get
            {
                return m_bImportAddonExist;
            }
            set
            {
                m_bImportAddonExist = value;
            }
        }
        private bool m_bExportAddonExist;
        public bool ExportAddonExist
        {
            get
            {
                return m_bExportAddonExist;
            }
            set
            {
                m_bExportAddonExist = value;
            }
        }
        /// <summary>
        /// Configuration file that MakeTLForSave hands to PrepareWriter; empty by default.
        /// </summary>
        private string m_sWriterCfgFile = "";
        public string WriterCfgFile
        {
            get
            {
                return m_sWriterCfgFile;
            }
            set
            {
                m_sWriterCfgFile = value;
            }
        }
        /// <summary>
        /// Loads owner and family from the engine the first time it is read. After a failed query
        /// the field is empty rather than null, so the query is not repeated.
        /// </summary>
        public string ForWhom
        {
            get
            {
                if (m_sForWhom == null)
                    UpdateForWhom();
                return m_sForWhom;
            }
        }
        /// <summary>
        /// Lower-cased family string from the last UpdateForWhom call, or null if it has not run
        /// yet or the engine returned none.
        /// </summary>
        public string Family
        {
            get
            {
                return m_sFamily;
            }
        }
	    /// <summary>
	    /// Bitmask of MEDIA_FORMAT.UNSPT_* flags, rebuilt from zero on every
	    /// UpdateUnsupportedFormat call.
	    /// </summary>
	    public uint UnsupportedFmt;
        /// <summary>
        /// Public field filled in Init from IsEventsLogEnabled.
        /// </summary>
        public int m_nEnableBI;
        /// <summary>
        /// Tracks whether automatic background analysis is on. The Pause and Resume methods only
        /// talk to the engine while it is true, and clear it when the engine reports that every
        /// media item is already analysed.
        /// </summary>
        public bool _bAutoBGAnalysis = true;
        /// <summary>
        /// Init the telviVelLib
        /// Use LCID as language id for AppSDK.Initialize
        /// Check Addon DLLs exist or not
        /// </summary>
	    public void Init()
	    {
		    // Every engine call reports success through nResult, where 0 means failure.
		    int nResult = 0;
		    // A failure here returns before the Tick handler is attached and before the timer
		    // starts, so the start-up state machine never runs and no loading notifications are
		    // raised.
		    m_mvAppCoord.Initialize(Convert.ToUInt32(System.Globalization.CultureInfo.CurrentUICulture.LCID), out nResult);
		    if (nResult == 0)
			    return;

		    // Falls back to this three-letter code when no resource culture is set; otherwise the
		    // culture's ThreeLetterWindowsLanguageName is used.
		    string sLangName = "ENU";
		    if (null != telviVel.Properties.Resources.Culture)
		    {
			    sLangName = telviVel.Properties.Resources.Culture.ThreeLetterWindowsLanguageName;
		    }
		    // A zero result only records that no import addons exist. The import getters then
		    // return empty values without asking the engine.
		    nResult=m_mvAppCoord.InitImportAddonManager(sLangName);//using Localized Resource UI Languge to Load Tab+String
		    if (nResult == 0)
		    {
			    m_bImportAddonExist = false;
		    }
		    else
		    {
			    m_bImportAddonExist = true;
		    }
		    nResult = m_mvAppCoord.InitExportAddonManager(sLangName);//using Localized Resource UI Languge to Load Tab+String
		    if (nResult == 0)
		    {
			    m_bExportAddonExist = false;
		    }
		    else
		    {
			    m_bExportAddonExist = true;
		    }
		    m_dblMainUIProgress = 0;
		    m_sMainUIProgressText = "";
		    m_nCurState = ENGINE_STATE.IDLE;
		    // Each Init call attaches another handler, so Init is meant to run only once per
		    // instance.
		    m_timer.Tick += new EventHandler(UpdateTimer);
		    m_timer.Interval = new TimeSpan(0,0,0,0,100);
		    // First polling phase. Each 100 ms tick enumerates one import addon, then the state
		    // moves on to styles and then to export addons.
		    m_nCurState = ENGINE_STATE.LOADING_ADDON_IMPORT;
		    // Uses the shared resource instance rather than a new list, so the UI bound to
		    // StylesList sees every style that LoadStyles adds.
		    m_vStylesList = (StylesList)Application.Current.Resources["StylesList"];

		    InitDurCatagory();
            m_sOutputPath = "";
            // Stores the engine's event-log flag in the public field m_nEnableBI.
            this.IsEventsLogEnabled(out m_nEnableBI);
            //set mute, mixer volume callback functions first!
            m_mvAppCoord.SetupVistaAppMixerVolume("SetMuteFromSys", "SetVolumeFromSys", out nResult);
	        // Starts polling; the next tick runs the LOADING_ADDON_IMPORT case of UpdateTimer.
	        TimerStart();
	    }
        /// <summary>
        /// Check which export formats are not supported
        /// </summary>
        public void UpdateUnsupportedFormat()
        {
	        // Filled by IsPurchased and compared below against LICENSE_TYPE values.
	        int bIsPurchased = 0;
	        IsPurchased(out	bIsPurchased);

	        // The mask is rebuilt on every call. Most branches add flags with |=, and a few assign
	        // outright, which gives the same result here because the mask starts at zero.
	        UnsupportedFmt = 0;

	        Application curApp = Application.Current;
            // IsForWhom is true when the owner code is one of these flags and, through its default
            // family argument, IsForFamily(REVEAL_PLUS) also holds.
            if (IsForWhom((uint)(FOR_WHOM.IS_HP_CUPER_BASIC | FOR_WHOM.IS_HP_CUPER_PREMIUM | FOR_WHOM.IS_HP_HOUST_BASIC | FOR_WHOM.IS_HP_HOUST_PREMIUM | FOR_WHOM.IS_EVAL_BASIC)))
            {
                // Purchased trial: only formats whose addon is missing are blocked.
                if (bIsPurchased == (uint)LICENSE_TYPE.TRIAL_PURCHASED)
                {
                    if (!IsHDAddonExist()) UnsupportedFmt |= (uint)MEDIA_FORMAT.UNSPT_EXPORT_HD_FMT;
                    if (!IsAC3AddonExist()) UnsupportedFmt |= (uint)MEDIA_FORMAT.UNSPT_EXPORT_DOLBY_AUDIO;
                }
                else
                {
                    // Unpurchased: with limits lifted only Dolby is blocked. Otherwise HD is
                    // blocked, then Dolby or HD MPEG depending on owner, then the
                    // NOT_SUPPORTED_IPOD flag. For IS_EVAL_BASIC with limits not lifted, the mask
                    // becomes UNSPT_EXPORT_HD_FMT | UNSPT_EXPORT_HD_MPEG |
                    // UNSPT_NOT_SUPPORTED_IPOD | UNSPT_EXPORT_AVCHD.
                    int nLimitsLifted = 0;
                    App.mvEngine.IsLimitsLifted(out nLimitsLifted);
                    if (nLimitsLifted == 1)
                    {
                        UnsupportedFmt = (uint)MEDIA_FORMAT.UNSPT_EXPORT_DOLBY_AUDIO;
                    }
                    else
                    {
                        UnsupportedFmt = (uint)MEDIA_FORMAT.UNSPT_EXPORT_HD_FMT;
                        if (IsForWhom((uint)FOR_WHOM.IS_HP_CUPER_PREMIUM))
                        {
                            UnsupportedFmt |= (uint)MEDIA_FORMAT.UNSPT_EXPORT_DOLBY_AUDIO;
                        }
                        else
                        {
                            UnsupportedFmt |= (uint)MEDIA_FORMAT.UNSPT_EXPORT_HD_MPEG;
                        }
                        UnsupportedFmt |= (uint)MEDIA_FORMAT.UNSPT_NOT_SUPPORTED_IPOD;
                        if (IsForWhom((uint)FOR_WHOM.IS_EVAL_BASIC))
                        {
                            UnsupportedFmt |= (uint)(MEDIA_FORMAT.UNSPT_EXPORT_HD_MPEG | MEDIA_FORMAT.UNSPT_EXPORT_AVCHD);
                        }
                    }
                }
            }
            else if (IsForNetbook()) 
            {
                // Netbook builds block HD and Dolby export whatever the license state.
                UnsupportedFmt |= (uint)MEDIA_FORMAT.UNSPT_EXPORT_HD_FMT;
                UnsupportedFmt |= (uint)MEDIA_FORMAT.UNSPT_EXPORT_DOLBY_AUDIO;
            }
            else if (App.mvEngine.IsBasicTheme)
            {
                // Without the marker file, HD and Dolby are blocked unless the OEM id from
                // GetOemVarId equals the single value exempted here. HD MPEG and AVCHD are blocked
                // for the basic theme in every case.
                if (!File.Exists(BASIC_ENABLE_HD))
                {
                    string sOemId = "";
                    string sVarId = "";
                    App.mvEngine.GetOemVarId(out sOemId, out sVarId);
                    if (sOemId != "0249")
                    {
                        UnsupportedFmt |= (uint)MEDIA_FORMAT.UNSPT_EXPORT_HD_FMT;
                        UnsupportedFmt |= (uint)MEDIA_FORMAT.UNSPT_EXPORT_DOLBY_AUDIO;
                    }
                }
                UnsupportedFmt |= (uint)(MEDIA_FORMAT.UNSPT_EXPORT_HD_MPEG | MEDIA_FORMAT.UNSPT_EXPORT_AVCHD);
            } 
	        else if (bIsPurchased == (uint)LICENSE_TYPE.TRIAL_PURCHASED)
	        {
		        // Other purchased builds block Dolby only when the AC3 addon is missing; any other
		        // license state blocks Dolby outright.
		        if(!IsAC3AddonExist())
                    UnsupportedFmt |= (uint)MEDIA_FORMAT.UNSPT_EXPORT_DOLBY_AUDIO;
	        }
	        else
	        {
		        UnsupportedFmt = (uint)MEDIA_FORMAT.UNSPT_EXPORT_DOLBY_AUDIO;
	        }

	        // In every branch, QT export is added to the mask when IsQTExist reports false.
	        if (!IsQTExist())
		        UnsupportedFmt |= (uint)MEDIA_FORMAT.UNSPT_EXPORT_QT;
        }
	    private void InitDurCatagory()
	    {
		    int nResult = 0;
		    uint nDurType = 0;
            int nCusDuration = 0;
            int nPicMinDur = 0;
		    m_mvAppCoord.GetDurationSettings(out nDurType,
                                            out nCusDuration,
                                            out nPicMinDur,
                                            out nResult);
		    if (nResult == 0)
			    return;
	    } 
	    /// <summary>
	    /// Shutdown TelviVelLib
	    /// Call MVCoordinator.Shutdown
	    /// </summary>
        public void Shutdown()
	    {
		    // Only shuts the engine down; it stops neither m_timer nor any preview session itself.
		    int nResult = 0;
            m_mvAppCoord.Shutdown(out nResult);
	    }
	    /// <summary>
	    /// Call AppSDK.EnumerateStyleGroups
	    /// Same as LoadStyles, Retrieves the style group count and name by AppSDK functions.
	    /// </summary>
	    /// <returns></returns>
        private bool LoadStyleGroups()
        {
	        int nResult;
	        // Group enumeration must be triggered before the count and names can be read.
	        nResult = m_mvAppCoord.EnumerateStyleGroups();
	        if (nResult == 0)
		        return false;

	        uint nCount = 0;
	        m_mvAppCoord.GetStyleGroupCount(out nCount, out nResult);
	        if( nResult == 0)
		        return false;

	        // Zero groups returns false and leaves m_vStyleGroupList as it was.
	        if( nCount <= 0 )
		        return false;

	        uint i = 0;
	        m_vStyleGroupList = new string[nCount];

	        // Every loaded style is asked about every group, so the number of engine calls is
	        // groups × styles: for example, 5 groups and 40 styles make 200 IsStyleInGroup calls.
	        for( i = 0; i < nCount; ++i )
	        {
		        string sGroupName = null;
		        m_mvAppCoord.GetStyleGroupName(i, out sGroupName, out nResult);
		        // A failure part way through leaves the array partly filled and some styles
		        // already tagged. The LOADING_STYLE tick carries on whatever this method returns.
		        if( nResult == 0)
			        return false;

                int j = 0;
		        int nStyleCount = m_vStylesList.Count;
		        int bInGroup = 0;
		        for( j = 0; j < nStyleCount; j++ )
		        {
			        m_mvAppCoord.IsStyleInGroup(sGroupName,
									        m_vStylesList[j].m_sInternalName,
									        out bInGroup,
									        out nResult);
			        if( nResult == 0)
				        return false;

			        if( bInGroup == 1 )
			        {
				        // Appends "|" and the group name to the tag that AddStyleToList seeded
				        // with the all-styles resource name. A style in groups A and B therefore
				        // ends up as the all-styles name followed by "|A|B".
				        m_vStylesList[j].m_sGroupNames += "|";
				        m_vStylesList[j].m_sGroupNames += sGroupName;
			        }
		        }

		        m_vStyleGroupList[i] = sGroupName;
	        }

	        return true;
        }
	    /// <summary>
	    /// Call AppSDK.EnumNextStyle to load the next style.
	    /// Call AppSDK.IsLimitsLifted to check if we are lifting limissions
	    /// Blocked styles are kept aside until the limits are lifted.
	    /// Save external used style to m_vStylesList
	    /// </summary>
    public bool LoadStyles(bool canPreview) {
      // Each call pulls exactly one style from the engine's enumerator. True means call again;
      // false means the enumeration has ended or adding the style failed.
      Styles styleEnum = new Styles();

      int nResult = 0;
      m_mvAppCoord.EnumNextStyle(out styleEnum.m_sInternalName,
                                          out styleEnum.m_sLocalName,
                                          out styleEnum.m_sLocalDescription,
                                          out styleEnum.m_sIconPath,
                                          out styleEnum.m_sSamplePath,
                                          out nResult);

      // The end of the enumeration shows up as a null internal name; nResult is not consulted.
      if (styleEnum.InternalName == null)
        return false;

      // Blocking only applies to the listed basic owners and to netbook builds, and only while the
      // engine reports that limits are not lifted.
      if ((this.IsForWhom((uint)(FOR_WHOM.IS_HP_CUPER_BASIC | FOR_WHOM.IS_HP_HOUST_BASIC | FOR_WHOM.IS_EVAL_BASIC))) || (this.IsForNetbook())) {
        int nLimitsLifted = 0;
        m_mvAppCoord.IsLimitsLifted(out nLimitsLifted, out nResult);

        if ((nLimitsLifted == 0) && (this.IsStyleBlocked(styleEnum))) {
          // Kept so that LoadBlockedStyles can unlock it later. When blocked styles are hidden,
          // true is returned so the loop continues without adding the style to m_vStylesList.
          m_arrBlockedStyleList.Add(styleEnum);
          if (m_bShowBlockedStyles == false)
            return true;
        }
      }

      // Reached for unblocked styles, and on netbook builds for blocked ones too, which then
      // appear in the list with IsLocked set.
      return this.AddStyleToList(styleEnum, canPreview);
    }
	    /// <summary>
	    /// Loads a style from the blocked style list.
	    /// Call AppSDK.IsArtistStyle (true/false)
	    /// Call AppSDK.SupportStyleParameter and AppSDK.LoadStyleParameter to load parameters for super style
	    /// Save external used style to m_vStylesList
	    /// </summary>
    public bool LoadBlockedStyle(int nIndex, bool canPreview) {
      // Returns false only past the end of the blocked list or when adding the style fails, which
      // is what ends the loop in LoadBlockedStyles.
      Styles styleEnum = null;

      if (!this.EnumNextBlockedStyle(nIndex, out styleEnum))
        return false;

      // Re-checks the entry against the cached blocked list; an entry that no longer matches is
      // skipped, but true keeps the walk going.
      if (!this.IsStyleBlocked(styleEnum))
        return true;

      // Clearing IsLocked also unlocks the object that LoadStyles may already have put into
      // m_vStylesList.
      styleEnum.IsLocked = false;
      // When blocked styles were shown they are already in the visible list, so unlocking is
      // enough. Otherwise the style is added to the list now.
      if (m_bShowBlockedStyles == true)
        return true;

      return this.AddStyleToList(styleEnum, canPreview);
    }
    /// <summary>
    /// Helper subfunction of LoadStyle and LoadAllBlockedStyles
    /// </summary>
    /// <param name="mvStyle"></param>
    /// <returns></returns>
    private bool IsStyleBlocked(Styles mvStyle) {
      // Returns the style's IsLocked. The value is recomputed only when a non-empty blocked list
      // is available; otherwise whatever IsLocked already held is returned.
      if (mvStyle == null)
        return false;

      // Fetched once and lower-cased, so the comparison below ignores case.
      if (this._sBlockedStyles == null) {
        int nResult = 0;
        string sBlockedStyles;
        m_mvAppCoord.GetStylesBlockedList(out sBlockedStyles, out nResult);
        if (sBlockedStyles != null)
          _sBlockedStyles = sBlockedStyles.ToLower();
      }

      if ((_sBlockedStyles != null) && (0 < _sBlockedStyles.Length)) {
        // Only the first six characters of the lower-cased internal name are searched for anywhere
        // in the list: a style named "Abcdef_Wide" is locked when the list contains "abcdef".
        // Internal names need at least six characters, because Substring(0, 6) throws on shorter
        // ones.
        string sStyle = mvStyle.InternalName.ToLower();
        sStyle = sStyle.Substring(0, 6);
        mvStyle.IsLocked = _sBlockedStyles.Contains(sStyle);
      }

      return mvStyle.IsLocked;
    }

    /// <summary>
    /// Fills the artist, super-style, visibility, group and preview fields, then appends the style
    /// to the shared list. Any engine failure returns false before the append, which also ends the
    /// LoadStyles loop.
    /// </summary>
    private bool AddStyleToList(Styles vStyles, bool canPreview) {
      int nResult = 0;
      int bArtistStyle = 0;

      string sMusPattern = "";
      m_mvAppCoord.IsArtistStyle(vStyles.m_sInternalName, out bArtistStyle, out sMusPattern, out nResult);
      if (nResult == 0) {
        return false;
      }

      // Artist styles keep the music pattern returned with the flag; all other styles get an empty
      // one.
      if (bArtistStyle == 1) {// True
        vStyles.m_bIsArtist = true;
        vStyles.m_sArtistMusic = sMusPattern;
      }
      else// False
      {
        vStyles.m_bIsArtist = false;
        vStyles.m_sArtistMusic = "";
      }

      //is this a super style?
      int bSuperStyle = 0;
      m_mvAppCoord.SupportStyleParameter(vStyles.m_sInternalName, out bSuperStyle, out nResult);
      if (nResult == 0)
        return false;

      uint nSize = 0;
      // Loading the parameters is how their count is learned. A style counts as super only when it
      // supports parameters and has at least one.
      m_mvAppCoord.LoadStyleParameter(vStyles.m_sInternalName, out nSize, out nResult);
      if (nResult == 0)
        return false;

      vStyles.m_bIsSuper = (bSuperStyle == 1) && (nSize != 0);
      vStyles.m_bShow = true;
      // Seeds the group tag with the all-styles name; LoadStyleGroups appends the real group names
      // afterwards.
      vStyles.m_sGroupNames = telviVel.Properties.Resources.MVRTLStyleCataNameAllStyle;
      vStyles.CanPreview = canPreview;
      m_vStylesList.Add(vStyles);

      return true;
    }

    /// <summary>
    /// Looks up the entry by index and returns null past the end. LoadBlockedStyles starts the
    /// index at 0 and counts up.
    /// </summary>
    private bool EnumNextBlockedStyle(int nIndex, out Styles vStyles) {
      if ((this.m_arrBlockedStyleList != null) &&
          (nIndex < this.m_arrBlockedStyleList.Count)) {
        vStyles = this.m_arrBlockedStyleList[nIndex];
        return true;
      }

      vStyles = null;
      return false;
    }

	    public void LoadBlockedStyles() {
	    // CheckMediaPlayerVersion sets CanPreview for every style unlocked now, as it does in the
	    // LOADING_STYLE tick.
	    bool canPreview = CheckMediaPlayerVersion();
	    int i = 0;
	    // Walks the blocked list from index 0 until LoadBlockedStyle returns false.
	    while (LoadBlockedStyle(i++, canPreview)) {
	    }
	  }

	    public void LoadTextStyles() {
	    string sBlockedStyles;
	    int nResult = 0;
	    // Drains the engine's text-style enumerator until it yields null; the names themselves are
	    // not kept.
	    m_mvAppCoord.EnumNextTextStyle(out sBlockedStyles, out nResult);
	    while (sBlockedStyles != null) {
		    m_mvAppCoord.EnumNextTextStyle(out sBlockedStyles, out nResult);
	    }
	  }

    #region Get and Set Style Parameters API
    /// <summary>
    /// Must run before the index-based getters and before ApplyStyleParams. It records the style in
    /// m_sCurSuperStyle, has the engine load its parameters, and returns their count in nSize.
    /// </summary>
    public void GetStyleParameterCount(string sCurSuperStyle, out uint nSize) {
			m_sCurSuperStyle=sCurSuperStyle;
			int nResult=0;
			m_mvAppCoord.LoadStyleParameter(m_sCurSuperStyle, out nSize, out nResult);
		}

    /// <summary>
    /// Reads one parameter of the style loaded by the last GetStyleParameterCount call; the result
    /// code of this and the following getters is dropped.
    /// </summary>
    public void GetStyleBasicParam(uint Idx, out uint nParaType, out string sParaName) {
			int nResult=0;
			m_mvAppCoord.GetStyleBasicParam(Idx, out nParaType, out sParaName, out nResult);
		}

    public void GetStyleCheckboxParam(uint Idx, out int nDefaultVal, out int nSelVal, out string sLocLabel) {
			int nResult=0;
      m_mvAppCoord.GetStyleCheckboxParam(Idx, out nDefaultVal, out nSelVal, out sLocLabel, out nResult);
		}

    public void GetStyleComboParam(uint Idx, out int nDefaultVal, out int nSelVal, out uint nOptionsCount, out string sLocLabel) {
			int nResult=0;
      m_mvAppCoord.GetStyleComboParam(Idx, out nDefaultVal, out nSelVal, out nOptionsCount, out sLocLabel, out nResult);
		}

    public void GetStyleContinuousSliderParam(uint Idx, out float fDefaultVal, out float fSelVal, out float fMinVal, out float fMaxVal, out string sMinLabel, out string sMaxLabel, out string sLocLabel) {
			int nResult=0;
      m_mvAppCoord.GetStyleContinuousSliderParam(Idx, out fDefaultVal, out fSelVal, out fMinVal, out fMaxVal, out sMinLabel, out sMaxLabel, out sLocLabel, out nResult);
		}

    public void GetStyleDiscreteSliderParam(uint Idx, out int nDefaultVal, out int nSelVal, out int nMinVal, out int nMaxVal, out string sMinLabel, out string sMaxLabel, out string sLocLabel) {
			int nResult=0;
      m_mvAppCoord.GetStyleDiscreteSliderParam(Idx, out nDefaultVal, out nSelVal, out nMinVal, out nMaxVal, out sMinLabel, out sMaxLabel, out sLocLabel, out nResult);
		}

    public void GetStyleColorParam(uint Idx, out int nDefaultVal, out int nSelVal, out string sLocLabel) {
			int nResult=0;
      m_mvAppCoord.GetStyleColorParam(Idx, out nDefaultVal, out nSelVal, out sLocLabel, out nResult);
		}

		/// <summary>
		/// nOpIdx picks one option of a combo or radio parameter whose option count came from
		/// GetStyleComboParam or GetStyleRadioParam.
		/// </summary>
		public void GetStyleParamOption(uint Idx, uint nOpIdx, out string sOpLabel) {
			int nResult=0;
      m_mvAppCoord.GetStyleParamOption(Idx, nOpIdx, out sOpLabel, out nResult);
		}

    public void GetStyleRadioParam(uint Idx, out int nDefaultVal, out int nSelVal, out uint nOptionsCount, out string sLocLabel) {
			int nResult=0;
      m_mvAppCoord.GetStyleRadioParam(Idx, out nDefaultVal, out nSelVal, out nOptionsCount, out sLocLabel, out nResult);
		}

		public void GetStyleUseDefaultParam(out int nUseDefault){
			int nResult=0;
      m_mvAppCoord.GetStyleUseDefaultParam(out nUseDefault, out nResult);
		}

		/// <summary>
		/// Every parameter type is written as a single float together with its type code.
		/// </summary>
		public void SetStyleParam(uint Idx, uint nParaType, Single fVal) {
			int nResult=0;
      m_mvAppCoord.SetStyleParam(Idx, nParaType, fVal, out nResult);
		}

		public void SetStyleUseDefaultParam(int nUseDefault){
			int nResult=0;
      m_mvAppCoord.SetStyleUseDefaultParam(nUseDefault, out	nResult);
		}

		/// <summary>
		/// Applies to m_sCurSuperStyle, so GetStyleParameterCount must have named the style first.
		/// </summary>
		public void ApplyStyleParams(){
			int nResult=0;
			m_mvAppCoord.ApplyStyleParams(m_sCurSuperStyle, out nResult );
		}
    #endregion

    #region Get and Set Engine Settings
    /// <summary>
    /// The settings wrappers return early on failure, but there is nothing left to skip, so
    /// failures are silent and the outputs hold whatever the engine wrote.
    /// </summary>
    public void GetMuveeDurationSetting(out uint nType, out int nDur, out int nPicMinDur) {
			int nResult=0;
			m_mvAppCoord.GetDurationSettings(out nType, out nDur, out nPicMinDur, out nResult );
			if (nResult == 0)
				return ;
		}

		public void SetMuveeDurationSetting(uint nType, int nDur, int nPicMinDur) {
			int nResult=0;
			m_mvAppCoord.SetDurationSettings( nType, nDur, nPicMinDur, out	nResult );
			if (nResult == 0)
				return ;
		}

    public void GetVideoSettings(out uint nVideoSeqType, out Double dblShuffleRange, out Int32 nInterleavePic, out int nNoRepeatOrDroPic, out int nUseStyleDefault, out int nEnableFace, out double dblFaceValue, out int nEnableMotion, out double dblMotionValue, out int nEnableBrightness, out double dblBrightnessValue, out int nEnableVarVideoSpeed, out int nEnableKenBurns, out int nEnableZoomfit) {
			// Reads all fourteen video settings in one call; SetVideoSettings takes them back in
			// the same order.
			int nResult=0;
			m_mvAppCoord.GetVideoSettings(out nVideoSeqType,
                                    out dblShuffleRange,
                                    out nInterleavePic, 
                                    out nNoRepeatOrDroPic, 
                                    out nUseStyleDefault, 
                                    out nEnableFace, 
                                    out dblFaceValue, 
                                    out nEnableMotion, 
                                    out dblMotionValue, 
                                    out nEnableBrightness, 
                                    out dblBrightnessValue,
                                    out nEnableVarVideoSpeed,
                                    out nEnableKenBurns,
                                    out nEnableZoomfit,
                                    out nResult);
			if (nResult == 0)
				return ;
		}

		public void SetVideoSettings(uint nVideoSeqType, Double	dblShuffleRange, Int32 nInterleavePic, Int32 nNoRepeatOrDroPic, Int32 nUseStyleDefault, Int32 nEnableFace, Double dblFaceValue, Int32 nEnableMotion, Double dblMotionValue, Int32 nEnableBrightness,	Double dblBrightnessValue, int nEnableVarVideoSpeed, int nEnableKenBurns, int nEnableZoomfit) {
			int nResult=0;
			m_mvAppCoord.SetVideoSettings(nVideoSeqType,
                                    dblShuffleRange,
                                    nInterleavePic, 
                                    nNoRepeatOrDroPic, 
                                    nUseStyleDefault, 
                                    nEnableFace, 
                                    dblFaceValue, 
                                    nEnableMotion, 
                                    dblMotionValue, 
                                    nEnableBrightness, 
                                    dblBrightnessValue,
                                    nEnableVarVideoSpeed,
                                    nEnableKenBurns,
                                    nEnableZoomfit,
                                    out nResult);
			if (nResult == 0)
				return ;
		}

    public void GetTextSettings(Int32 nTitle, out string sText, out uint nFontType, out uint nFontColor, out string sLogFont, out uint nBgType, out uint nBgColor, out string sBgImage, out int nUseDefaultTE, out uint nTextEffectType, out int nEnable) {
			int nResult=0;
			m_mvAppCoord.GetTextSettings(nTitle,
                                    out sText,
                                    out nFontType,
                                    out nFontColor,
                                    out sLogFont,
                                    out nBgType,
                                    out nBgColor,
                                    out sBgImage,
                                    out nUseDefaultTE,
                                    out nTextEffectType,
                                    out nEnable,
                                    out nResult);
			if (nResult == 0)
				return ;
		}

    /// <summary>
    /// Forwards to ApplyTextSettings. nTitle selects the text entry; SetMuveeCredit reads and
    /// writes entry 0.
    /// </summary>
    public void SetTextSettings(Int32 nTitle, string sText, uint nFontType, uint nFontColor, string sLogFont, uint nBgType, uint nBgColor, string sBgImage, Int32 nUseDefaultTE, uint nTextEffectType, Int32 nEnable, Int32 nRender) {
			int nResult=0;
			m_mvAppCoord.ApplyTextSettings(nTitle, sText, nFontType, nFontColor, sLogFont, nBgType, nBgColor, sBgImage, nUseDefaultTE, nTextEffectType, nEnable, nRender, out nResult);

			if (nResult == 0)
				return ;
		}

    public void GetAudioMix(int isDefault, out double dblMusicVolume, out double dblSoundTrackVolume, out double dblSFXVolume, out double dblVoiceOverVolume) {
			int nResult=0;
      m_mvAppCoord.GetAudioMix(isDefault, out dblMusicVolume, out dblSoundTrackVolume, out dblSFXVolume, out dblVoiceOverVolume, out nResult);
		}

    public void SetAudioMix(double dblMusicVolume, double dblSoundTrackVolume, double dblSFXVolume, double dblVoiceOverVolume, uint nRenderType) {
      int nResult = 0;
      m_mvAppCoord.ApplyAudioMix(dblMusicVolume, dblSoundTrackVolume, dblSFXVolume, dblVoiceOverVolume, nRenderType, out nResult);
		}

    public void GetAudioSetting(out int nFadeMusic) {
      int nResult = 0;

      int nUseVisTrackAudioFP, nAutoDetectContent;
      m_mvAppCoord.GetAudioSettings(out nFadeMusic, out nUseVisTrackAudioFP, out nAutoDetectContent, out nResult);

      if (nResult == 0)
        return;
    }

    public void SetAudioSetting(int nFadeMusic) {
      int nResult = 0;

      int nUseVisTrackAudioFP, nAutoDetectContent, nCurFadeMusic;
      // Reads the current audio settings first, so that only the fade flag changes and the other
      // two values are written back as they were.
      m_mvAppCoord.GetAudioSettings(out nCurFadeMusic, out nUseVisTrackAudioFP, out nAutoDetectContent, out nResult);

      m_mvAppCoord.SetAudioSettings(nFadeMusic, nUseVisTrackAudioFP, nAutoDetectContent, out nResult);

      if (nResult == 0)
        return;
    }
    #endregion

    #region Watermark API
    public void GetWatermarkInfo(out string sImageFile, out Rect rcCrop, out Rect rcTarget, out double dOpacity) {
      // Both rectangles stay empty at the origin when the engine call fails.
      rcCrop = new Rect(0, 0, 0, 0);
      rcTarget = new Rect(0, 0, 0, 0);

      int nResult = 0;
      double dCropRectX1, dCropRectY1, dCropRectX2, dCropRectY2;
      double dTargetRectMidX, dTargetRectMidY, dTargetRectWidth, dTargetRectHeight;
      m_mvAppCoord.GetWatermarkInfo(out	sImageFile,
                                    out dCropRectX1, out dCropRectY1, out dCropRectX2, out dCropRectY2,
                                    out dTargetRectMidX, out dTargetRectMidY, out dTargetRectWidth, out dTargetRectHeight,
                                    out	dOpacity,
                                    out nResult);

      if (nResult == 0)
        return;

      rcCrop.X = dCropRectX1;
      rcCrop.Y = dCropRectY1;
      // Crop corners become origin and size: corners (0.1, 0.2) and (0.5, 0.8) give X 0.1, Y 0.2,
      // Width 0.4, Height 0.6. A second corner left of or above the first would make WPF's Rect
      // reject the negative size.
      rcCrop.Width = dCropRectX2 - dCropRectX1;
      rcCrop.Height = dCropRectY2 - dCropRectY1;

      // The target keeps its midpoint form: rcTarget.X and Y are the centre, not the top-left,
      // matching what ApplyWatermarkInfo takes back.
      rcTarget.X = dTargetRectMidX;
      rcTarget.Y = dTargetRectMidY;
      rcTarget.Width = dTargetRectWidth;
      rcTarget.Height = dTargetRectHeight;
    }

    /// <summary>
    /// Parameters follow the engine's order: crop as two corners, target as midpoint and size, then
    /// opacity.
    /// </summary>
    public void ApplyWatermarkInfo(string sImageFile, double dCropRectX1, double dCropRectY1, double dCropRectX2, double dCropRectY2, double dTargetRectMidX, double dTargetRectMidY, double dTargetRectWidth, double dTargetRectHeight, double dOpacity) {
      int nResult = 0;

      m_mvAppCoord.ApplyWatermarkInfo(sImageFile,
                                      dCropRectX1, dCropRectY1, dCropRectX2, dCropRectY2,
                                      dTargetRectMidX, dTargetRectMidY, dTargetRectWidth, dTargetRectHeight,
                                      dOpacity,
                                      out nResult);

      if (nResult == 0)
        return;
    }
    #endregion

    #region Copyright API
    /// <summary>
    /// The engine packs the background opacity into the top byte of nBgColor. This method splits it
    /// out into dBgOpacity and returns the colour with that byte forced to 0xFF.
    /// </summary>
    public void GetCopyrightInfo(out int nEnabled, out string sText, out uint nFontColor, out string sLogFont, out uint nTextEffectType, out Rect rcTarget, out int nUseBgColor, out uint nBgColor, out Double dBgOpacity) {
      rcTarget = new Rect(0, 0, 0, 0);

      int nResult = 0;
      double rcTargetLeft, rcTargetTop, rcTargetWidth, rcTargetHeight;
      uint nBgType;
      m_mvAppCoord.GetCopyrightInfo(out	nEnabled, out sText, out nFontColor, out sLogFont, out nTextEffectType,
                                    out nBgType, out nBgColor,
                                    out rcTargetLeft, out rcTargetTop, out rcTargetWidth, out rcTargetHeight,
                                    out	nResult);

      // On failure the outputs get fixed defaults: no background colour, full opacity and a fixed
      // opaque colour, while rcTarget stays empty.
      if (nResult == 0) {
        nUseBgColor = 0;
        dBgOpacity = 1;
        nBgColor = 0xFFC0C0C0;
        return;
      }

      nUseBgColor = (int)nBgType;
      // Example: 0x80336699 gives an opacity of 0x80 / 255 ≈ 0.502 and a returned colour of
      // 0xFF336699.
      dBgOpacity = ((double)(nBgColor >> 24)) / 255;
      nBgColor = nBgColor | 0xFF000000;

      rcTarget.X = rcTargetLeft;
      rcTarget.Y = rcTargetTop;
      rcTarget.Width = rcTargetWidth;
      rcTarget.Height = rcTargetHeight;
    }

    public void ApplyCopyrightInfo(int nEnabled, string sText, uint nFontColor, string sLogFont, uint nTextEffectType, Rect rcTarget, int nUseBgColor, uint nBgColor, double dBgOpacity) {
      int nResult = 0;

      // Reverses the split: the low 24 bits of nBgColor plus opacity × 255, truncated to a byte,
      // in the top byte. An opacity of 0.5 gives 127, so 0x336699 becomes 0x7F336699; dBgOpacity
      // is expected to lie within 0..1.
      uint nFullBgColor = (nBgColor & 0x00FFFFFF) | (((uint)(byte)(dBgOpacity * 255)) << 24);
      m_mvAppCoord.ApplyCopyrightInfo(nEnabled, sText, nFontColor, sLogFont, nTextEffectType,
                                      (uint)nUseBgColor, nFullBgColor,
                                      rcTarget.X, rcTarget.Y, rcTarget.Width, rcTarget.Height,
                                      out nResult);

      if (nResult == 0)
        return;
    }
    #endregion

    #region Resource Importing: Styles, Image, Musics, Videos
    public void SelectMVStyle(string sStyle) {
			int nResult=0;
      // Makes the named style active in the engine; a failure is silent.
      m_mvAppCoord.SetActiveStyle(sStyle, out nResult);
			if (nResult == 0)
				return;
		}

    /// <summary>
    /// Points an existing source id at a new file path and reports whether the engine accepted it.
    /// </summary>
    public bool ResetSrcPath(int nId, string sFile) {
			int nResult=0;
      m_mvAppCoord.ResetSourcePath(nId, sFile, out nResult);
			if (nResult == 0)
				return false;

			return true;
		}

    public bool LoadImageSrc(string sFileFullPath, out int nId) {
			int nResult=0;

      // nId is meaningful only when true is returned.
      m_mvAppCoord.LoadImageSrc(sFileFullPath, 0, out nId, out nResult);
			if (nResult == 0)
				return false;

			return true;
		}

    /// <summary>
    /// The thumbnail comes back as two uint values, bounded by nMaxThumbWidth and nMaxThumbHeight;
    /// the enhancement flags are passed as given.
    /// </summary>
    public bool GetImageInfo(int nId, int bRedEye, int bAutoEnhance, int bNoiseRemove, out string sEnhancedFile, out int nWidth, out int nHeight, out string sTimeTaken, int nMaxThumbWidth, int nMaxThumbHeight, out uint uThumbBuffer, out uint uThumbBufSize) {
      int nResult = 0;

      m_mvAppCoord.GetImageInfo(nId,
                                      bRedEye,
                                      bAutoEnhance,
                                      bNoiseRemove,
                                      out sEnhancedFile,
                                      out nWidth,
                                      out nHeight,
                                      out sTimeTaken,
                                      nMaxThumbWidth,
                                      nMaxThumbHeight,
                                      out uThumbBuffer,
                                      out uThumbBufSize,
                                      out nResult);

			if (nResult == 0)
				return false;

			return true;
		}

    public void LoadImageCaption(int nId) {
			int nResult = 0;
      // Uses IMG_CAP_FLAG_UPDATE_METADATA, as LoadPicSource does.
      m_mvAppCoord.LoadImageCaption(nId, (int)IMAGE_CAPTION_FLAGS.IMG_CAP_FLAG_UPDATE_METADATA, out nResult);
		}

    public void LoadImageOrientation(int nId, out int nRotate) {
			int nResult = 0;
			m_mvAppCoord.LoadImageOrientation(nId, out nRotate, out nResult);
		}

    /// <summary>
    /// Runs load, info, orientation and caption in that order and stops at the first failure. Only
    /// a failed load resets nId to -1. Later failures return false with nId still naming the loaded
    /// image, which is not deleted here.
    /// </summary>
    public bool LoadPicSource(string sFileFullPath, out int nId, out int nRotate, out int nWidth, out int nHeight) {
			int nResult = 0;

      // img src
      m_mvAppCoord.LoadImageSrc(sFileFullPath, 0, out nId, out nResult);
      if (nResult == 0) {
        nId = -1;
        nRotate = -1;
        nWidth = 0;
        nHeight = 0;
        return false;
      }

      // image info
      string sEnhancedFile, sTimeTaken;
      uint uThumbBuffer, uThumbBufSize;
      // Enhancement flags are all 0 and the thumbnail is bounded to 100 × 100; the thumbnail,
      // enhanced-file and time-taken outputs are dropped.
      m_mvAppCoord.GetImageInfo(nId, 0, 0, 0, out sEnhancedFile, out nWidth, out nHeight, out sTimeTaken, 100, 100, out uThumbBuffer, out uThumbBufSize, out nResult);
      if (nResult == 0) {
        nRotate = -1;
        return false;
      }

      // Rotate
      m_mvAppCoord.LoadImageOrientation(nId, out	nRotate, out nResult);
      if (nResult == 0)
        return false;

      // Caption
      // no image dialog support in WPF, so pass 1 always
      m_mvAppCoord.LoadImageCaption(nId, (int)IMAGE_CAPTION_FLAGS.IMG_CAP_FLAG_UPDATE_METADATA, out nResult);
      if (nResult == 0)
        return false;

      return true;
    }

    public void GetImageMinSegDur(int lUniqueID, out Double pdDuration) {
      int nResult = 0;
      m_mvAppCoord.GetImageMinSegDur(lUniqueID, out pdDuration, out nResult);
    }

    public void SetImageMinSegDur(int lUniqueID, double dDuration) {
      int nResult = 0;
      m_mvAppCoord.SetImageMinSegDur(lUniqueID, dDuration, out nResult);
    }

    public bool LoadVideoSrc(string sFileFullPath, out int nId) {
			int nResult=0;

      m_mvAppCoord.LoadVideoSrc(sFileFullPath, 0, out nId, out nResult);
			if (nResult == 0)
				return false;

			return true;
		}

    /// <summary>
    /// A failed load gives every output a neutral value. When only GetVideoInfo fails, nId stays
    /// valid and the other outputs hold whatever the engine wrote.
    /// </summary>
    public bool LoadVidSource(string sFileFullPath, out int nId, out string sThumb, out double dblDur, out bool bIs16x9, out int nWidth, out int nHeight) {
      int nResult = 0;

      m_mvAppCoord.LoadVideoSrc(sFileFullPath, 0, out nId, out nResult);
      if (nResult == 0) {
        nId = -1;
        sThumb = "";
        dblDur = 0.0;
        bIs16x9 = false;
        nWidth = 0;
        nHeight = 0;
        return false;
      }

      Double dblStart, dblEnd, dblFrameRate;
      uint uIs16x9 = 0;
      m_mvAppCoord.GetVideoInfo(nId, out sThumb, out dblStart, out dblEnd, out dblDur, out dblFrameRate, out uIs16x9, out nWidth, out nHeight, out nResult);
      if (nResult == 0) {
        bIs16x9 = false;
        return false;
      }

      // Any non-zero flag counts as 16:9.
      if (uIs16x9 == 0)
        bIs16x9 = false;
      else
        bIs16x9 = true;

      return true;
    }

    /// <summary>
    /// Load visual source for quick preview if possible
    /// </summary>
    public bool QuickloadVideo(string sFileFullPath, uint dwUnsupportedFmt, out bool bSupported) {
      // The return value reports whether the call worked, and bSupported reports the engine's
      // verdict; bSupported is false whenever the call failed.
      int nResult = 0, nSupported = 0;

      m_mvAppCoord.QuickloadVideo(sFileFullPath, dwUnsupportedFmt, out nSupported, out nResult);
      if (nResult == 0) {
        bSupported = false;
        return false;
      }

      if (nSupported == 0)
        bSupported = false;
      else
        bSupported = true;

      return true;
    }

    public bool GetQuickloadVideoInfo(string bsFile, out string pbsThumbnail, out Double pdDuration, out bool bIs16x9, out int plWidth, out int plHeight) {
      int nResult = 0;
      uint unIs16x9;

      m_mvAppCoord.GetQuickloadVideoInfo(bsFile, out pbsThumbnail, out pdDuration, out unIs16x9, out plWidth, out plHeight, out nResult);
      if (nResult == 0) {
        bIs16x9 = false;
        return false;
      }

      if (unIs16x9 == 0)
        bIs16x9 = false;
      else
        bIs16x9 = true;

      return true;
    }

    /// <summary>
    /// An empty string means no cached thumbnail, including when the call fails.
    /// </summary>
    public void GetCachedVideoThumbnail(string bsFile, Double dStartLoc, out string pbstrCachedThumb) {
      int nResult = 0;
      m_mvAppCoord.GetCachedVideoThumbnail(bsFile, dStartLoc, out pbstrCachedThumb, out nResult);
      if (nResult == 0)
        pbstrCachedThumb = "";
    }

    /// <summary>
    /// Counts as cached only if the call succeeded and the returned path exists on disk right now.
    /// </summary>
    public void GetCachedImageThumbnail(string bsFile, out string pbstrCachedThumb, out bool pnThumbIsCached) {
      int nResult = 0;
      m_mvAppCoord.GetCachedImageThumbnail(bsFile, out pbstrCachedThumb, out nResult);
      if (nResult == 0)
        pnThumbIsCached = false;
      else
        pnThumbIsCached = File.Exists(pbstrCachedThumb);
    }

    public bool CreateMVFile(string bsFile) {
      int nResult = 0;
      m_mvAppCoord.CreateMVFile(bsFile, out nResult);
      if (nResult == 0)
        return false;

      return true;
    }

    /// <summary>
    /// Loads the file, reads its tags, then reads its album art. If either later step fails, the
    /// source is deleted from the engine before returning false, though nId still holds the deleted
    /// id.
    /// </summary>
    public bool LoadMusSource(string sFileFullPath, out int nId, out Double dblStart, out Double dblStop, out Double dblDur, out int nBitRate, out string sAlbumTitle, out string sSongTitle, out int nProtected, out string sArtistName, out uint unAlbumArt, out uint unMemSize) {
			int nResult = 0;

			// Music is loaded with flag 1, where the image and video loaders pass 0.
			m_mvAppCoord.LoadMusicSrc(sFileFullPath, 1, out nId, out nResult);

			if (nResult == 0 )
            {
				nId	= -1;
				dblDur = 0.0;
				dblStart = 0.0;
				dblStop = 0.0;
				nBitRate = 0;
				nProtected = 0;
				sAlbumTitle = "";
				sSongTitle	= "";
                sArtistName = "";
				unMemSize = 0;
				unAlbumArt = 0;
				return false;
			}

      m_mvAppCoord.GetMusicInfo(nId,
                                      out dblStart,
                                      out dblStop,
                                      out dblDur,
                                      out nBitRate,
                                      out nProtected,
                                      out sAlbumTitle,
                                      out sSongTitle,
                                      out sArtistName,
                                      out nResult);

			if (nResult == 0 )
            {
				unMemSize = 0;
				unAlbumArt = 0;
				DeleteMedia(nId);
				return false;
			}

			unMemSize = 0;
            uint unNULL;
            // The first output of GetAlbumArtData is dropped; unAlbumArt and unMemSize go back to
            // the caller.
            m_mvAppCoord.GetAlbumArtData(nId,
                                        out unNULL,
                                        out unAlbumArt,
                                        out unMemSize,
                                        out nResult);
			if (nResult == 0 )
            {
				DeleteMedia(nId);
				return false;
			}

			return true;
		}

    public void SetImageRotation(int UID, int nRotate) {
			int nResult = 0;
			m_mvAppCoord.SetImageOrientation(UID, nRotate, out nResult);
		}

    /// <summary>
    /// Rebuilds the engine's visual collection (type 1) from vsl in list order. A failed clear
    /// returns at once and adds nothing.
    /// </summary>
    public void AddMVVisual(VisualSourceList vsl) {
        int nResult = 0;

        m_mvAppCoord.ClearMediaCollection(1, out nResult);
        if (nResult == 0)
            return;

        foreach (VisualSource vs in vsl) {
            // For videos not opened from a project and not yet HX-loaded, highlight info and
            // captions are loaded once the engine reports them analysed. IsMediaAnalyzedHX also
            // sets m_nCurHXVidID to that id and the HX duration to 0, so after the loop the
            // current HX video is the last one tested.
            if (!vs.IsFromProj && vs.IsVideo && !vs.IsHXLoaded && IsMediaAnalyzedHX(vs.ID, 0) == true) {
                // also ret hilite infos to disp
                LoadHXCaptionFromDscr(vs.ID);
            }

            // Every source is added whether or not an earlier add failed.
            m_mvAppCoord.AddMediaToCollection(vs.ID, out nResult);
        }
    }

    /// <summary>
    /// Same rebuild for music, using collection type 0.
    /// </summary>
    public void AddMVMusic(MusicSourceList msl) {
			int nResult = 0;

			m_mvAppCoord.ClearMediaCollection(0, out nResult);
			if (nResult == 0)
				return;

			foreach (MusicSource ms in msl)
				m_mvAppCoord.AddMediaToCollection(ms.ID, out nResult);
		}

    /// <summary>
    /// The STORAGE_TYPE value is passed to the engine as a uint.
    /// </summary>
    public void GetLastStoreFolder(STORAGE_TYPE nType, out string sFolder) {
			int nResult = 0;
			m_mvAppCoord.GetLastStoreFolder((uint)nType, out sFolder, out nResult);
		}

    public void SetLastStoreFolder(STORAGE_TYPE nType, string sFolder) {
			int nResult = 0;
			m_mvAppCoord.SetLastStoreFolder((uint)nType, sFolder, out	nResult);
		}

    public void DeleteMedia(int nId) {
			int nResult=0;
			m_mvAppCoord.DeleteMedia(nId, out nResult);
		}

    /// <summary>
    /// Removes every source from the engine in one call; the result is dropped.
    /// </summary>
    public void DeleteAllMedia() {
      int nResult = 0;
      nResult = m_mvAppCoord.DeleteAllMedia();
   }

    /// <summary>
    /// Splits source lUniqueID at dClipLoc; the engine returns the shortened end and the id of the
    /// new clip.
    /// </summary>
    public void SplitSourceToClips(int lUniqueID, double dClipLoc, out double pdblNewEnd, out int plNewClipUniqueID) {
			int nResult=0;
      m_mvAppCoord.SplitSourceToClips(lUniqueID, dClipLoc, out pdblNewEnd, out plNewClipUniqueID, out nResult);
		}

    public void SetSourceClipTiming(int lUniqueID, double dStartLoc, double dStopLoc) {
			int nResult=0;
      m_mvAppCoord.SetSourceClipTiming(lUniqueID, dStartLoc, dStopLoc, out nResult);
		}

    /// <summary>
    /// dblDur is replaced by stop minus start, so start 2.0 and stop 7.5 give 5.5, the clip length
    /// rather than the engine's own figure. On failure dblDur is 0 and the other outputs are as the
    /// engine left them.
    /// </summary>
    public void GetVideoClipInfo(int nId, out string sThumb, out double dblStart, out double dblStop, out double dblDur) {
			int nResult=0;
      double dblFrameRate;
      uint uIs16x9;
      int	nWidth, nHeight;

      m_mvAppCoord.GetVideoInfo(nId, out sThumb, out dblStart, out dblStop, out dblDur, out	dblFrameRate, out uIs16x9, out nWidth, out nHeight, out	nResult);

			if (nResult == 0) {
				dblDur = 0.0;
				return;
			}

			dblDur = dblStop - dblStart;
		}

    /// <summary>
    /// Video being split along its shot boundaries; set by StartVideoSplittingTimer and cleared by
    /// StopVideoSplittingTimer.
    /// </summary>
    public VisualSource _vidForSplit;

    /// <summary>
    /// Enters SPLITTING_VID_BY_SHOTS and restarts the timer at 5 ms, with the total taken from the
    /// boundary count. The tick only reports progress from _splitIndex, so whatever performs the
    /// splits has to advance that field.
    /// </summary>
    public void StartVideoSplittingTimer(VisualSource vs) {
      _vidForSplit = vs;
      _splitTotal = vs.ShotBoundaryList.Count;
      _splitIndex = 0;
      m_nCurState = ENGINE_STATE.SPLITTING_VID_BY_SHOTS;
      m_timer.Stop();
      m_timer.Interval = new TimeSpan(0, 0, 0, 0, 5);
      m_timer.Start();
    }

    /// <summary>
    /// Resets every split field and the state, stops the timer, and sets the interval back to 400
    /// ms without restarting it. Unlike TimerStop it raises no IDLE notification.
    /// </summary>
    public void StopVideoSplittingTimer() {
      _splitIndex = 0;
      _splitTotal = 0;
      _vidForSplit = null;
      _vsSplitCache = null;
      _bReady2Split = false;
      m_nCurState = ENGINE_STATE.IDLE;
      m_timer.Stop();
      m_timer.Interval = new TimeSpan(0, 0, 0, 0, 400);
    }

    /// <summary>
    /// Split counters; the SPLITTING_VID_BY_SHOTS case of UpdateTimer turns them into a 0..1 value.
    /// </summary>
    public int _splitTotal;
    public int _splitIndex;
    public VisualSource _vsSplitCache;
    /// <summary>
    /// Read by the ANALYZING_HX tick: while true, a finished analysis keeps the timer running
    /// instead of stopping it.
    /// </summary>
    public bool _bReady2Split;
    #endregion

    #region Movie Settings and Preview Engine
    /// <summary>
    /// True when at least one shot boundary lies outside the no-split margin around the clip's
    /// start and end.
    /// </summary>
    public bool HasSplittableBounds(VisualSource vSource) {
      int nFirstIdx = GetFirstSplittableBoundIdx(vSource);
      return -1 != nFirstIdx;
    }

    /// <summary>
    /// Scans ShotBoundaryList in order and returns the index of the first usable boundary. Returns
    /// -1 when the source or its list is null, or when every boundary is too close to an end.
    /// </summary>
    public int GetFirstSplittableBoundIdx(VisualSource vSource) {
      if ((vSource != null) &&
        (vSource.ShotBoundaryList != null)) {
        for (int i = 0; i < vSource.ShotBoundaryList.Count; i++) {
          if (false == IsWithinNoSplitMargin(vSource.ShotBoundaryList[i], vSource.StartTime, vSource.EndTime)) {
            return i;
          }
        }
      }

      return -1;
    }

    /// <summary>
    /// Margin in the same units as the boundary and clip times.
    /// </summary>
    const Double NOSPLIT_MARGIN = 0.1;
    /// <summary>
    /// Example with clip 10.0 to 20.0: a boundary at 10.05 is within the margin, one at 15.0 is
    /// not, and one at 19.95 is within it again. The comparison is strict, so a boundary exactly
    /// 0.1 from an end counts as outside.
    /// </summary>
    public bool IsWithinNoSplitMargin(double dPos, double dStart, double dEnd) {
      return ((Math.Abs(dPos - dStart) < NOSPLIT_MARGIN) || (Math.Abs(dPos - dEnd) < NOSPLIT_MARGIN));
    }

    /// <summary>
    /// Preview the title & credits in Magic Moment UI
    /// Setup the preview for making the title or credits in the Magic Moment UI
    /// </summary>
    public bool SetupPreviewTC(Int32 nCredits) {
      // PLAY_TITLE_CREDIT_TYPE_TITLE_ONLY selects the title session; any other value selects
      // credits.
      uint accessType;
      {
		    if (nCredits == (int)PLAY_TITLE_TYPE.PLAY_TITLE_CREDIT_TYPE_TITLE_ONLY ) 
          accessType = (uint)telviVel.API_TYPE.ACCESS_TITLE;
	       else
          accessType = (uint)telviVel.API_TYPE.ACCESS_CREDITS;
      }
			int nResult = 0;

      // If a title or credits preview is playing, it is stopped first. When switching, the session
      // currently playing is the one stopped, not the requested one; TimerStop then sets IDLE and
      // notifies.
      if(m_nCurState == ENGINE_STATE.PLAYING_TITLE ||
			    m_nCurState == ENGINE_STATE.PLAYING_CREDITS) {
        if (m_nCurState == ENGINE_STATE.PLAYING_TITLE &&
          accessType == (uint)telviVel.API_TYPE.ACCESS_CREDITS)
          m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_TITLE, 0, out nResult);
			  else if (m_nCurState == ENGINE_STATE.PLAYING_CREDITS &&
						accessType == (uint)telviVel.API_TYPE.ACCESS_TITLE)
          m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_CREDITS, 0, out nResult);
			  else
          m_mvAppCoord.StopPreview(accessType, 0, out nResult);

			  if (nResult == 0 ) {
				  TimerStop();
				  return false;
			  }
        TimerStop();
		  }

      // Without a window there is nothing to set up, so false is returned before SetupPreview is
      // called.
      if (0 == (int)m_hPreviewWnd) // no valid preview window area yet
        return false;

		  // Uses the shared window handle and rectangle; the id argument is 0 for title and
		  // credits.
		  m_mvAppCoord.SetupPreview(accessType, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, 0, out nResult);

		  if (nResult == 0 )
			  return false;

		  return true;
    }

    /// <summary>
    /// Stop the preview of the title or credits.
    /// </summary>
    public void StopPreviewTC(bool bTitle) {
			// Stops the requested session, and stops the timer whatever the engine reports.
			int nResult=0;
            m_mvAppCoord.StopPreview(bTitle ? (uint)telviVel.API_TYPE.ACCESS_TITLE : (uint)telviVel.API_TYPE.ACCESS_CREDITS, 0, out nResult);

			TimerStop();
		}

    /// <summary>
    /// Preview the title & credits in Magic Moment UI
    /// Play the preview for making the title or credits in the Magic Moment UI
    /// </summary>
    public void PlayPreviewTC(Int32 nCredits) {
      // Same stop-first handling as SetupPreviewTC, then StartPreview. The state becomes
      // PLAYING_TITLE or PLAYING_CREDITS only on success, so the tick polls the right session.
      uint accessType;
      {
        if (nCredits == (int)PLAY_TITLE_TYPE.PLAY_TITLE_CREDIT_TYPE_TITLE_ONLY )
          accessType = (uint)telviVel.API_TYPE.ACCESS_TITLE;
        else
          accessType = (uint)telviVel.API_TYPE.ACCESS_CREDITS;
      }
		  int nResult=0;

		  if(m_nCurState == ENGINE_STATE.PLAYING_TITLE ||
			    m_nCurState == ENGINE_STATE.PLAYING_CREDITS) {
			  if (m_nCurState == ENGINE_STATE.PLAYING_TITLE &&
          accessType == (uint)telviVel.API_TYPE.ACCESS_CREDITS)
          m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_TITLE, 0, out nResult);
			  else if (m_nCurState == ENGINE_STATE.PLAYING_CREDITS &&
						  accessType == (uint)telviVel.API_TYPE.ACCESS_TITLE)
          m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_CREDITS, 0, out nResult);
			  else
          m_mvAppCoord.StopPreview(accessType, 0, out nResult);

			  if (nResult == 0) {
            TimerStop();
				    return;
			  }
            TimerStop();
		  }

      m_mvAppCoord.StartPreview(accessType, 0, out nResult);

      if (nResult == 0)
        return;

      if (accessType == (uint)telviVel.API_TYPE.ACCESS_CREDITS)
        m_nCurState = ENGINE_STATE.PLAYING_CREDITS;
      else
        m_nCurState = ENGINE_STATE.PLAYING_TITLE;

		// Restarts polling; the tick stops the session once its position reaches 1 or its status
		// is 1.
		TimerStart();
    }

    /// <summary>
    /// shutdown the telviVelLib engine preview.
    /// Do not forget to call this function before the engine shutdown
    /// </summary>
    public void ShutdownPreviewTC(Int32 nCredits) {
      uint accessType;
      {
		    if (nCredits == (int)PLAY_TITLE_TYPE.PLAY_TITLE_CREDIT_TYPE_TITLE_ONLY )
			    accessType = (uint)telviVel.API_TYPE.ACCESS_TITLE;
		    else
			    accessType = (uint)telviVel.API_TYPE.ACCESS_CREDITS;
      }
      // Polling is stopped before the engine session is shut down.
      TimerStop();
		  int nResult = 0;
      m_mvAppCoord.ShutdownPreview(accessType, 0, out nResult);
		  if (nResult == 0)
			  return;
    }

    /// <summary>
    /// Refresh the preview for making the title or credits in the Magic Moment UI
    /// </summary>
    public void RefreshPreviewTC(Int32 nCredits) {
      uint accessType;
      {
		    if (nCredits == (int)PLAY_TITLE_TYPE.PLAY_TITLE_CREDIT_TYPE_TITLE_ONLY )
			    accessType = (uint)telviVel.API_TYPE.ACCESS_TITLE;
		    else
			    accessType = (uint)telviVel.API_TYPE.ACCESS_CREDITS;
      }
        int nResult;
        // Passes m_nCurHXVidID as the id argument, as the HX refresh does.
        m_mvAppCoord.RefreshPreview(accessType, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, m_nCurHXVidID, out nResult);
	}

    /// <summary>
    /// Magic Moment UI
    /// Set up the preview of a single video source by its ID, duration and offset
    /// </summary>
    public void SetupPreviewHX(int nID, double dblDur, double dblDurOffset) {
      // Returns without touching any field when no window is set.
      if (0 == (int)m_hPreviewWnd) // no valid preview window area yet
        return;

		  int nResult=0;

		  // Stored before the call so that UpdateTimer can normalise the HX position; a failed
		  // setup resets them to -1 and 0.
		  m_nCurHXVidID = nID;
		  m_dblCurHXVidDur = dblDur;
		  m_dblCurHXVidDurOffset = dblDurOffset;

		  m_mvAppCoord.SetupPreview((uint)telviVel.API_TYPE.ACCESS_HX, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, m_nCurHXVidID, out nResult);

		  if (nResult == 0 ) {
			  m_nCurHXVidID = -1;
			  m_dblCurHXVidDur = 0;
			  m_dblCurHXVidDurOffset = 0;
		  }
	  }

    public void SetupPreviewSrcVid(int nVidIdx) {
      if (0 == (int)m_hPreviewWnd) // no valid preview window area yet
        return;
      // The index is recorded even if SetupPreview fails, so later play, pause, seek and stop
      // calls use it.
      m_nCurSrcVidIdx = nVidIdx;

	    int nResult=0;

      m_mvAppCoord.SetupPreview((uint)telviVel.API_TYPE.ACCESS_SRC_VID, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, m_nCurSrcVidIdx, out nResult);
	    }

    public void SetupPreviewSrcMus(int nMusIdx) {
      m_nCurSrcMusIdx = nMusIdx;

      int nResult = 0;

      // Music needs no window, so the handle and rectangle are passed as zeros.
      m_mvAppCoord.SetupPreview((uint)telviVel.API_TYPE.ACCESS_SRC_MUS, 0, 0, 0, 0, 0, m_nCurSrcMusIdx, out nResult);
    }

    /// <summary>
    /// On success clears PreviewStopped, enters PLAYING_HX and restarts m_timer directly, without
    /// TimerStart's progress reset.
    /// </summary>
    public void PlayPreviewHX() {
			int nResult=0;
      m_mvAppCoord.StartPreview((uint)telviVel.API_TYPE.ACCESS_HX, m_nCurHXVidID, out nResult);
			if (nResult == 0)
				return;

			m_bPreviewStopped = false;

			m_nCurState = ENGINE_STATE.PLAYING_HX;
            m_timer.Stop();
            m_timer.Start();
		}

    public void PlayPreviewSrcVid() {
			int nResult=0;
      m_mvAppCoord.StartPreview((uint)telviVel.API_TYPE.ACCESS_SRC_VID, m_nCurSrcVidIdx, out nResult);
			if (nResult == 0)
				return;

			m_bPreviewStopped = false;

      m_nCurState = ENGINE_STATE.PLAYING_SOURCE_VID;
      m_timer.Stop();
      m_timer.Start();
		}

    public void PlayPreviewSrcMus() {
      int nResult = 0;
      m_mvAppCoord.StartPreview((uint)telviVel.API_TYPE.ACCESS_SRC_MUS, m_nCurSrcMusIdx, out nResult);
			if (nResult == 0)
				return;

			m_bPreviewStopped = false;

      m_nCurState = ENGINE_STATE.PLAYING_SOURCE_MUS;
      m_timer.Stop();
      m_timer.Start();
		}

    /// <summary>
    /// Stops polling without TimerStop, so no IDLE notification is raised and progress keeps its
    /// last value. The paused state is what the Play methods leave when they restart polling.
    /// </summary>
    public void PausePreviewSrcVid() {
      int nResult = 0;
      double dblPausePos;
      m_mvAppCoord.PausePreview((uint)telviVel.API_TYPE.ACCESS_SRC_VID, out	dblPausePos, m_nCurSrcVidIdx, out	nResult);

      m_timer.Stop();
      m_nCurState = ENGINE_STATE.PAUSED_PLAYING_SOURCE_VID;
    }

    public void PausePreviewSrcMus() {
      int nResult = 0;
      double dblPausePos;
      m_mvAppCoord.PausePreview((uint)telviVel.API_TYPE.ACCESS_SRC_MUS, out	dblPausePos, m_nCurSrcMusIdx, out	nResult);

      m_timer.Stop();
      m_nCurState = ENGINE_STATE.PAUSED_PLAYING_SOURCE_MUS;
    }

    public void PausePreviewHX() {
			int nResult=0;
			double dblPausePos;
      m_mvAppCoord.PausePreview((uint)telviVel.API_TYPE.ACCESS_HX, out dblPausePos, m_nCurHXVidID, out nResult);

            m_timer.Stop();
			m_nCurState = ENGINE_STATE.PAUSED_PLAYING_HX;
		}

    public void SeekPreviewToPosHX(double dblPos) {
			int nResult=0;
      m_mvAppCoord.SeekPreviewToPos((uint)telviVel.API_TYPE.ACCESS_HX, dblPos, m_nCurHXVidID, out nResult);
		}

    public void SeekPreviewToPosSrcVid(double dblPos) {
      int nResult = 0;
      m_mvAppCoord.SeekPreviewToPos((uint)telviVel.API_TYPE.ACCESS_SRC_VID, dblPos, m_nCurSrcVidIdx, out	nResult);
    }

    public void SeekPreviewToPosSrcMus(double dblPos) {
      int nResult = 0;
      m_mvAppCoord.SeekPreviewToPos((uint)telviVel.API_TYPE.ACCESS_SRC_MUS, dblPos, m_nCurSrcMusIdx, out	nResult);
    }

    public void GetPreviewPosSrcVid(out Double dblPos) {
      int nResult = 0;
      m_mvAppCoord.GetPreviewPos((uint)telviVel.API_TYPE.ACCESS_SRC_VID, out	dblPos, m_nCurSrcVidIdx, out	nResult);
    }

    public void GetPreviewPosSrcMuc(out Double dblPos) {
      int nResult = 0;
      m_mvAppCoord.GetPreviewPos((uint)telviVel.API_TYPE.ACCESS_SRC_MUS, out	dblPos, m_nCurSrcMusIdx, out	nResult);
    }
    
    public void GetPreviewPosHX(out Double dblPos) {
      int nResult = 0;
      m_mvAppCoord.GetPreviewPos((uint)telviVel.API_TYPE.ACCESS_HX, out	dblPos, m_nCurHXVidID, out	nResult);
    }

    /// <summary>
    /// Whatever the engine result, the preview is marked stopped, and TimerStop resets the state to
    /// IDLE and notifies.
    /// </summary>
    public void StopPreviewHX() {
			int nResult=0;
      m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_HX, m_nCurHXVidID, out nResult);
			if (nResult == 0) {
				m_bPreviewStopped = true;
              TimerStop();
				return;
			}

			m_bPreviewStopped = true;
            TimerStop();
		}

    public void StopPreviewSrcVid() {
			int nResult=0;
      m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_SRC_VID, m_nCurSrcVidIdx, out	nResult);
			if (nResult == 0) {
				m_bPreviewStopped = true;
              TimerStop();
              return;
			}

			m_bPreviewStopped = true;
			TimerStop();
    }

    public void StopPreviewSrcMus() {
      if (m_nCurSrcMusIdx == 0)
        return; // there is a symetric situation on set up, ignore the stop as well
      int nResult = 0;
      m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_SRC_MUS, m_nCurSrcMusIdx, out	nResult);
      if (nResult == 0) {
        m_bPreviewStopped = true;
        TimerStop();
        return;
      }

      m_bPreviewStopped = true;
      TimerStop();
    }

    /// <summary>
    /// Only a successful shutdown marks the preview stopped and clears m_nCurHXVidID to -1.
    /// </summary>
    public void ShutdownPreviewHX() {
			int nResult=0;
      m_mvAppCoord.ShutdownPreview((uint)telviVel.API_TYPE.ACCESS_HX, m_nCurHXVidID, out nResult);
			if (nResult == 0)
				return;

			m_bPreviewStopped = true;
			m_nCurHXVidID = -1;
		}

    /// <summary>
    /// A successful shutdown marks the preview stopped but keeps m_nCurSrcVidIdx.
    /// </summary>
    public void ShutdownPreviewSrcVid() {
      int nResult = 0;
      m_mvAppCoord.ShutdownPreview((uint)telviVel.API_TYPE.ACCESS_SRC_VID, m_nCurSrcVidIdx, out	nResult);
      if (nResult == 0)
        return;

      m_bPreviewStopped = true;
    }

    public void ShutDownPreviewSrcMus() {
      if (m_nCurSrcMusIdx == 0)
        return; // there is a symetric situation on set up, ignore the stop as well
      int nResult = 0;
      m_mvAppCoord.ShutdownPreview((uint)telviVel.API_TYPE.ACCESS_SRC_MUS, m_nCurSrcMusIdx, out	nResult);
      if (nResult == 0)
        return;

      m_bPreviewStopped = true;
    }
    #endregion

    #region Preview Highlight Engine
    /// <summary>
    /// The methods in this region act on m_nCurHXVidID, so it must have been set first by
    /// SetupPreviewHX, IsMediaAnalyzedHX, LoadShotBoundary, AnalyseHXVid or CurHXVidID. A failed
    /// count returns 0.
    /// </summary>
    public uint GetHXInfoCount(uint nType) {
			int nResult=0;
			uint nCount=0;
      m_mvAppCoord.GetHXInfoCount(m_nCurHXVidID, nType, out nCount, out nResult);
			if (nResult == 0)
				return 0;
			return nCount;
		}

    /// <summary>
    /// On failure the outputs hold whatever the engine wrote.
    /// </summary>
    public void GetHXInfoByIdx(uint nType, uint nIdx, out Double dblStart, out Double dblEnd) {
			int nResult=0;
			m_mvAppCoord.GetHXInfo(m_nCurHXVidID, nType, nIdx, out dblStart, out dblEnd, out nResult);
			if (nResult == 0)
				return ;
		}

		public uint GetShotBoundaryCount() {
			int nResult=0;
			uint uCount=0;
			m_mvAppCoord.GetShotboundCount(m_nCurHXVidID, out	uCount, out nResult);
			if (nResult == 0)
				return 0;
			return uCount;
		}

    public void GetShotBoundaryInfo(uint nIdx, out Double dblLoc) {
			int nResult=0;
			m_mvAppCoord.GetShotboundInfo(m_nCurHXVidID, nIdx, out dblLoc, out nResult);
			if (nResult == 0)
				return ;
		}    

    /// <summary>
    /// Rebuilds the video's boundary list from the engine, keeping only boundaries strictly inside
    /// StartTime..EndTime, then sets CanSplit and IsHXLoaded. It also makes this video the current
    /// HX video.
    /// </summary>
    public void LoadShotBoundary(VisualSource visualSource) {
      visualSource.ShotBoundaryList = new DoubleCollection();
     
      m_nCurHXVidID = visualSource.ID;

      uint uCount=GetShotBoundaryCount();
      if (uCount > 0) {
        uint uFirstShot = 0;
        double dblVal;
        GetShotBoundaryInfo(0, out dblVal);
        // A first boundary at or before 0 is skipped and the count reduced. For example,
        // boundaries 0.0, 4.2 and 9.8 reported with a count of 3 give uFirstShot 1 and uCount 2,
        // so indexes 1 and 2 are read.
        if (dblVal <= 0) {
          uFirstShot++;
          uCount--;
        }
        for (uint i = uFirstShot; i <= uCount; i++) {
          GetShotBoundaryInfo(i, out dblVal);
          // The strict comparison drops boundaries exactly at the clip's start or end;
          // IsWithinNoSplitMargin then decides CanSplit.
          if ( ( dblVal > visualSource.StartTime )
            && (dblVal < visualSource.EndTime) )
            visualSource.ShotBoundaryList.Add(dblVal);
        }
      }
      visualSource.CanSplit = HasSplittableBounds(visualSource);

      visualSource.IsHXLoaded = true;
    }
    
    public void GetHXDuration() {
		}

    public void DoHXBrief(uint nType) {
			int nResult=0;
			m_mvAppCoord.DoHXBrief(m_nCurHXVidID, nType, out nResult);
			if (nResult == 0)
				return ;
		}

		public void DoHXHeldStart(uint nType, double dblDelay) {
			int nResult=0;
			m_mvAppCoord.DoHXHeldStart(m_nCurHXVidID, nType, dblDelay, out nResult);
			if (nResult == 0)
				return ;
		}

		public void DoHXHeldDown(uint nType) {
			int nResult=0;
			m_mvAppCoord.DoHXHeldDown(m_nCurHXVidID, nType, out nResult);
			if (nResult == 0)
				return ;
		}
		
    public void DoHXHeldEnd(uint nType) {
			int nResult=0;
			m_mvAppCoord.DoHXHeldEnd(m_nCurHXVidID, nType, out nResult);
			if (nResult == 0)
				return ;
		}

    public void GetHXHeldInterval(uint nType, out double hxStart, out double hxEnd) {
			int nResult=0;
			m_mvAppCoord.GetHXHeldInterval(m_nCurHXVidID, nType, out hxStart, out hxEnd, out nResult);
			if (nResult == 0)
				return ;
		}

    public void DoHXAdjustStart(uint type, double hxStart, double hxEnd) {
			int nResult=0;

			m_mvAppCoord.DoHXAdjustStart(m_nCurHXVidID, type, hxStart, hxEnd, out nResult);
			if (nResult == 0)
				return ;
		}

    public void DoHXAdjustEnd(uint type, double hxStart, double hxEnd) {
			int nResult=0;

			m_mvAppCoord.DoHXAdjustEnd(m_nCurHXVidID, type, hxStart, hxEnd, out nResult);
			if (nResult == 0)
				return ;
		}

    public void DoHXNeutralizeCurrent(uint type) {
			int nResult=0;

			m_mvAppCoord.DoHXNeutralizeCurrent(m_nCurHXVidID, type, out nResult);
			if (nResult == 0)
				return ;
		}

    public void SeekHXFrame(Int32 nNext) {
			int nResult=0;

			m_mvAppCoord.SeekHXFrame(m_nCurHXVidID, nNext, out nResult);
			if (nResult == 0)
				return ;
		}

		public void SeekHXSnappoint(Int32 nNext) {
			int nResult=0;
			m_mvAppCoord.SeekHXSnappoint(m_nCurHXVidID, nNext, out nResult);
			if (nResult == 0)
				return ;
		}

		public void UndoHX(){
			int nResult=0;
			m_mvAppCoord.UndoHX(m_nCurHXVidID, out nResult);
			if (nResult == 0)
				return ;
		}

		public void RedoHX(){
			int nResult=0;
			m_mvAppCoord.RedoHX(m_nCurHXVidID, out nResult);
			if (nResult == 0)
				return ;
		}

		/// <summary>
		/// Asks about the current HX video; the overload below takes an explicit id.
		/// </summary>
		public void CanUndoRedoHX(out int nCanUndo, out int nCanRedo) {
			CanUndoRedoHX(m_nCurHXVidID, out nCanUndo, out nCanRedo);
		}

		/// <summary>
		/// The explicit-id form lets callers ask about a video other than the current one.
		/// </summary>
		public void CanUndoRedoHX(int nCurHXVidID, out int nCanUndo, out int nCanRedo){
			int nResult=0;
			int bUndo	= 0;
			int bRedo	= 0;
			// The engine result is not consulted; both flags are copied out as integers.
			m_mvAppCoord.CanUndoRedoHX(nCurHXVidID, out bUndo, out bRedo, out nResult);
			nCanRedo	= bRedo;
			nCanUndo	= bUndo;
		}

		public void DoHXShot(uint nType){
			int nResult=0;
			m_mvAppCoord.DoHXShot(m_nCurHXVidID, nType, out nResult);
			if (nResult == 0)
				return ;
		}

		public void ClearAllHXInfo(int nClearAllHL, int nClearAllEX) {
			int nResult=0;

			m_mvAppCoord.ClearAllHXInfo(m_nCurHXVidID, nClearAllHL, nClearAllEX, out nResult);

			if (nResult == 0)
				return ;
		}

		public void SaveHXInfo() {
			SaveHXInfo(m_nCurHXVidID);
		}

    /// <summary>
    /// The engine expects captions to be finalised before highlight info is saved; captions are
    /// then saved last.
    /// </summary>
    public void SaveHXInfo(int nHXVidID) {
      int nResult = 0;

      // per API design, not a good place but should be done before SaveHXInfo
      m_mvAppCoord.FinalizeCaptionHXInfo(nHXVidID, out nResult);

      m_mvAppCoord.SaveHXInfo(nHXVidID, out nResult);

      m_mvAppCoord.SaveVideoCaption(nHXVidID, out nResult);
    }
		/// <summary>
		/// Check if media has been analyzed
		/// case1: From btnHiLite_Click
		/// case2: From VisualTrackEditor_MouseDoubleClick
		/// if and only if media has been analyzed we can do Hilight editing on itt
		/// </summary>
		/// <param name="Idx"></param>
		/// <returns></returns>
    public bool IsMediaAnalyzedHX(int Idx, double dblDur) {
      // Side effect: makes Idx the current HX video and records dblDur as its duration, even when
      // the engine call fails. AddMVVisual passes 0 for the duration.
      m_nCurHXVidID = Idx;
      m_dblCurHXVidDur = dblDur;

      int nResult = 0;
      int bAnalyzed = 0;
      m_mvAppCoord.IsMediaAnalysed(Idx, out	bAnalyzed, out	nResult);

      if (nResult == 0)
        return false;

      // Only 1 counts as analysed.
      if (bAnalyzed == 1)
        return true;

      return false;
    }

    /// <summary>
    /// Starts analysis of one picture with no preview window; IsDoneAnalyzePic reads its progress.
    /// </summary>
    public void AnalysePic(int UID) {
      int nResult = 0;
      m_mvAppCoord.AnalyseMedia(UID, 0, 0, 0, 0, 0, out nResult);
    }

    /// <summary>
    /// Query the processing progress of dedicated item analysing
    /// </summary>
    /// <param name="UID"></param>
    /// <returns></returns>
    public bool IsDoneAnalyzePic(int UID) {
      // Returns true on an engine error as well as at full progress, so a polling loop built on it
      // ends in both cases.
      int nResult = 0;
      Double dblProgress = 0.0;
      m_mvAppCoord.GetAnalysisProgress(UID, out dblProgress, out nResult);

      if (nResult == 0) // error
        return true;

      if (dblProgress >= 1.0)
        return true;

      return false;
    }

    /// <summary>
    /// Check if media has been analyzed
    /// </summary>
    /// <param name="Idx"></param>
    /// <returns></returns>
    public bool IsMediaAnalyzed(int Idx) {
      // Unlike IsMediaAnalyzedHX, this leaves the HX fields untouched.
      int nResult = 0;
      int bAnalyzed = 0;
      m_mvAppCoord.IsMediaAnalysed(Idx, out	bAnalyzed, out	nResult);

      if (nResult == 0)
        return false;

      return (bAnalyzed == 1);
    }

    /// <summary>
    /// Analyze a single video for highlight editing.
    /// Call AppSDK.AnalyseMedia
    /// </summary>
    /// <param name="Idx"></param>
    public void AnalyseHXVid(int Idx) {
			// On failure only ERR_ANALYSE_MEDIA is reported and the state is unchanged. On success
			// the state becomes ANALYZING_HX and the timer restarts, so the tick polls this
			// video's progress.
			int nResult=0;
      m_mvAppCoord.AnalyseMedia(Idx, 0, 0, 0, 0, 0, out nResult);

			if (nResult == 0) {
				if (cc != null)
				    cc(ENGINE_STATE.ERR_ANALYSE_MEDIA);

				return ;
			}

            m_nCurState = ENGINE_STATE.ANALYZING_HX;
			m_dblMainUIProgress = 0.0;

			// Set after the engine call, so both the ANALYZING_HX tick and CancelAnalyseHXVid act
			// on the video being analysed.
			m_nCurHXVidID = Idx;

            m_timer.Stop();
            m_timer.Start();
		}

    /// <summary>
    /// Cancels the current HX analysis and stops the timer directly; neither the state nor the
    /// subscribers are updated here.
    /// </summary>
    public void CancelAnalyseHXVid() {
			int nResult=0;
      m_mvAppCoord.CancelAnalysis(m_nCurHXVidID, out nResult);
            m_timer.Stop();
        }

    public void DoHXCaption(string sCaption) {
			int nResult=0;
            // The short form uses fixed formatting: colour 0, a fixed font name, -1 for all four
            // placement values, left-bottom alignment and uint.MaxValue for nForAR.
            m_mvAppCoord.DoVideoCaptionBrief(m_nCurHXVidID, sCaption, 0, "Times New Roman", -1, -1, -1, -1, (uint)(API_VIDEO_CAPTION_ALIGN.ALIGN_LEFT | API_VIDEO_CAPTION_ALIGN.ALIGN_BOTTOM), uint.MaxValue, out nResult);
		}

    public void DoHXCaption(string sCaption, uint nColor, string sFont, double dbOffsetX, double dbOffsetY, double dbWidth, double dbHeight, uint nAlign, uint nForAR) {
			int nResult=0;
            m_mvAppCoord.DoVideoCaptionBrief(m_nCurHXVidID, sCaption, nColor, sFont, dbOffsetX, dbOffsetY, dbWidth, dbHeight, nAlign, nForAR, out nResult);
		}

    /// <summary>
    /// Unlike the other caption calls, this takes the video id explicitly instead of using
    /// m_nCurHXVidID.
    /// </summary>
    public void DoCaptionNeutralizeCurrent(int lUniqueID) {
            int nResult = 0;
            m_mvAppCoord.DoCaptionNeutralizeCurrent(lUniqueID, out	nResult);
        }

    /// <summary>
    /// Only the start, end and text are returned; the formatting outputs are dropped.
    /// </summary>
    public void GetVideoCaption(uint Idx, out string sCaption, out Double dblStart, out Double dblEnd) {
			int nResult=0;
			string logfont;
			uint color, align, nForAR;
			double offset_x, offset_y, width, height;
            m_mvAppCoord.GetVideoCaption(m_nCurHXVidID, Idx, out dblStart, out dblEnd, out sCaption, out color, out logfont, out offset_x, out offset_y, out width, out height, out align, out nForAR, out nResult);
		}

    /// <summary>
    /// nCount starts at 0 and is returned as the engine left it.
    /// </summary>
    public uint GetVideoCaptionCount() {
			int nResult=0;
			uint nCount = 0;
            m_mvAppCoord.GetVideoCaptionCount(m_nCurHXVidID, out nCount, out nResult);
			return nCount;
		}

    public void GetCurVideoCaption(out string sCaption) {
			int nResult=0;
			string logfont;
			uint color, align, nForAR;
			double offset_x, offset_y, width, height;
            m_mvAppCoord.GetCurVideoCaption(m_nCurHXVidID, out sCaption, out color, out logfont, out offset_x, out offset_y, out width, out height, out align, out nForAR, out nResult);
		}

    public void GetCurVideoCaption(out string sCaption, out uint nColor, out string sFont, out double dbOffsetX, out double dbOffsetY, out double dbWidth, out double dbHeight, out uint nAlign, out uint nForAR) {
			int nResult=0;
			m_mvAppCoord.GetCurVideoCaption(m_nCurHXVidID, out sCaption, out nColor, out sFont, out dbOffsetX, out dbOffsetY, out dbWidth, out dbHeight, out nAlign, out nForAR, out nResult);
		}

    public void CheckLastHiliteStatus(out int nToolong, out int nCrossShot) {
			int nResult=0;
			m_mvAppCoord.CheckLastHiliteStatus(m_nCurHXVidID, out nToolong, out nCrossShot, out	nResult);
		}

    /// <summary>
    /// Loads highlight info and then captions for idx from their stored descriptions; the analysed
    /// flag from LoadVideoCaption is dropped.
    /// </summary>
    public void LoadHXCaptionFromDscr(int idx) {
			int nResult=0;
			uint uAnalyzed=0;

			m_mvAppCoord.LoadHXInfo(idx, out nResult);
			m_mvAppCoord.LoadVideoCaption(idx, out uAnalyzed, out nResult);
		}

    /// <summary>
    /// Caption timing adjustments act on the current HX video.
    /// </summary>
    public void DoCaptionAdjustStart(double hxStart, double hxEnd) {
			int nResult=0;
			m_mvAppCoord.DoCaptionAdjustStart(m_nCurHXVidID, hxStart, hxEnd, out nResult);
			if (nResult == 0)
				return ;
		}

    public void DoCaptionAdjustEnd(double hxStart, double hxEnd) {
			int nResult=0;
			m_mvAppCoord.DoCaptionAdjustEnd(m_nCurHXVidID, hxStart, hxEnd, out nResult);
			if (nResult == 0)
				return ;
    }

    public void GetGlobalTextFormat(out uint pdwFontColor, out string pbsLogfont, out double pfOffsetX, out double pdOffsetY, out double width, out double height, out uint pdwAlign) {
        int nResult = 0;
        m_mvAppCoord.GetGlobalTextFormat(out pdwFontColor, out pbsLogfont, out pfOffsetX, out pdOffsetY, out width, out height, out pdwAlign, out	nResult);
    }
    #endregion
    /// <summary>
    /// background media analysis is paused by the app
    /// </summary>
    public bool _bBGAnalysisAppPaused = false;

    /// <summary>
    /// pause background media analysis temporarily
    /// </summary>
    public void PauseBGAnalysis() {
			// Application pause, which ResumeBGAnalysis(false) will not undo.
			PauseBGAnalysis(true);
		}

    /// <summary>
    /// Resume background media analysis
    /// </summary>
    public void ResumeBGAnalysis() {
			// Application resume: clears the app-pause mark and resumes.
			ResumeBGAnalysis(true);
		}

    /// <summary>
    /// pause background media analysis temporarily.
    /// </summary>
    /// <param name="bAppPause"></param>
    public void PauseBGAnalysis(bool bAppPause) {
			// Does nothing once auto analysis is off. A pause failure with ERR_ALL_MEDIA_ANALYSED
			// turns auto analysis off; otherwise an app pause is recorded, even when the pause
			// failed for another reason.
			if (_bAutoBGAnalysis) {
                int result = m_mvAppCoord.PauseBackgroundAnalysis();

                // The error is read through the application-wide engine, App.mvEngine.
                if (result == 0 && (int)App.mvEngine.GetLastError() == (int)MV_COORD_ERR.ERR_ALL_MEDIA_ANALYSED) {
                    _bAutoBGAnalysis = false;
                }
                else if (bAppPause) {
                    this._bBGAnalysisAppPaused = true;
                }
			}
        }

    /// <summary>
    /// Resume background media analysis
    /// </summary>
    /// <param name="bAppResume"></param>
    public void ResumeBGAnalysis(bool bAppResume) {
			// Internal resumes (bAppResume false) are ignored while the application holds a pause.
			// For example, an app pause followed by an internal pause and resume leaves analysis
			// paused until ResumeBGAnalysis(true) is called.
			if (_bAutoBGAnalysis) {
                if (bAppResume) {
                    this._bBGAnalysisAppPaused = false;
                }
                else if (this._bBGAnalysisAppPaused) {
                    return;
                }

                int result = m_mvAppCoord.ResumeBackgroundAnalysis();
                if (result == 0 && (int)App.mvEngine.GetLastError() == (int)MV_COORD_ERR.ERR_ALL_MEDIA_ANALYSED)
                    _bAutoBGAnalysis = false;
			}
        }

    /// <summary>
    /// Set enable / disable auto background analysing
    /// </summary>
    /// <param name="bEnable"></param>
    public void EnableAutoBGAnalysis(bool bEnable) {
            int nResult = 0;
            // The flag follows the request only if the engine accepted it.
            m_mvAppCoord.EnableAutoBackgroundAnalysis(bEnable ? 1 : 0, out nResult);
            if (nResult == 0)
                return;

            this._bAutoBGAnalysis = bEnable;
        }

    /// <summary>
    /// True only when the call succeeds and the engine reports 1.
    /// </summary>
    public bool IsBackgroundMediaLoadingEnabled() {
			int nResult=0;
			int nEnabled=0;
            m_mvAppCoord.IsBackgroundMediaLoadingEnabled(out nEnabled, out nResult);
			if (nResult == 0)
				return false;

			return (nEnabled == 1);
		}

    /// <summary>
    /// Load image target rect(auto, user cop, user fix and start, end) by idx in dataset
    /// </summary>
    public bool LoadDscrpTargetRects(int UID, int nLoadAnalyseDscrp, int nLoadUserDscrp) {
      // Loads the analysed and/or user descriptors for UID into the engine, as selected by the two
      // ints, before GetImageTargetRects reads them.
      int nResult = 0;
      m_mvAppCoord.LoadDscrpTargetRects(UID, nLoadAnalyseDscrp, nLoadUserDscrp, out	nResult);
      if (nResult == 0)
        return false;

      return true;
    }

    /// <summary>
    /// get Target Rect(Auto, User Crop, User Fixed, User Start, User End) From Muvee API
    /// </summary>
    /// <param name="UID"></param>
    /// <param name="rcAuto"></param>
    /// <param name="rcUsrCrop"></param>
    /// <param name="rcUsrFixed"></param>
    /// <param name="rcUsrStart"></param>
    /// <param name="rcUsrEnd"></param>
    /// <param name="mSpotType"></param>
    /// <returns></returns>
    public bool GetImageTargetRects(int UID, out Rect rcAuto, out Rect rcUsrCrop, out Rect rcUsrFixed, out Rect rcUsrStart, out Rect rcUsrEnd, out TARGET_TYPE mSpotType) {
      // The engine returns each rectangle as left, top, right, bottom, which become Rects of width
      // right - left and height bottom - top. For example, (0.1, 0.1, 0.6, 0.9) gives X 0.1, Y
      // 0.1, W 0.5, H 0.8; a right edge left of the left edge would make the Rect constructor
      // throw.
      int nResult = 0;

      double nAutoLeft = 0.0, nAutoTop = 0.0, nAutoRight = 0.0, nAutoBottom = 0.0;
      double nCropLeft = 0.0, nCropTop = 0.0, nCropRight = 0.0, nCropBottom = 0.0;
      double nFixedLeft = 0.0, nFixedTop = 0.0, nFixedRight = 0.0, nFixedBottom = 0.0;
      double nStartLeft = 0.0, nStartTop = 0.0, nStartRight = 0.0, nStartBottom = 0.0;
      double nEndLeft = 0.0, nEndTop = 0.0, nEndRight = 0.0, nEndBottom = 0.0;
      uint uType = 0;

      m_mvAppCoord.GetTargetRectInfo(UID,
                                      out nAutoLeft, out nAutoTop, out nAutoRight, out nAutoBottom,
                                      out nCropLeft, out nCropTop, out nCropRight, out	nCropBottom,
                                      out nFixedLeft, out nFixedTop, out nFixedRight, out nFixedBottom,
                                      out	nStartLeft, out nStartTop, out nStartRight, out nStartBottom,
                                      out	nEndLeft, out nEndTop, out nEndRight, out nEndBottom,
                                      out	uType,
                                      out	nResult);

      // On failure all five rectangles are empty at the origin and the spot type is 0.
      if (nResult == 0) {
        rcAuto = new Rect(0, 0, 0, 0);
        rcUsrCrop = new Rect(0, 0, 0, 0);
        rcUsrFixed = new Rect(0, 0, 0, 0);
        rcUsrStart = new Rect(0, 0, 0, 0);
        rcUsrEnd = new Rect(0, 0, 0, 0);
        mSpotType = (TARGET_TYPE)0;
        return false;
      }

      rcAuto = new Rect(nAutoLeft, nAutoTop, nAutoRight - nAutoLeft, nAutoBottom - nAutoTop);
      rcUsrCrop = new Rect(nCropLeft, nCropTop, nCropRight - nCropLeft, nCropBottom - nCropTop);
      rcUsrFixed = new Rect(nFixedLeft, nFixedTop, nFixedRight - nFixedLeft, nFixedBottom - nFixedTop);
      rcUsrStart = new Rect(nStartLeft, nStartTop, nStartRight - nStartLeft, nStartBottom - nStartTop);
      rcUsrEnd = new Rect(nEndLeft, nEndTop, nEndRight - nEndLeft, nEndBottom - nEndTop);
      mSpotType = (TARGET_TYPE)uType;
      return true;
    }

    /// <summary>
    /// Before a make, copies engine target rectangles into pictures that the engine has analysed
    /// but the UI has not yet marked, then writes the user rectangles back. It runs at the start of
    /// every MakeTLForPlay.
    /// </summary>
    private void SetUninitializedImageTargetRect() {
      // Requires the main window to be an MVMain, since the cast throws otherwise.
      MVMain mainApp = (MVMain)Application.Current.MainWindow;

      bool bRet;
      Rect rcAuto, rcUsrCrop, rcUsrFixed, rcUsrStart, rcUsrEnd;
      TARGET_TYPE mSpotType;

      foreach (VisualSource vs in mainApp._visualSourceList) {

        if (vs.IsVideo == true)
          continue;

        // IsAnalysed is set only after both loads succeed, so a picture that failed is tried again
        // on the next make.
        if (vs.IsAnalysed == false && IsMediaAnalyzed(vs.ID) == true) {
          bRet = false;
          bRet = LoadDscrpTargetRects(vs.ID, 1, 1);
          if (bRet == true) {
            bRet = GetImageTargetRects(vs.ID, out rcAuto, out rcUsrCrop, out rcUsrFixed, out rcUsrStart, out rcUsrEnd, out mSpotType);
            if (bRet == true) {
              vs.IsAnalysed = true;
              vs.MSpotType = mSpotType;

              vs.AutoRect = rcAuto;
              vs.UsrFixedRect = rcUsrFixed;
              vs.UsrCropRect = rcUsrCrop;
              vs.UsrStartRect = rcUsrStart;
              vs.UsrEndRect = rcUsrEnd;

              // Writes the user rectangles and spot type back to the engine; the auto rectangle is
              // not sent.
              bRet = SetTargetRectInfo(vs.ID, vs.UsrCropRect, vs.UsrFixedRect, vs.UsrStartRect, vs.UsrEndRect, (uint)vs.MSpotType);
            }
          }
        }
      }
    }

    /// <summary>
    /// send Target Rect(Auto, User Crop, User Fixed, User Start, User End) to Muvee API
    /// </summary>
    /// <param name="ID"></param>
    /// <param name="usrCropRect"></param>
    /// <param name="usrFixedRect"></param>
    /// <param name="usrStartRect"></param>
    /// <param name="usrEndRect"></param>
    /// <param name="nType"></param>
    /// <returns></returns>
    public bool SetTargetRectInfo(int ID, Rect usrCropRect, Rect usrFixedRect, Rect usrStartRect, Rect usrEndRect, uint nType) {
      // Inverse of GetImageTargetRects: each Rect is sent as its TopLeft and BottomRight corners,
      // so X 0.1, Y 0.1, W 0.5, H 0.8 is sent as 0.1, 0.1, 0.6, 0.9.
      int nResult = 0;

      double nCropLeft = usrCropRect.TopLeft.X;
      double nCropTop = usrCropRect.TopLeft.Y;
      double nCropRight = usrCropRect.BottomRight.X;
      double nCropBottom = usrCropRect.BottomRight.Y;

      double nFixedLeft = usrFixedRect.TopLeft.X;
      double nFixedTop = usrFixedRect.TopLeft.Y;
      double nFixedRight = usrFixedRect.BottomRight.X;
      double nFixedBottom = usrFixedRect.BottomRight.Y;

      double nStartLeft = usrStartRect.TopLeft.X;
      double nStartTop = usrStartRect.TopLeft.Y;
      double nStartRight = usrStartRect.BottomRight.X;
      double nStartBottom = usrStartRect.BottomRight.Y;

      double nEndLeft = usrEndRect.TopLeft.X;
      double nEndTop = usrEndRect.TopLeft.Y;
      double nEndRight = usrEndRect.BottomRight.X;
      double nEndBottom = usrEndRect.BottomRight.Y;

      m_mvAppCoord.SetTargetRectInfo(ID,
                                      nCropLeft, nCropTop, nCropRight, nCropBottom,
                                      nFixedLeft, nFixedTop, nFixedRight, nFixedBottom,
                                      nStartLeft, nStartTop, nStartRight, nStartBottom,
                                      nEndLeft, nEndTop, nEndRight, nEndBottom,
                                      nType,
                                      out	nResult);

      if (nResult == 0)
        return false;

      return true;
    }

    /// <summary>
    /// get Mock MockPreview From Muvee API
    /// </summary>
    /// <param name="ID"></param>
    /// <param name="refRect"></param>
    /// <param name="st"></param>
    /// <param name="en"></param>
    /// <returns></returns>
		public bool GetMockPreviewRects( int ID, Rect refRect, out Rect st, out Rect en ) {
			// refRect is sent as corners, and the returned start and end corners become Rects. The
			// method returns true in every case, with st and en built from whatever the engine
			// wrote.
			int nResult=0;

			double nStartLeft=0.0, nStartTop=0.0, nStartRight=0.0, nStartBottom=0.0;
			double nEndLeft=0.0, nEndTop=0.0, nEndRight=0.0, nEndBottom=0.0;

			m_mvAppCoord.GetMockPreviewForAutoTargetRect(
								ID,
								(double)refRect.TopLeft.X, (double)refRect.TopLeft.Y,
								(double)refRect.BottomRight.X, (double)refRect.BottomRight.Y,
								out nStartLeft, out nStartTop, out nStartRight, out nStartBottom,
								out nEndLeft, out nEndTop, out nEndRight, out nEndBottom,
								out nResult);
			st = new Rect( nStartLeft, nStartTop, nStartRight-nStartLeft, nStartBottom-nStartTop );
			en = new Rect( nEndLeft, nEndTop, nEndRight-nEndLeft, nEndBottom-nEndTop );
			return true;
		}

    public void GetLastEnhanceFlags(int lUniqueID, out int pbRedEye, out int pbAutoEnhance, out int pbNoiseRemove) {
			int nResult=0;
			m_mvAppCoord.GetLastEnhanceFlags(lUniqueID, out pbRedEye, out pbAutoEnhance, out pbNoiseRemove, out nResult);
		}

    /// <summary>
    /// Outputs are as the engine left them; the result code is not consulted.
    /// </summary>
    public void EnhanceImage(int UID, int nRedEye, int nAutoEnhance, int nNoiseRemove, out string sEnhancedFile, int nMaxThumbWidth, int nMaxThumbHeight, out uint uThumbBuffer, out uint uThumbBufSize) {
			int nResult=0;

			m_mvAppCoord.EnhanceImage(UID,
                                nRedEye,
                                nAutoEnhance,
                                nNoiseRemove,
                                out sEnhancedFile,
                                nMaxThumbWidth,
                                nMaxThumbHeight,
                                out uThumbBuffer,
                                out uThumbBufSize,
                                out nResult);
		}

		/// <summary>
		/// Get caption for image (NOT produced by IPTC info in image)
		/// </summary>
		/// <param name="idx"></param>
		/// <param name="sCaption"></param>
		/// <param name="nFontColor"></param>
		/// <param name="sLogFont"></param>
		/// <param name="dbOffsetX"></param>
		/// <param name="dbOffsetY"></param>
		/// <param name="dbWidth"></param>
		/// <param name="dbHeight"></param>
		/// <param name="nAlign"></param>
		/// <param name="nForAR"></param>
    public void GetImageCaption(int idx, out string sCaption, out uint nFontColor, out string sLogFont, out double dbOffsetX, out double dbOffsetY, out double dbWidth, out double dbHeight, out uint nAlign, out uint nForAR) {
			int nResult = 0;
			m_mvAppCoord.GetImageCaption(idx, out sCaption, out nFontColor, out sLogFont, out dbOffsetX, out dbOffsetY, out dbWidth, out dbHeight, out nAlign, out nForAR, out nResult);
		}

		/// <summary>
		/// set caption for image, 
		/// </summary>
		/// <param name="idx"></param>
		/// <param name="sCaption"></param>
		/// <param name="nFontColor"></param>
		/// <param name="sLogFont"></param>
		/// <param name="dbOffsetX"></param>
		/// <param name="dbOffsetY"></param>
		/// <param name="dbWidth"></param>
		/// <param name="dbHeight"></param>
		/// <param name="nAlign"></param>
		/// <param name="nForAR"></param>
    public void SetImageCaption(int idx, string sCaption, uint nFontColor, string sLogFont, double dbOffsetX, double dbOffsetY, double dbWidth, double dbHeight, uint nAlign, uint nForAR) {
			int nResult = 0;
			m_mvAppCoord.SetImageCaption(idx, sCaption, nFontColor, sLogFont, dbOffsetX, dbOffsetY, dbWidth, dbHeight, nAlign, nForAR, out nResult);
		}

		/// <summary>
		/// Get caption produced by IPTC info in image
		/// </summary>
		/// <param name="idx"></param>
		/// <param name="sCaption"></param>
    public void GetImageIPTC(int idx, out string sCaption) {
			int nResult = 0;
			m_mvAppCoord.GetImageIPTC(idx, out sCaption, out nResult);
		}

    /// <summary>
    /// Get Aspect Ratio from Muvee API
    /// </summary>
    /// <returns></returns>
    public uint GetAspectRatio() {
			int nResult = 0;
			uint uAspectRatio = 0;
			// uAspectRatio starts at 0 and is returned as the engine left it.
			m_mvAppCoord.GetAspectRatio(out uAspectRatio, out nResult);
			return uAspectRatio;
		}

    /// <summary>
    /// Set Aspect Ratio to Muvee API
    /// </summary>
    /// <param name="nARType"></param>
		public void ApplyAspectRatio(uint nARType) {
			int nResult = 0;
			m_mvAppCoord.ApplyAspectRatio(nARType, out nResult);
		}

    /// <summary>
    /// Get preview movie duration from Muvee API
    /// </summary>
    /// <returns></returns>
    public bool GetMVForPreviewDuration(out Double dblDur) {
      int nResult = 0;

      m_mvAppCoord.GetMuveeForPreviewDuration(out dblDur, out nResult);
      if (nResult == 0)
        return false;

      return true;
    }

    /// <summary>
    /// Get Rects from Muvee API for full screen preview like 4:3 size in center in full screen bounding box.
    /// </summary>
    /// <param name="nScreenWidth"></param>
    /// <param name="nScreenHeight"></param>
    /// <param name="nPreviewLeft"></param>
    /// <param name="nPreviewTop"></param>
    /// <param name="nPreviewWidth"></param>
    /// <param name="nPreviewHeight"></param>
    public void GetRectsForFullScreenPreview(uint nARType,
                                              out int nScreenWidth, out int nScreenHeight,
                                              out int nPreviewLeft, out int nPreviewTop,
                                              out int nPreviewWidth, out int nPreviewHeight) {
      // The engine computes both the screen size and the centred preview rectangle for aspect type
      // nARType.
      int nResult = 0;
      m_mvAppCoord.GetFullScreenRects(nARType,
                                      out	nScreenWidth, out	nScreenHeight,
                                      out	nPreviewLeft, out	nPreviewTop,
                                      out	nPreviewWidth, out	nPreviewHeight,
                                      out	nResult);
    }

    #region MVCoordinator Control
    public void SwitchMESFullScreen(int bOn) {
      int nResult = 0;
      m_mvAppCoord.SwitchMESFullScreen((uint)telviVel.API_TYPE.ACCESS_MAIN, bOn, out nResult);
    }
    public void MakeMV(bool bNeed2SetupPreview4Making, bool bNeed2CacheMuveeToBatch) {
        // The two-argument form never includes all tracks.
        MakeMV(bNeed2SetupPreview4Making, bNeed2CacheMuveeToBatch, false);
    }


    /// <summary>
    /// This function starts the analysis process and in case of success, proceeds to make a muvee for previewing.
    /// When analysis is done and the making process starts, launches the preview for the movie asynchronously.
    /// This function wraps the core engine's AnalyzeMedia, MakeMuveeForPreview and PlayMuvee steps.
    /// Every step is done with the parameters setup in the Style, Duration or Preview settings.
    /// Call AppSDK.AnalyzeMedia
    /// Call AppSDK.MakeMuveeForPreview
    /// Call AppSDK.PlayMuvee
    /// </summary>
    public void MakeMV(bool bNeed2SetupPreview4Making, bool bNeed2CacheMuveeToBatch, bool bIncludeAllTracks)
    {
        // Unpurchased netbook builds force the credit text and watermark before making. A missing
        // logo file shows a message and abandons the make without changing state.
        if (this.IsForNetbook())
        {
            int nThisNetbookVersionBranded = 0;
            App.mvEngine.IsPurchased(out nThisNetbookVersionBranded);
            if (nThisNetbookVersionBranded == (uint)LICENSE_TYPE.NOT_PURCHASED)
            {
                this.SetMuveeCredit("www.northwind.example/download");
                if (this.SetMuveeWatermark() == false)
                {
                    MessageBox.Show("Program file missing. Please reinstall Northwind Reveal.", App.mvEngine.MvAppTitle());
                    return;
                }
            }
        }

        // Stored for MakeTLForPlay, which runs from the tick once analysis completes.
        m_bIncludeAllTracks = bIncludeAllTracks;
		    m_bNeed2SetupPreview4Making	= bNeed2SetupPreview4Making;
        m_bNeed2CacheMuveeToBatch = bNeed2CacheMuveeToBatch;
        // AnalyzeMedia sets ANALYZING_MEDIA before its engine call, so the timer started next
        // polls analysis progress even if AnalyseMedia failed.
        AnalyzeMedia();
        TimerStart();
    }

    /// <summary>
    /// Netbook specific code
    /// If it is not registered, it can not select other logo when Make, Preview or Make and Save a movie
    /// It has to use the logo from samples folder.
    /// </summary>
    private bool SetMuveeWatermark()
    {
        // The logo is looked up in the Samples folder next to the executable; only its existence
        // is checked.
        string sExePath = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
        string sLogoFilePath = Path.Combine(sExePath, "Samples\\logo.png");
        if (File.Exists(sLogoFilePath) == false)
        {
            return false;
        }

        // Arguments in ApplyWatermarkInfo's order: crop corners 0,0 and 1,1 for the whole image,
        // then the target midpoint, target size and an opacity of 1.
        App.mvEngine.ApplyWatermarkInfo(sLogoFilePath, 0, 0, 1, 1, 0.908, 0.871, 0.146, 0.222, 1);
        return true;
    }
        /// <summary>
        /// Reads the current settings of text entry 0 and writes them back with only the text
        /// replaced; the trailing 0 is the nRender argument of SetTextSettings.
        /// </summary>
        private void SetMuveeCredit(string sCreditString)
        {
            string sText;
            uint nFontType;
            uint nFontColor;
            string sLogFont;
            uint nBgType = 0;
            uint nBgColor;
            string sBgImage = "";
            Int32 nUseDefaultTE;
            uint nTextEffectType;
            Int32 nEnable;
            // read from core
            GetTextSettings(0,
                                out sText,
                                out nFontType,
                                out nFontColor,
                                out sLogFont,
                                out nBgType,
                                out nBgColor,
                                out sBgImage,
                                out nUseDefaultTE,
                                out nTextEffectType,
                                out nEnable); 
            // apply sText only
            App.mvEngine.SetTextSettings(0,
                                sCreditString,
                                nFontType,
                                nFontColor,
                                sLogFont,
                                nBgType,
                                nBgColor,
                                sBgImage,
                                nUseDefaultTE,
                                nTextEffectType,
                                nEnable,
                                0);
        }

    /// <summary>
    /// Save path: analysis in ANALYZING_MEDIA_FOR_SAVE, then MakeTLForSave and SaveMuvee, both
    /// started from the tick.
    /// </summary>
    public void MakeMV4Save() {
      AnalyzeMedia4Save();
      TimerStart();
    }

    /// <summary>
    /// This function goes through the same steps as the muvee making - analysis, making. But instead of firing a preview, 
    /// goes on to do the muvee writing to the file specified by the application. 
    /// This has been separated out from the rest of the steps because even if the file writing is cancelled, 
    /// the whole analysis and making process is not required to be performed again.
    /// Call AppSDK.AnalyzeMedia
    /// Call AppSDK.MakeMuveeForWriting
    /// Call AppSDK.WriteMuveeToFile
    /// </summary>
    private void AnalyzeMedia4Save() {
        // The state is set first, so the tick polls the analysis for saving.
        m_nCurState = ENGINE_STATE.ANALYZING_MEDIA_FOR_SAVE;
        m_sMainUIProgressText = telviVel.Properties.Resources.MVRTLMsgAnalysingMedia;// "Analysing ...";
        int nResult = 0;
        // Id -1 is the whole-collection analysis, matching GetAnalysisProgress(-1) in the tick;
        // analysis previews render into the shared window.
        m_mvAppCoord.AnalyseMedia(-1, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, out nResult);
        if (nResult == 0)
            return;
    }
	/// <summary>
  /// This function starts the analysis process and in case of success, proceeds to make a muvee for previewing.
  /// When analysis is done and the making process starts, launches the preview for the movie asynchronously.
  /// This function wraps the core engine's AnalyzeMedia, MakeMuveeForPreview and PlayMuvee steps.
  /// Every step is done with the parameters setup in the Style, Duration or Preview settings.
  /// Call AppSDK.AnalyzeMedia
  /// Call AppSDK.MakeMuveeForPreview
  /// Call AppSDK.PlayMuvee
  /// </summary>
  private void AnalyzeMedia()
	{
		// Sets ANALYZING_MEDIA and the analysing text before starting; MakeMV starts the timer
		// afterwards.
		m_nCurState = ENGINE_STATE.ANALYZING_MEDIA;
		m_sMainUIProgressText = telviVel.Properties.Resources.MVRTLMsgAnalysingMedia;// "Analysing ...";
		int nResult=0;
		m_mvAppCoord.AnalyseMedia(-1, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, out nResult);
		if (nResult == 0)
			return;
	}

	/// <summary>
	/// cancel the analysis of the source
	/// </summary>
    public void CancelAnalyzeMedia() {
			int nResult=0;
			// Cancels the whole-collection analysis and ends polling through TimerStop, which
			// notifies IDLE.
			m_mvAppCoord.CancelAnalysis(-1, out nResult);
            TimerStop();
        }

	/// <summary>
	/// Get the count of sources whose analysis failed
	/// </summary>
    /// <param name="pulCount"></param>
    public void EnumFailedAnalysisMedia(out uint pulCount) {
			int nResult=0;
			m_mvAppCoord.EnumFailedAnalysisMedia(out pulCount, out nResult);
		}

    public void GetFailedAnalysisMedia(uint uIdx, out int plUniqueID, out string pbsFile, out int pErrHR) {
			int nResult=0;
			m_mvAppCoord.GetFailedAnalysisMedia(uIdx, out plUniqueID, out pbsFile, out pErrHR, out nResult);
    }

    /// <summary>
    /// True only when the failed-media query succeeds and reports no failures. uCount carries the
    /// failure count out, and is 0 when the query fails.
    /// </summary>
    private bool CheckAnalysisResult(out uint uCount) {
			int nResult=0;
			uCount = 0;
			m_mvAppCoord.EnumFailedAnalysisMedia(out uCount, out nResult);
			if (nResult == 0) {
				uCount = 0;
				return false;
			}
			if (0 == uCount)
				return true;

			return false;
		}

    /// <summary>
    /// lUniqueID is passed by ref, so the engine can replace it on return.
    /// </summary>
    public void GetAnalysisDetails(ref int lUniqueID, out string sMediaFile, out string sThumbFile, out uint nSrcType) {
			int nResult=0;
			m_mvAppCoord.GetAnalysisDetails(ref lUniqueID, out sMediaFile, out sThumbFile, out nSrcType, out nResult);
		}

    /// <summary>
    /// Call AppSDK.RefreshPreview
    /// </summary>
    public void RefreshPreviewWin() {
			int nResult=0;
			// Picks the refresh call by state: the analysis preview while analysing, the main
			// preview while playing, paused or idle, and the writing preview while saving. Other
			// states refresh nothing.
			if (m_nCurState == ENGINE_STATE.ANALYZING_MEDIA) {
				m_mvAppCoord.RefreshAnalysisPreview(-1, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, out nResult);
				if (nResult == 0)
					return;
			} else if (m_nCurState == ENGINE_STATE.PLAYING_TALMEDOR ||
						m_nCurState == ENGINE_STATE.PAUSED_PLAYING_TALMEDOR ||
						m_nCurState == ENGINE_STATE.IDLE) {
				m_mvAppCoord.RefreshPreview((uint)telviVel.API_TYPE.ACCESS_MAIN, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, 0, out nResult);
				if (nResult == 0)
					return;
			} else if (m_nCurState == ENGINE_STATE.SAVING_TALMEDOR) {
				m_mvAppCoord.RefreshWritingPreview((uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, out	nResult);
				if (nResult == 0)
					return;
			}
	}

    public void RefreshPreviewWinHX() {
			int nResult;
			m_mvAppCoord.RefreshPreview((uint)telviVel.API_TYPE.ACCESS_HX, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, m_nCurHXVidID, out nResult);
		}
	    /// <summary>
	    /// Call AppSDK.CancelMakeMuvee to terminate the generation process of muvee
	    /// </summary>
        public void CancelMakeMuvee() {
			int nResult=0;
			// Cancels the engine make, then TimerStop resets the state to IDLE and notifies.
			nResult = m_mvAppCoord.CancelMakeMuvee();
			TimerStop();
		}

    public void MakeTLForPlay() {
      // Picture target rectangles are synchronised before the engine makes the movie.
      SetUninitializedImageTargetRect();

      int nResult = 0;
      int bNeed2CacheMuveeToBatch = m_bNeed2CacheMuveeToBatch ? 1 : 0;
      int nIncludeAll = m_bIncludeAllTracks ? 1 : 0;
      // Both flags are passed as 0 or 1 from the values MakeMV stored.
      m_mvAppCoord.MakeMuveeForPreview(bNeed2CacheMuveeToBatch, nIncludeAll, out nResult);

      // On failure the engine's error list is scanned. Each recognised error type raises its
      // matching ERR_* state and returns, but only when a handler is attached. With none attached
      // the loop moves on, and after it the method enters the making state as on success.
      if (nResult == 0) {
        string sCore = "MakeMuveeForPreview: " + m_mvAppCoord.GetLastErrorDetails()
                       + "\n" + m_mvAppCoord.GetLastCoreError();

        uint i = 0;
        uint nNum = 0;
        // nResult is reused for the error-list queries, so after the loop it no longer reflects
        // the make itself.
        m_mvAppCoord.GetMakeErrorCount(out nNum, out nResult);
        for (; i < nNum; i++) {
          uint nErr;
          uint nErrData;
          string sErrData;
          m_mvAppCoord.GetMakeErrorDetails(i, out nErr, out nErrData, out sErrData, out nResult);

          string sInfo = "Make error-[" + i + "]: type=" + nErr + " nErrData=" + nErrData + " sErrData=" + sErrData;

          if (nErr == (uint)MV_COORD_ERR.ERR_TGT_NO_RESOURCES) {
            if (cc != null) {
              cc(ENGINE_STATE.ERR_MAKE_FILE_NOTFOUND);
              return;
            }
          }
          else if (nErr == (uint)MV_COORD_ERR.ERR_TC_BGIMG_MISSING) {
            if (cc != null) {
              cc(ENGINE_STATE.ERR_MAKE_TC_BGIMG_MISSING);
              return;
            }
          }
          else if (nErr == (uint)MV_COORD_ERR.ERR_WATERMARK_IMAGE_MISSING) {
            if (cc != null) {
              cc(ENGINE_STATE.ERR_MAKE_WATERMARK_IMAGE_MISSING);
              return;
            }
          }
          else if (nErr == (uint)MV_COORD_ERR.ERR_VO_MISSING) {
            // clear all voice-over records
            ClearAllRecords();
            // retry with cleared voice
            m_mvAppCoord.MakeMuveeForPreview(bNeed2CacheMuveeToBatch, nIncludeAll, out nResult);
            // After clearing the voice-over records and retrying the make, the missing-voice state
            // is reported and the method enters the making state; the retry's own result is not
            // examined.
            if (cc != null) {
              cc(ENGINE_STATE.ERR_MAKE_VO_MISSING);
            }
            m_nCurState = ENGINE_STATE.MAKING_TALMEDOR_FOR_PLAY;// "Making...";
            m_sMainUIProgressText = telviVel.Properties.Resources.MVRTLMsgMakingMuvee;
            TimerStart();
            return;
          }
          else {
            if (cc != null) {
              cc(ENGINE_STATE.ERR_MAKE_INTERNAL_ERROR);
              return;
            }
          }
        }
      }

      // Success path: the tick now polls make progress with GetMakeProgress(1).
      m_nCurState = ENGINE_STATE.MAKING_TALMEDOR_FOR_PLAY;// "Making...";
      m_sMainUIProgressText = telviVel.Properties.Resources.MVRTLMsgMakingMuvee;
      TimerStart();
    }
		
    /// <summary>
    /// Call AppSDK.SetupPreview
    /// Preview the movie in 
    /// MVMain.Loaded
    /// if there is no Muvee, setup the preview.
    /// </summary>
    public void InitializeMainPreview() {
      // Same access type as SetupPreview (ACCESS_MAIN).
      if (0 == (int)m_hPreviewWnd)
        return; // no valid area yet

      // Same call as SetupPreview, plus a log line; both do nothing until a preview window handle
      // is set.
      Utils.MVLOG("InitializeMainPreview");

			int nResult=0;

      m_mvAppCoord.SetupPreview((uint)telviVel.API_TYPE.ACCESS_MAIN, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, 0, out nResult);
			if (nResult == 0)
				return;
		}
		/// <summary>
		/// Call AppSDK.Setup Preview
    /// to reset the preview settings
    /// </summary>
    public void SetupPreview() {
      if (0 == (int)m_hPreviewWnd)
        return; // no valid area yet

			int nResult=0;

      m_mvAppCoord.SetupPreview((uint)telviVel.API_TYPE.ACCESS_MAIN, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, 0, out nResult);
			if (nResult == 0)
				return;
		}

		/// <summary>
		/// Call AppSDK.StartPreview to play the movie.
		/// </summary>
    public void PlayPreview() {
			int nResult=0;
      // On failure raises ERR_PLAYINGMV_FILEMISSING without changing state.
      m_mvAppCoord.StartPreview((uint)telviVel.API_TYPE.ACCESS_MAIN, 0, out nResult);
			if (nResult == 0) {
				if (cc != null)
				    cc(ENGINE_STATE.ERR_PLAYINGMV_FILEMISSING);

				return;
			}

			m_bPreviewStopped = false;

			// The PLAYING_TALMEDOR tick detects the end of playback and stops the preview.
			m_nCurState = ENGINE_STATE.PLAYING_TALMEDOR;
			TimerStart();
		}

		/// <summary>
		/// Call AppSDK.StopPreview to stop play movie
		/// </summary>
    public void StopPreview() {
			int nResult=0;
      // The preview is marked stopped and TimerStop is called whatever the result.
      m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_MAIN, 0, out nResult);
			if (nResult == 0) {
				m_bPreviewStopped = true;
				TimerStop();
				return;
			}

			m_bPreviewStopped = true;
            TimerStop();
		}
	    /// <summary>
	    /// Call AppSDK.SeekPreviewToPos
	    /// Adjust preview playing position
	    /// </summary>
	    /// <param name="dblPos"></param>
        public void SeekPreviewToPos(double dblPos) {
		    int nResult=0;
		    m_mvAppCoord.SeekPreviewToPos((uint)telviVel.API_TYPE.ACCESS_MAIN, dblPos, 0, out nResult);
	    }

        public void GetPreviewPos(out double dblPos) {
			int nResult=0;
      m_mvAppCoord.GetPreviewPos((uint)telviVel.API_TYPE.ACCESS_MAIN, out dblPos, 0, out nResult);
		}

		/// <summary>
		/// Call AppSDK.PausePreview to pause playing muvee
		/// </summary>
        public void PausePreview() {
			int nResult=0;
			double dblPausePos;
            // Leaves the state at PAUSED_PLAYING_TALMEDOR and only stops the timer; PlayPreview
            // restarts polling.
            m_mvAppCoord.PausePreview((uint)telviVel.API_TYPE.ACCESS_MAIN, out dblPausePos, 0, out nResult);

            m_timer.Stop();
			m_nCurState = ENGINE_STATE.PAUSED_PLAYING_TALMEDOR;
		}

    /// <summary>
    /// Applies to the main and voice-over sessions always, and to the HX, source music and source
    /// video sessions only when their ids are above 0.
    /// </summary>
    public void SetPreviewVolume(double dblVl) {
			int nResult = 0;
      m_mvAppCoord.SetPreviewVolume((uint)telviVel.API_TYPE.ACCESS_MAIN, dblVl, 0, out nResult);
			if (m_nCurHXVidID > 0)
                m_mvAppCoord.SetPreviewVolume((uint)telviVel.API_TYPE.ACCESS_HX, dblVl, m_nCurHXVidID, out nResult);

		    if (m_nCurSrcMusIdx > 0)
                m_mvAppCoord.SetPreviewVolume((uint)telviVel.API_TYPE.ACCESS_SRC_MUS, dblVl, m_nCurSrcMusIdx, out nResult);

		    if (m_nCurSrcVidIdx > 0)
                m_mvAppCoord.SetPreviewVolume((uint)telviVel.API_TYPE.ACCESS_SRC_VID, dblVl, m_nCurSrcVidIdx, out nResult);

			m_mvAppCoord.SetPreviewVolume((uint)telviVel.API_TYPE.ACCESS_VO, dblVl, 0, out nResult);
		}

    public double GetPreviewVolume() {
			int nResult=0;
			double dblVl=0;

      m_mvAppCoord.GetPreviewVolume((uint)telviVel.API_TYPE.ACCESS_MAIN, out dblVl, 0, out nResult);

			return dblVl;
		}

		// Preview volume sync with system volume, USE THIS TO ADJUST OUR PLAYER VOLUME
		// Note: IS USED ONLY IN VISTA, on XP, volume change using this is ungraceful, causing loud sound spikes
    public void AdjustVistaAppMixerVolume(double dblVl) {
			int nResult=0;
			m_mvAppCoord.AdjustVistaAppMixerVolume(dblVl, out	nResult);
		}

		// Preview mute sync with system mute always
    public void MuteVistaAppMixerVolume(bool bMute) {
			int nResult=0;
			if (bMute)
                m_mvAppCoord.MuteVistaAppMixerVolume(1, out nResult);
			else
                m_mvAppCoord.MuteVistaAppMixerVolume(0, out	nResult);
		}

		// DO NOT USE TO ADJUST PLAYER VOLUME, This is for just check and get the sys mixer volume and mute, use this periodically to SYNC preview with
		// system volume
    public void GetVistaAppMixerVolume(out int nMute, out double dblVl) {
      int nResult = 0;
      m_mvAppCoord.GetVistaAppMixerVolume(out nMute, out dblVl, out	nResult);
    }

		/// <summary>
		/// Call AppSDK.ShutdownPreview to shutdown the main preview session
		/// </summary>
    public void ShutDownPreview() {
			int nResult=0;
      // Shuts down the main session only; the state and the timer are left untouched.
      m_mvAppCoord.ShutdownPreview((uint)telviVel.API_TYPE.ACCESS_MAIN, 0, out nResult);
		}

		/// <summary>
		/// Saving Muvee: prepares the writer and makes the muvee for writing.
		/// Call AppSDK.PrepareWriter
		/// Call AppSDK.MakeMuveeForWriting
		/// </summary>
    public void MakeTLForSave() 
		{
    int nResult = 0;
	  // The writer configuration comes from WriterCfgFile. A failed PrepareWriter returns
	  // silently, leaving the IDLE state that TimerStop set in the tick before this call.
	  m_mvAppCoord.PrepareWriter(m_sWriterCfgFile, out nResult);
	  if (nResult == 0)
		  return;

	  nResult = m_mvAppCoord.MakeMuveeForWriting();
	  // On failure, a missing-resources error raises ERR_MAKE_FILE_NOTFOUND and any other error
	  // raises ERR_MAKE_INTERNAL_ERROR, each only when a handler is attached.
	  if (nResult == 0)
	  {
		  string sCore = "MakeMuveeForWriting: "    + m_mvAppCoord.GetLastErrorDetails();
		  sCore+="\n";
		  sCore+=m_mvAppCoord.GetLastCoreError();
      uint uErr; int nErrData;
      m_mvAppCoord.GetLastError(out uErr, out nErrData);
      if (uErr == (int)MV_COORD_ERR.ERR_TGT_NO_RESOURCES)
      {
        if (cc != null)
        {
          cc(ENGINE_STATE.ERR_MAKE_FILE_NOTFOUND);
          return;
        }
      }
      else if (cc != null)
      {
        cc(ENGINE_STATE.ERR_MAKE_INTERNAL_ERROR);
      }
			return;
	  }

	  // The tick polls GetMakeProgress(0) and calls SaveMuvee at full progress.
	  m_nCurState = ENGINE_STATE.MAKING_TALMEDOR_FOR_SAVE;//"Making...";
	  m_bPreviewStopped = false;
	  m_sMainUIProgressText = telviVel.Properties.Resources.MVRTLMsgMakingMuvee;
      TimerStart();
    }

	/// <summary>
	/// Call AppSDK.CancelWriteMuvee
	/// Cancel the process of muvee writing
	/// </summary>
    public void CancelSaveMuvee() {
			int nResult=0;
			// Cancels the engine write, then TimerStop resets the state and notifies.
			nResult = m_mvAppCoord.CancelWriteMuvee();
            TimerStop();
        }

	/// <summary>
	/// Call AppSDK.WriteMuveeToFile
	/// </summary>
	/// <returns></returns>
    public void SaveMuvee() {
        int nResult;
        // Writes to OutputPath while showing the writing preview. A failure returns with no
        // notification and the state left as TimerStop set it.
        m_mvAppCoord.WriteMuveeToFile(m_sOutputPath, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, out	nResult);
		if (nResult == 0) {
			string sCore = "WriteMuveeToFile: "    + m_mvAppCoord.GetLastErrorDetails();
			sCore+="\n";
			sCore+=m_mvAppCoord.GetLastCoreError();
			return;
		}

		m_sMainUIProgressText = "";
		// Clears the text and enters SAVING_TALMEDOR; the tick maps writing progress and reports
		// completion.
		m_nCurState = ENGINE_STATE.SAVING_TALMEDOR;
		TimerStart();
	}
    #endregion
        #region Tweak and -
		/// <summary>
		/// GetTLSegInfo, call AppSDK.GetTLSegBoundCount
		/// </summary>
		/// <param name="nCount"></param>
		public void GetTLSegBoundCount(out uint nCount) {
			int nResult=0;
			m_mvAppCoord.GetTLSegBoundCount(out nCount, out nResult);
		}
		/// <summary>
		/// Call AppSDK.GetTLSegBoundInfo by TLSegBoundCount
		/// </summary>
		/// <param name="nIdx"></param>
		/// <param name="dblLoc"></param>
		public void GetTLSegBoundInfo(uint nIdx, out double dblLoc) {
			int nResult=0;
			m_mvAppCoord.GetTLSegBoundInfo(nIdx, out dblLoc, out nResult);
		}

		/// <summary>
		/// Call AppSDK.GetTLSegCurInfo to get info of the current segment
		/// </summary>
    public void GetTLSegCurInfo(out int nSrcID, out double dblLoc, out double dblSrcLoc, out double dblSrcStart, out double dblSrcEnd, out int nIsVideo) {
			int nResult=0;
      m_mvAppCoord.GetTLSegCurInfo(out nSrcID, out dblLoc, out	dblSrcLoc, out dblSrcStart, out	dblSrcEnd, out nIsVideo, out nResult);
		}

		/// <summary>
		/// Call AppSDK.GetTLSegCurInfo get current tweaked media id
		/// if Idx not found, return -1
		/// </summary>
		public int GetTweakID() {
			// Returns -1 when the segment query fails, otherwise the source id of the current
			// segment.
			int nResult=0;
			int nSrcID=0;
			double dblLoc=0, dblSrcLoc=0, dblSrcStart=0, dblSrcEnd=0;
			int nIsVideo=0;
      m_mvAppCoord.GetTLSegCurInfo(out nSrcID, out dblLoc, out dblSrcLoc, out dblSrcStart, out dblSrcEnd, out nIsVideo, out	nResult);
			if (nResult == 0)
				return -1;

			return nSrcID;
		}

		/// <summary>
		/// Only the start and end of the current segment's source range are returned.
		/// </summary>
		public void GetTweakVidLoc(out double dblStart, out double dblEnd) {
			int nResult=0;
			int nSrcID=0;
			double dblLoc=0, dblSrcLoc=0;
			int nIsVideo=0;
      m_mvAppCoord.GetTLSegCurInfo(out nSrcID, out dblLoc, out dblSrcLoc, out dblStart, out dblEnd, out nIsVideo, out	nResult);
		}

		/// <summary>
		/// Call AppSDK.GetTLSegCurInfo to check whether the current segment is a video
		/// </summary>
		public bool IsCurSegVid() {
			// False when the query fails or when the current segment is not video.
			int nResult = 0;
			int nSrcID = 0;
			double dblLoc = 0, dblSrcLoc = 0, dblSrcStart = 0, dblSrcEnd = 0;
			int nIsVideo = 0;
      m_mvAppCoord.GetTLSegCurInfo(out nSrcID, out dblLoc, out dblSrcLoc, out dblSrcStart, out dblSrcEnd, out	nIsVideo, out	nResult);

			if (nResult == 0)
				return false;
			if (nIsVideo == 0)
				return false;
			return true;
		}
		/// <summary>
		/// Call AppSDK.GetTLSegSrcInfo to get the tweaked media location info
		/// </summary>
		public void GetTLSegSrcInfo(double dblLoc, out int nSrcID, out double dblSrcLoc, out double dblSrcStart, out double dblSrcEnd, out int nIsVideo) {
			int nResult=0;
      m_mvAppCoord.GetTLSegSrcInfo(dblLoc, out nSrcID, out dblSrcLoc, out dblSrcStart, out dblSrcEnd, out nIsVideo, out nResult);
		}

		/// <summary>
		/// Call AppSDK.AutoTweak
		/// </summary>
		/// <param name="nContrast"> type of contrast</param>
		public void AutoTweak(Int32 nContrast) {
			int nResult=0;
            m_mvAppCoord.AutoTweak(nContrast, out nResult);
		}
        /// <summary>
        /// Call AppSDK.GetBestTweakCandidate to get the best tweak candidate media and time range
        /// </summary>
        /// <param name="nContrast"></param>
        /// <param name="nIsVideo"></param>
        /// <param name="nSrcID"></param>
        /// <param name="dblStart"></param>
        /// <param name="dblEnd"></param>
		public void GetBestTweakCandidate(Int32 nContrast, out int nSrcID, out double dblStart, out double dblEnd, out int nIsVideo) {
			int nResult=0;
            m_mvAppCoord.GetBestTweakCandidate(nContrast, out nSrcID, out dblStart, out dblEnd, out nIsVideo, out nResult);
		}

		/// <summary>
		/// Call AppSDK.ManualTweak
		/// </summary>
		public void ManualTweak(Int32 nNewSrcID, double dblNewSrcStart, double dblNewSrcEnd){
			int nResult=0;
            m_mvAppCoord.ManualTweak(nNewSrcID, dblNewSrcStart, dblNewSrcEnd, out nResult);
		}

		/// <summary>
		/// Call AppSDK.CanUndoRedoTweak to know List CanUndo & CanRedo or not
		/// </summary>
		/// <param name="nCanUndo"></param>
		/// <param name="nCanRedo"></param>
    public void CanUndoRedoTweak(out int nCanUndo, out int nCanRedo) {
			int nResult=0;
            m_mvAppCoord.CanUndoRedoTweak(out nCanUndo, out nCanRedo, out nResult);
		}

		/// <summary>
		/// Call AppSDK.UndoTweak
		/// </summary>
		/// <returns></returns>
		public void UndoTweak() {
			int nResult=0;
            m_mvAppCoord.UndoTweak(out nResult);
        }

		/// <summary>
		/// Call AppSDK.RedoTweak
		/// </summary>
		/// <returns></returns>
		public void RedoTweak() {
			int nResult=0;
      m_mvAppCoord.RedoTweak(out nResult);
		}

		/// <summary>
		/// Call AppSDK.ConfirmAllTweaks to accept or cancel all tweaks
		/// </summary>
		/// <param name="nAccept"> 0: cancel tweak, 1: accept 'All' tweaked </param>
		public void ConfirmAllTweaks(Int32 nAccept) {
			int nResult=0;
			m_mvAppCoord.ConfirmAllTweaks(nAccept, out nResult);
		}
		/// <summary>
		///  Call AppSDK.SetupPreview
		/// Preview the movie in PreviewTriger
		/// </summary>
	    public void SetupPreviewTweak() {
        // The tweak preview uses the shared window, like the main preview.
        if (0 == (int)m_hPreviewWnd)
          return; // no valid area yet

			  int nResult=0;

        m_mvAppCoord.SetupPreview((uint)telviVel.API_TYPE.ACCESS_TWEAK, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, 0, out nResult);
			  if (nResult == 0)
				  return;
		  }
	    /// <summary>
	    /// Call AppSDK.StartPreview to play the movie.
	    /// </summary>
        public void PlayPreviewTweak() {
			int nResult=0;
            // On success enters PLAYING_TWEAK and restarts the timer. UpdateTimer has no case for
            // this state, so its ticks fall to the default and do nothing.
            m_mvAppCoord.StartPreview((uint)telviVel.API_TYPE.ACCESS_TWEAK, 0, out nResult);
			if (nResult == 0)
				return;

			m_bPreviewStopped = false;

			m_nCurState = ENGINE_STATE.PLAYING_TWEAK;
            m_timer.Stop();
            m_timer.Start();
        }

	    /// <summary>
	    /// Call AppSDK.PausePreview to pause playing muvee
	    /// </summary>
        public void PausePreviewTweak() {
			int nResult=0;
			double dblPausedPos;
            m_mvAppCoord.PausePreview((uint)telviVel.API_TYPE.ACCESS_TWEAK, out dblPausedPos, 0, out nResult);

            m_timer.Stop();
            m_nCurState = ENGINE_STATE.PAUSED_PLAYING_TWEAK;
        }

        public void SeekPreviewToPosTweak(double dblPos) {
			int nResult=0;
      m_mvAppCoord.SeekPreviewToPos((uint)telviVel.API_TYPE.ACCESS_TWEAK, dblPos, 0, out nResult);
		}

    public void GetPreviewPosTweak(out double dblPos) {
			int nResult=0;
      m_mvAppCoord.GetPreviewPos((uint)telviVel.API_TYPE.ACCESS_TWEAK, out dblPos, 0, out nResult);
		}

		/// <summary>
		/// Call AppSDK.StopPreview to stop play movie
		/// </summary>
        public void StopPreviewTweak() {
			int nResult=0;
            m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_TWEAK, 0, out nResult);
			if (nResult == 0) {
				m_bPreviewStopped = true;
                TimerStop();
				return;
			}

			m_bPreviewStopped = true;
			TimerStop();
		}

		/// <summary>
		/// A successful shutdown marks the preview stopped and also clears m_nCurHXVidID to -1.
		/// </summary>
		public void ShutdownPreviewTweak() {
			int nResult = 0;
            m_mvAppCoord.ShutdownPreview((uint)telviVel.API_TYPE.ACCESS_TWEAK, 0, out nResult);
			if (nResult == 0)
				return;

			m_bPreviewStopped = true;
			m_nCurHXVidID = -1;
		}
		#endregion

        #region VoiceOver API
        /// <summary>
        /// The voice-over wrappers only return early on failure, so failures are silent and the
        /// outputs hold whatever the engine wrote.
        /// </summary>
        public void GetRecordClipsCount(out uint pulCount) {
			int nResult =0;
			m_mvAppCoord.GetRecordClipsCount(out pulCount, out nResult);
			if (nResult == 0)
				return ;
    }
    public void GetRecordClipsInfo(uint uCliplIdx, out Double pdRecStart, out Double pdRecEnd, out string pbsRecordFile) {
			int nResult =0;
			m_mvAppCoord.GetRecordClipsInfo(uCliplIdx, out pdRecStart, out pdRecEnd, out pbsRecordFile, out nResult);
			if (nResult == 0)
				return ;
    }
    public void SetupRecordDevice() {
			int nResult = 0;
			m_mvAppCoord.SetupRecordDevice(out nResult);
			if (nResult == 0)
				return ;
		}
		public void StartRecord() {
			int nResult = 0;
			m_mvAppCoord.StartRecord(out nResult);
			if (nResult == 0)
				return ;
		}
    public void StopRecord(out Double pdRecordDur, out Int32 pbOverlapped) {
			int nResult = 0;
			m_mvAppCoord.StopRecord(out pdRecordDur, out pbOverlapped, out nResult);
			if (nResult == 0)
				return ;
		}
		public void CancelRecord() {
			int nResult = 0;
			m_mvAppCoord.CancelRecord(out nResult);
		}
		public void AddRecordClip() {
			int nResult = 0;
			m_mvAppCoord.AddRecordClip(out nResult);
			if (nResult == 0)
				return ;
		}
    public void RemoveRecordClip(out Double pdTLLoc) {
			int nResult = 0;
			m_mvAppCoord.RemoveRecordClip(out pdTLLoc, out nResult);
			if (nResult == 0)
				return ;
		}
    public void CanUndoRedoRecord(out Int32 pbCanUndo, out Int32 pbCanRedo) {
			int nResult = 0;
			m_mvAppCoord.CanUndoRedoRecord(out pbCanUndo, out pbCanRedo, out nResult);
			if (nResult == 0)
				return ;
		}
		public void UndoRecord() {
			int nResult = 0;
			m_mvAppCoord.UndoRecord(out nResult);
			if (nResult == 0)
				return ;
		}
		public void RedoRecord() {
			int nResult = 0;
			m_mvAppCoord.RedoRecord(out nResult);
			if (nResult == 0)
				return ;
		}
		public void ClearAllRecords() {
			int nResult = 0;
			m_mvAppCoord.ClearAllRecords(out nResult);
			if (nResult == 0)
				return ;
		}
    public void ConfirmAllRecords(Int32 bAccept) {
			int nResult = 0;
			m_mvAppCoord.ConfirmAllRecords(bAccept, out nResult);
			if (nResult == 0)
				return ;
    }
    /// <summary>
    /// True when the engine returned an amplitude.
    /// </summary>
    public bool GetMicAmplitude(out Int32 pnAmp) {
      int nResult = 0;
      m_mvAppCoord.GetMicAmplitude(out pnAmp, out nResult);
      if (nResult == 0)
        return false;

      return true;
    }
    /// <summary>
    /// Also called by the make-complete branch of UpdateTimer when SetupPreviewForVO is set.
    /// </summary>
    public void SetupPreviewVO() {
      if (0 == (int)m_hPreviewWnd)
        return; // no valid area yet

			int nResult=0;

      m_mvAppCoord.SetupPreview((uint)telviVel.API_TYPE.ACCESS_VO, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, 0, out nResult);
			if (nResult == 0)
				return;
		}
		/// <summary>
		/// On success enters PLAYING_VOICEOVER; the tick divides the position by the preview
		/// duration.
		/// </summary>
		public void PlayPreviewVO() {
			int nResult=0;
            m_mvAppCoord.StartPreview((uint)telviVel.API_TYPE.ACCESS_VO, 0, out nResult);
			if (nResult == 0)
				return;

			m_bPreviewStopped = false;

			m_nCurState = ENGINE_STATE.PLAYING_VOICEOVER;
            m_timer.Stop();
            m_timer.Start();
		}
    public void PausePreviewVO() {
			int nResult=0;
			double dblPausedPos;
            m_mvAppCoord.PausePreview((uint)telviVel.API_TYPE.ACCESS_VO, out dblPausedPos, 0, out nResult);

            m_timer.Stop();
			m_nCurState = ENGINE_STATE.PAUSED_PLAYING_VOICEOVER;
		}

    public void SeekPreviewToPosVO(double dblPos) {
			int nResult=0;
            m_mvAppCoord.SeekPreviewToPos((uint)telviVel.API_TYPE.ACCESS_VO, dblPos, 0, out nResult);
		}

    public void GetPreviewPosVO(out double dblPos) {
			int nResult=0;
            m_mvAppCoord.GetPreviewPos((uint)telviVel.API_TYPE.ACCESS_VO, out dblPos, 0, out nResult);
		}

    public void StopPreviewVO() {
			int nResult=0;
            m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_VO, 0, out nResult);
			if (nResult == 0) {
				m_bPreviewStopped = true;
                TimerStop();
				return;
			}

			m_bPreviewStopped = true;
            TimerStop();
		}

    /// <summary>
    /// A successful shutdown also clears m_nCurHXVidID to -1.
    /// </summary>
    public void ShutdownPreviewVO() {
      int nResult = 0;
      m_mvAppCoord.ShutdownPreview((uint)telviVel.API_TYPE.ACCESS_VO, 0, out nResult);
			if (nResult == 0)
				return;

			m_bPreviewStopped = true;
			m_nCurHXVidID = -1;
		}

    public void RefreshPreviewVO() {
      int nResult;
      // Passes m_nCurHXVidID as the id argument.
      m_mvAppCoord.RefreshPreview((uint)telviVel.API_TYPE.ACCESS_VO, (uint)m_hPreviewWnd, m_nPreviewWinX, m_nPreviewWinY, m_nPreviewWinW, m_nPreviewWinH, m_nCurHXVidID, out nResult);
		}
		#endregion

		#region project
		/// <summary>
		/// new project
		/// </summary>
    public void NewProject() {
			int nResult=0;
			m_mvAppCoord.NewProject(out nResult);
			if (nResult == 0)
				return;
			// The current project path is cleared only when the engine created the new project.
			m_sCurProj = "";
		}

    /// <summary>
    /// The result code is dropped; the engine's error number is cast to MV_COORD_ERR as returned.
    /// </summary>
    public MV_COORD_ERR GetLastError() {
      int nResult = 0;
      uint pNErr = 0;
      m_mvAppCoord.GetLastError(out pNErr, out nResult);
      return (MV_COORD_ERR) pNErr;
    }

    /// <summary>
    /// nSilent 0 allows the newer-version warning below.
    /// </summary>
    public bool OpenProject(string sProject, int nSilent) {
			int nResult=0;
			int bWarnForward=0;
			int bWarnRewind=0;
      m_mvAppCoord.OpenProject(sProject,
                                    out bWarnForward,
                                    out bWarnRewind,
                                    nSilent,
                                    out nResult);

			if (nResult == 0)
				return false;

			// The warning shows only when not silent, the forward flag is anything other than
			// SRC_TYPE_NO_WARN_S, and the rewind flag is SRC_TYPE_WARN_NEWER_VERSION.
			if ((nSilent == 0) && (bWarnForward!=(uint)SRC_WARNING_TYPE.SRC_TYPE_NO_WARN_S) && ( bWarnRewind==(uint)SRC_WARNING_TYPE.SRC_TYPE_WARN_NEWER_VERSION)) {
				MessageBox.Show(telviVel.Properties.Resources.MVLoadNewerProj, App.mvEngine.MvAppTitle());
			}

			// The path is recorded only after a successful open; SaveProject later writes to it.
			m_sCurProj = sProject;
			return true;
		}
	    /// <summary>
	    /// The project-reading wrappers return silently on failure, with outputs as the engine left
	    /// them.
	    /// </summary>
	    public void GetSrcCountInProj(out uint nVis, out uint nMus) {
			int nResult=0;
      m_mvAppCoord.GetSrcCountInProj(out nVis, out	nMus, out nResult);
			if (nResult == 0)
				return ;
		}
    public void GetVisSrcInProj(uint Idx, out int nVid, out string sFile, out int UID, out double dblStart, out double dblStop, out int bSplitted, out string sThumb, out int nSplitParentID) {
			int nResult=0;
      m_mvAppCoord.GetVisualSrcInProj(Idx, out nVid, out	sFile, out	UID, out	dblStart, out	dblStop, out	bSplitted, out	sThumb, out	nSplitParentID, out	nResult);
			if (nResult == 0)
				return ;
		}

        /// <summary>
        /// dblDur is replaced by stop minus start, as in GetVideoClipInfo.
        /// </summary>
        public bool GetVideoInfo(int UID, out string sThumb, out Double dblStart, out Double dblStop, out Double dblDur, out Double dblFrameRate, out bool bIs16x9, out int nWidth, out int nHeight)
        {
            int nResult = 0;
            uint uIs16x9 = 0;

            m_mvAppCoord.GetVideoInfo(UID, out sThumb, out dblStart, out dblStop, out dblDur, out	dblFrameRate, out uIs16x9, out nWidth, out nHeight, out	nResult);
	
	        if (nResult == 0)
			        {
				        bIs16x9 = false;
				        return false;
			        }

	        dblDur = dblStop - dblStart;

	        if (uIs16x9 == 0)
		        bIs16x9 = false;
	        else
		        bIs16x9 = true; 

	        return true;
        }
 
        /// <summary>
        /// Same tag and album-art reads as LoadMusSource, for an id already loaded, without
        /// deleting anything on failure.
        /// </summary>
        public void GetMusicInfo(int UID, out Double dblStart, out Double dblStop, out Double dblDur, out int nBitRate, out string sAlbumTitle, out string sSongTitle, out int nProtected, out string sArtistName, out uint unAlbumArt, out uint unMemSize)
        {
            int nResult = 0;
            m_mvAppCoord.GetMusicInfo(UID,
                                    out	dblStart,
                                    out	dblStop,
                                    out	dblDur,
                                    out	nBitRate,
                                    out	nProtected,
                                    out	sAlbumTitle,
                                    out	sSongTitle,
                                    out	sArtistName,
                                    out	nResult);
            if (nResult == 0)
            {
                unMemSize = 0;
                unAlbumArt = 0;
                return;
            }

            unMemSize = 0;
            uint unNULL;
            m_mvAppCoord.GetAlbumArtData(UID,
                                        out unNULL,
                                        out unAlbumArt,
                                        out unMemSize,
                                        out nResult);			
            if (nResult == 0)
                return;
        }

    public void GetSrcImageInfoInProj(uint Idx, out int nRedEye, out int nAutoEnhance, out int nNoiseRemove, out int nRotate) {
			int nResult=0;
      m_mvAppCoord.GetSrcImageInfoInProj(Idx, out nRedEye, out nAutoEnhance, out nNoiseRemove, out nRotate, out nResult);
			if (nResult == 0)
				return ;
		}
		
    public void GetMusSrcInProj(uint Idx, out string sFile, out int UID, out double dblStart, out double dblStop, out int bSplitted) {
			int nResult=0;
            m_mvAppCoord.GetMusicSrcInProj(Idx, out sFile, out UID, out dblStart, out dblStop, out bSplitted, out nResult);
			if (nResult == 0)
				return ;
		}

		/// <summary>
		/// UID goes to the engine by ref, so it can be changed on return.
		/// </summary>
		public bool LoadSrcInProj(uint Idx, Int32 nVis, string sRelocatedFile, ref int UID) {
			int nResult=0;
			m_mvAppCoord.LoadSrcInProj(Idx, nVis, sRelocatedFile, ref UID, out	nResult);
			if (nResult == 0)
				return false;

			return true;
		}

		/// <summary>
		/// Call AppSDK.GetStyleInProj to get the style saved in the project
		/// </summary>
		public void GetStyleInProj(out string sStyle) {
			int nResult=0;
      m_mvAppCoord.GetStyleInProj(out sStyle, out nResult);
			if (nResult == 0)
				return ;
		}

		/// <summary>
		/// Call AppSDK.LoadStyleParamsInProj to apply the parameters setup for different styles
		/// </summary>
		public void LoadStyleParamsInProj() {
			int nResult=0;
			m_mvAppCoord.LoadStyleParamsInProj(out nResult);
			if (nResult == 0)
				return ;
    }
    /// <summary>
    /// Rebuilds the engine's save lists from the UI lists and writes to m_sCurProj. Both clears
    /// must succeed, or nothing is saved.
    /// </summary>
    public void SaveProject(VisualSourceList vsList, MusicSourceList msList, bool bInternalMode, bool bSilent) {
      Utils.MVLOG("SaveProject, path=" + m_sCurProj);

      int nResult = 0;
      int nSourceType;
		    // Both list types come from MusicSource.sourceType values.
		    nSourceType=(int)MusicSource.sourceType.SOURCE_VISUAL;
      m_mvAppCoord.ClearSrcForSaveProj(nSourceType, out nResult);
      if (nResult == 0) {
        Utils.MVLOG("- exit, err=clear visual src for saving");
        return;
      }

		    nSourceType=(int)MusicSource.sourceType.SOURCE_AUDIO;
      m_mvAppCoord.ClearSrcForSaveProj(nSourceType, out nResult);
      if (nResult == 0) {
        Utils.MVLOG("- exit, err=clear music src for saving");
        return;
      }

			bool bIsVideo = false;

			foreach (VisualSource vs in vsList)
			{
				bIsVideo = vs.IsVideo;

        // Sources whose info has not finished loading are left out of the saved project.
        if (!vs.IsInfoLoaded) {
          Utils.MVLOG(vs.ID + " not loaded yet, skip for saving");
          continue;
        }

				if (bIsVideo == true)
				{
					int nSplitParentID = -1;
					string strThumbFile = "";
					// Internal mode saves videos with an empty thumbnail path and split parent -1;
					// otherwise both come from the source.
					if (bInternalMode==false)
					{
						strThumbFile = vs.ThumbPath;
						nSplitParentID = vs.SplitParentID;
					}

          m_mvAppCoord.AddVideoForSaveProj(vs.ID, strThumbFile, nSplitParentID, out nResult);
          if (nResult != 0)
            continue;
        }
				else
				{
          // Pictures carry their three enhancement flags.
          m_mvAppCoord.AddImageForSaveProj(vs.ID, vs.RedEye, vs.AutoEnhance, vs.NoiseRemove, out nResult);
					if (nResult == 0)
						continue;
				}
			}

			foreach (MusicSource ms in msList)
			{
        m_mvAppCoord.AddMusicForSaveProj(ms.ID, out nResult);
				if (nResult == 0)
					continue;
			}

			int nMajor = 0;
			int nMinor = 0;
      // The engine reports two version numbers. A message is shown only on success, when not
      // silent, and when major is not 1 while minor is 1.
      m_mvAppCoord.SaveProject(m_sCurProj, out nMajor, out nMinor, out nResult);
			if (nResult != 0 && false == bSilent)
			{
				if( nMajor != 1 && nMinor==1 ){
					MessageBox.Show(telviVel.Properties.Resources.MVSaveNewerProj, App.mvEngine.MvAppTitle());
				}
			}

      Utils.MVLOG(" - done");
    }
    #endregion

  #region Batch Making Muvees
    /// <summary>
  /// Enum batch Muvee
  /// </summary>
  public void EnumBatchMuvees(string sNamePrefix, int nEnumSource) {
			int nResult=0;
			// Passes the localized new-name resource and 0 to the engine in place of sNamePrefix
			// and nEnumSource.
			m_mvAppCoord.EnumBatchMuvees(telviVel.Properties.Resources.MVGeneralNewmuveeStr, 0, out nResult);
		}

    /// <returns></returns>
    public uint GetBatchMuveeCount() {
			// nSize starts at 0 and is returned as the engine left it.
			int nResult=0;
			uint nSize=0;
      m_mvAppCoord.GetBatchMuveeCount(out nSize, out nResult);
			return nSize;
		}

    public void GetBatchMuveeInfo(int nIdx, out string sName, out string sProjPath, out string sOutputPath, out string sThumbPath, out string sDateCreated, out string sStyleUsed, out int nDuration, out uint nAspectRatio, out int nSelected, out int nBurnt) {
			int nResult=0;
      m_mvAppCoord.GetBatchMuveeInfo(nIdx, out sName, out sProjPath, out sOutputPath, out sThumbPath, out sDateCreated, out sStyleUsed, out nDuration, out nAspectRatio, out nSelected, out nBurnt, out nResult);
		}

    public void ModifyBatchMuveeInfo(string sProjPath, string sName, string sOutputPath, int nBurnt) {
			int nResult=0;
			m_mvAppCoord.ModifyBatchMuveeInfo(sProjPath, sName, sOutputPath, nBurnt, out	nResult);
		}

    public void SelectBatchMuvee(string sProjPath, int nSelected, int nUpdateSrcList) {
			int nResult=0;
			m_mvAppCoord.SelectBatchMuvee(sProjPath, nSelected, nUpdateSrcList, out nResult);
		}

    public void ClearBatchMuveeList() {
			int nResult=0;
      m_mvAppCoord.ClearBatchMuveeList(out nResult);
		}

    public void AddMuveeToBatchList(string sProjPath) {
			int nResult=0;
			m_mvAppCoord.AddMuveeToBatchList(sProjPath, out nResult);
		}

		public void EnumBatchSources() {
			int nResult =0;
			m_mvAppCoord.EnumBatchSources(out nResult);
		}

    public void GetBatchSrcCount(out uint pulCount) {
			int nResult =0;
			m_mvAppCoord.GetBatchSrcCount(out pulCount, out nResult);
		}

    public void GetBatchSrcInfo(int nIdx, out string pbsName, out string pbsFilePath, out string pbsThumb_AltFile, out string pbsProxyFile, out int pbIsVideo, out long pllSize_Dur, out int plWidth_VideoFmt, out int plHeight_TVSystem, out int pnRotation, out int pbSelected, out int pbBurnt) {
			int nResult =0;
      m_mvAppCoord.GetBatchSrcInfo(nIdx, out pbsName, out pbsFilePath, out pbsThumb_AltFile, out pbsProxyFile, out pbIsVideo, out pllSize_Dur, out plWidth_VideoFmt, out plHeight_TVSystem, out pnRotation, out pbSelected, out pbBurnt, out nResult);
		}

    public void ModifyBatchSrcInfo(int nIdx, string bsName, int bBurnt) {
			int nResult =0;
			m_mvAppCoord.ModifyBatchSrcInfo(nIdx, bsName, bBurnt, out	nResult);
		}

    public void SelectBatchSrc(int nIdx, int bSelected) {
			int nResult =0;
			m_mvAppCoord.SelectBatchSrc(nIdx, bSelected, out nResult);
		}

    public void GetBatchTotalDurSize(out long lMvDur, out long lVidDur, out long lImgSize) {
			int nResult =0;
			m_mvAppCoord.GetBatchTotalDurSize(out lMvDur, out lVidDur, out lImgSize, out nResult);
		}

    public void ConfirmAllBatchSelection(int nAccepted) {
			int nResult =0;
			m_mvAppCoord.ConfirmAllBatchSelection(nAccepted, out nResult);
		}
  #endregion

  #region Suspend and Resume session for Safety Net and Muvee Link
    /// <summary>
    /// Engine-side session suspend, separate from the named mutex used by BeginSystemSuspend.
    /// </summary>
    public void SuspendSession() {
			int nResult =0;
			m_mvAppCoord.SuspendSession(out nResult);
    }
    public void ResumeSession() {
			int nResult =0;
			m_mvAppCoord.ResumeSession(out nResult);
		}
  #endregion

  #region Missing File API
  /// <summary>
  /// Check if any source missing in the loadedGroup/StoryBoard project
  /// </summary>
  /// <param name="sProj"></param>
  /// <param name="uMissingFileCount"></param>
  /// <returns></returns>
    public bool CheckForMissingFiles(string sProj, out uint uMissingFileCount) {
			int nResult =0;
			m_mvAppCoord.CheckForMissingFiles(sProj, out uMissingFileCount, out	nResult);
			// The count is forced to 0 when the check itself fails.
			if (nResult == 0) {
				uMissingFileCount = 0;
				return false;
			}
			return true;
		}

    /// <summary>
    /// Get Missing File Path
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public bool GetMissingFile(int idx, out string filePath) {
			int nResult =0;
			uint uFileType=0;
			m_mvAppCoord.GetMissingFile(idx, out filePath, out uFileType, out	nResult);
			if (nResult == 0)
				return false;

			return true;
		}

    /// <summary>
    /// Reset Missing File Path
    /// </summary>
    /// <param name="idx"></param>
    /// <param name="filePath"></param>
    /// <returns></returns>
    public bool ResetMissingPath(int idx, string filePath) {
			int nResult =0;
			m_mvAppCoord.ResetMissingPath(idx, filePath, out	nResult);
			if (nResult == 0)
				return false;
			return true;
		}

    /// <summary>
    /// Save Missing File Project
    /// </summary>
    /// <returns></returns>
    public bool SaveMissingFileProject(bool bRemoveVO) {
			int nResult = 0;
			// bRemoveVO is passed as 1 or 0.
			m_mvAppCoord.SaveMissingFileProject(bRemoveVO ? 1 : 0, out nResult);
			if (nResult == 0)
				return false;

			return true;
		}
		#endregion

    #region Timer Control
    /// <summary>
    /// Resets progress and restarts the timer. It does not change m_nCurState, so callers set the
    /// state before calling it.
    /// </summary>
    public void TimerStart() {
      m_dblMainUIProgress = 0.0;
      m_timer.Stop();
      m_timer.Start();
    }

    /// <summary>
    /// Resets progress, text and state to IDLE and notifies subscribers with IDLE. Phase
    /// transitions in UpdateTimer call it and only then assign the next state.
    /// </summary>
    public void TimerStop() {
      m_timer.Stop();
      m_dblMainUIProgress = 0.0;
      m_sMainUIProgressText = "";
      m_nCurState = ENGINE_STATE.IDLE;// "Idle";
      if (cc != null)
        cc(m_nCurState);
    }
    #endregion

    #region OSR
    public bool InitServerConnetc() {
			int nResult = 0;
			m_mvAppCoord.InitServerConnect(out nResult);
			if (nResult == 0)
				return false;

			return true;
		}
    #endregion

    #region update message
    /// <summary>
    /// Polls the engine for the current state and reports progress
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void UpdateTimer(object sender, EventArgs e)
    {
      // Runs on the UI dispatcher thread on every tick. Each case polls the engine for its phase
      // and either reports progress or ends the phase.
      double dblProgress = 0;
      UInt32 pnState = 0;
      double dblPreviewDuration = 0;
      int nResult = 0;
      bool ret = false;

      switch (m_nCurState)
      {
        // Index 0 reports 0; any other index reports (index + 2) / (total + 1).
        case ENGINE_STATE.SPLITTING_VID_BY_SHOTS:
          if (_splitIndex == 0) {
            m_dblMainUIProgress = 0;
            if (cc != null)
              cc(ENGINE_STATE.SPLITTING_VID_BY_SHOTS);
          }
          else {
            // With 4 boundaries, index 1 reports 3/5 = 0.6 and index 3 reports 5/5 = 1.0.
            dblProgress = (_splitIndex + 2) / (double)(_splitTotal + 1); // d at[0..N-1] -> (d+2)/(N+1) at [ (2/(N+1)) .. ((N+1)/(N+1)) ]
            m_dblMainUIProgress = dblProgress;
            if (cc != null)
              cc(ENGINE_STATE.SPLITTING_VID_BY_SHOTS);
          }
          break;

        case ENGINE_STATE.LOADING_ADDON_IMPORT:
          // One import addon per tick; 0 means none are left.
          nResult = m_mvAppCoord.EnumNextImportAddon();
          if (nResult == 0)
          {
            // The move to LOADING_STYLE happens only when a handler is attached. Without one the
            // state stays put, and the enumeration call is made again on every tick.
            if (cc != null)
            {
              cc(ENGINE_STATE.LOADING_ADDON_IMPORT);

              // TimerStop sets IDLE, so LOADING_STYLE is assigned afterwards and the timer is
              // restarted directly.
              TimerStop();
              m_nCurState = ENGINE_STATE.LOADING_STYLE;// "Loading Style";
              m_timer.Start();
            }
          }

          break;

        case ENGINE_STATE.LOADING_STYLE:      
          // The result sets CanPreview for every style loaded in this phase.
          bool bColorGradient = CheckMediaPlayerVersion();
          m_bShowBlockedStyles = IsForNetbook();
          // If a debug marker file exists, one style is loaded per tick; otherwise all styles load
          // within this tick.
          if (File.Exists(@"C:/NorthwindDebug/LoadStylesProgressively.txt"))
            ret =  LoadStyles(bColorGradient);//Add styles to LibIn
          else{
            do {
              ret = LoadStyles(bColorGradient);//Add styles to LibIn
            } while (ret);
          }
          // Reached once LoadStyles returns false. Groups are built only after all styles exist,
          // because group tags are appended to the styles.
          if (ret == false)
          {
            LoadStyleGroups();
            m_bInitDone	= true;
            if (cc != null)
              cc(ENGINE_STATE.LOADING_STYLE);

            TimerStop();
            m_nCurState = ENGINE_STATE.LOADING_ADDON_EXPORT;// "LoadingExport";
            m_timer.Start();
          }

          break;

        case ENGINE_STATE.LOADING_ADDON_EXPORT:
          // One export addon per tick.
          nResult = m_mvAppCoord.EnumNextExportAddon();
          if (nResult == 0)
          {
            // Here TimerStop comes before the notification, so subscribers see IDLE and then
            // LOADING_ADDON_EXPORT. The interval drops to 400 ms and the timer stays stopped.
            TimerStop();
            if (cc != null)
              cc(ENGINE_STATE.LOADING_ADDON_EXPORT);

            m_timer.Interval = new TimeSpan(0, 0, 0, 0, 400);
          }

          break;

        case ENGINE_STATE.ANALYZING_MEDIA:
          // Id -1 asks for the whole-collection progress.
          m_mvAppCoord.GetAnalysisProgress(-1, out dblProgress, out	nResult);
          if (nResult == 0)
          {
            TimerStop();
            return;
          }

          if (dblProgress >= 1.0)
          {
            m_dblMainUIProgress = dblProgress;
            if (cc != null)
              cc(ENGINE_STATE.ANALYZING_MEDIA);//"Complete..."
                
            // Success means no media failed; the failure count is stored for
            // FailedAnalysisMediaCount either way.
            bool bAnalysisResult = CheckAnalysisResult(out m_uFailedAnalysisMediaCount);
            if (bAnalysisResult)
            {
              // TimerStop comes first, then MakeTLForPlay sets the making state and restarts the
              // timer.
              TimerStop();
              MakeTLForPlay();
            }
            else
            {
              TimerStop();
              if (cc != null)
                cc(ENGINE_STATE.ERR_GET_ANALYSE_PROGRESS);
            }
          }
          else
          {
            m_dblMainUIProgress = dblProgress;
            if (cc != null)
              cc(m_nCurState);
          }
          break;

        case ENGINE_STATE.ANALYZING_MEDIA_FOR_SAVE:
          m_mvAppCoord.GetAnalysisProgress(-1, out dblProgress, out	 nResult);
          if (nResult == 0)
          {
            TimerStop();
            return;
          }

          if (dblProgress >= 1.0)
          {
            m_dblMainUIProgress = dblProgress;
            // Same check as for play, followed by the make for writing.
            bool hr = CheckAnalysisResult(out m_uFailedAnalysisMediaCount);
            if (hr)
            {
              TimerStop();
              MakeTLForSave();
            }
            else
            {
              TimerStop();
              if (cc != null)
                cc(ENGINE_STATE.ERR_GET_ANALYSE_PROGRESS);
            }
          }
          else
          {
            m_dblMainUIProgress = dblProgress;
            if (cc != null)
              cc(m_nCurState);
          }
          break;

        case ENGINE_STATE.MAKING_TALMEDOR_FOR_PLAY:
          // Passes 1 here, where the save make passes 0.
          m_mvAppCoord.GetMakeProgress(1, out	dblProgress, out	nResult);
          if (nResult == 0)
          {
            uint	uErrCode=0;
            int n;
            m_mvAppCoord.GetLastError(out uErrCode, out n);
            // The too-many-files limit gets its own error state; any other error is reported as
            // internal.
            if (uErrCode == (uint)MV_COORD_ERR.ERR_LTD_TOO_MANY_FILES)
            {
              if (cc != null)
              {
                m_dblMainUIProgress = 0;
                cc(ENGINE_STATE.ERR_MAKE_LIMITED_VISUAL);
              }
            }
            else
            {
              if (cc != null)
              {
                m_dblMainUIProgress = 0;
                cc(ENGINE_STATE.ERR_MAKE_INTERNAL_ERROR);
              }
            }

            TimerStop();
            return;
          }

          // At full progress: report, read the duration, stop polling, set up and possibly play a
          // preview, apply the one-shot options and end the system suspend.
          if (dblProgress >= 1.0)
          {
            if (cc != null)
            {
              m_dblMainUIProgress = dblProgress;
              cc(m_nCurState);
            }

            m_mvAppCoord.GetMuveeForPreviewDuration(out	m_dblMuveeDuration, out	nResult);
            if (nResult == 0)
            {
              TimerStop();
              return;
            }

            TimerStop();

            // The voice-over branch plays only if PlayAfterMake allows, then clears the request.
            if (this.SetupPreviewForVO)
            {
              this.SetupPreviewVO();

              if (this.m_bPlayAfterMake)
                this.PlayPreviewVO();

              this.SetupPreviewForVO = false;
            }
            else
            {
              // The main preview is set up again only when MakeMV asked for it.
              if (m_bNeed2SetupPreview4Making == true)
                SetupPreview();

              if (m_bPlayAfterMake == true)
                PlayPreview();
            }

            // PlayAfterMake is reset, so a false setting affects only one make.
            m_bPlayAfterMake = true;
            // The seek comes after setup and play. For example, PosAfterMake 12.5 seeks to 12.5
            // and is then reset to 0.
            if (m_dblPosAfterMake != 0)
            {
              SeekPreviewToPos(m_dblPosAfterMake);
              m_dblPosAfterMake = 0;
            }

            EndSystemSuspend();

            if (this.LaunchAddonAfterMake)
            {
              this.LaunchAddonAfterMake = false;
              cc(ENGINE_STATE.LAUNCH_ADDON_TAB);
            }
          }
          else
          {
            m_dblMainUIProgress = dblProgress;
            if (cc != null)
              cc(m_nCurState);
          }

          break;

        case ENGINE_STATE.MAKING_TALMEDOR_FOR_SAVE:
          // 0 selects the make for writing, matching the 1 used for preview.
          m_mvAppCoord.GetMakeProgress(0, out	dblProgress, out	nResult);
          if (nResult == 0)
          {
            TimerStop();
            return;
          }

          if (dblProgress >= 1.0)
          {
            // TimerStop runs before SaveMuvee, which then enters SAVING_TALMEDOR and restarts the
            // timer.
            TimerStop();
            SaveMuvee();

            EndSystemSuspend();
          }
          else
          {
            m_dblMainUIProgress = dblProgress;
            if (cc != null)
              cc(m_nCurState);
          }

          break;

        case ENGINE_STATE.PLAYING_TALMEDOR:
          // A failed status or position query is treated as a missing file: the preview is
          // stopped, polling stops and the error is raised.
          m_mvAppCoord.GetPreviewStatus((uint)telviVel.API_TYPE.ACCESS_MAIN, 0, out	pnState, out	nResult);
          if (nResult == 0)
          {
            // StopPreview already calls TimerStop, so subscribers receive IDLE twice before the
            // error state.
            this.StopPreview();
            TimerStop();

            if (cc != null)
              cc(ENGINE_STATE.ERR_PLAYINGMV_FILEMISSING);
            return;
          }

          m_mvAppCoord.GetPreviewPos((uint)telviVel.API_TYPE.ACCESS_MAIN, out	dblProgress, 0, out	nResult);
          if (nResult == 0)
          {
            this.StopPreview();
            TimerStop();

            if (cc != null)
              cc(ENGINE_STATE.ERR_PLAYINGMV_FILEMISSING);
            return;
          }

          // Playback is finished when the position reaches 1 or the status is 1. Subscribers are
          // notified with PLAYING_TALMEDOR before StopPreview's IDLE notification.
          if ((dblProgress >= 1) || (pnState == 1))
          {
            m_bPreviewStopped = true;

            if (cc != null)
              cc(m_nCurState);

            StopPreview();
          }
          else
          {
            m_dblMainUIProgress = dblProgress;
            if (cc != null)
              cc(m_nCurState);
          }
          break;

        case ENGINE_STATE.SAVING_TALMEDOR:
          m_mvAppCoord.GetWritingProgress(out	dblProgress, out nResult);
          if (nResult == 0)
          {
            TimerStop();
            return;
          }

          if (dblProgress >= 1.0)
          {
            m_bPreviewStopped = true;
            TimerStop();

            if (cc != null)
              cc(ENGINE_STATE.SAVING_TALMEDOR);
          }
          else
          {
            // Writing progress maps to 0.05..1: engine 0 gives 0.05 and engine 0.5 gives 0.525;
            // engine 1 is handled by the branch above.
            m_dblMainUIProgress = (dblProgress * 0.95) + 0.05;
            if (cc != null)
              cc(m_nCurState);
          }

          break;

          // title&credits begin
          case ENGINE_STATE.PLAYING_TITLE:
            // Both queries share nResult, so only the position call's outcome is checked.
            m_mvAppCoord.GetPreviewStatus((uint)telviVel.API_TYPE.ACCESS_TITLE, 0, out	pnState, out	nResult);
            m_mvAppCoord.GetPreviewPos((uint)telviVel.API_TYPE.ACCESS_TITLE, out	dblProgress, 0, out	nResult);
            if (nResult == 0)
            {
              TimerStop();
              return;
            }

            // At the end the session is stopped and TimerStop called either way. These ticks raise
            // no progress notifications, so subscribers only see the final IDLE.
            if ((dblProgress >= 1.0)||(pnState == 1))
            {
              m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_TITLE, 0, out	nResult);
              if (nResult == 0)
              {
                TimerStop();
                return;
              }
              else
              {
                TimerStop();
              }
            }
            break;

          case ENGINE_STATE.PLAYING_CREDITS:
            m_mvAppCoord.GetPreviewStatus((uint)telviVel.API_TYPE.ACCESS_CREDITS, 0, out pnState, out	nResult);
            m_mvAppCoord.GetPreviewPos((uint)telviVel.API_TYPE.ACCESS_CREDITS, out	dblProgress, 0, out	nResult);
            if (nResult == 0)
            {
              TimerStop();
              return;
            }

            if ((dblProgress >= 1.0)||(pnState == 1))
            {
              m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_CREDITS, 0, out	nResult);
              if (nResult == 0)
              {
                TimerStop();
                return;
              }
              else
              {
                TimerStop();
              }
            }
            break;
            // title&credits End

        case ENGINE_STATE.ANALYZING_HX:
          // Progress of the single video being analysed for highlights.
          m_mvAppCoord.GetAnalysisProgress(this.m_nCurHXVidID, out	dblProgress, out 	nResult);
          if (nResult == 0)
          {
            if (cc != null)
              cc(ENGINE_STATE.ERR_GET_ANALYSE_PROGRESS);

            TimerStop();
            return;
          }

          bool bDone = dblProgress >= 1.0;
          // Clamped to 1.0 once done.
          m_dblMainUIProgress = bDone ? 1.0 : dblProgress;

          if (cc != null)
            cc(m_nCurState);
          
          // avoid invalidating split pos on status change
          // split should come from outside
          if (bDone && !_bReady2Split) {
            // Done with no split pending: polling stops. With _bReady2Split set, the timer keeps
            // ticking and reports 1.0 each time.
            TimerStop();
            _bReady2Split = false;
            return;
          }
          break;

        case ENGINE_STATE.PLAYING_HX:
          m_mvAppCoord.GetPreviewStatus((uint)telviVel.API_TYPE.ACCESS_HX, m_nCurHXVidID, out pnState, out nResult);
          m_mvAppCoord.GetPreviewPos((uint)telviVel.API_TYPE.ACCESS_HX, out	dblProgress, m_nCurHXVidID, out	nResult);
          if (nResult == 0)
          {
            TimerStop();
            return;
          }

          // The position is made relative to the clip: offset 12 and duration 8 with position 16
          // give 0.5. The duration stored by SetupPreviewHX has to be non-zero for this ratio to
          // mean anything.
          dblProgress = (dblProgress - m_dblCurHXVidDurOffset) / m_dblCurHXVidDur;
          // Ends at the clip end, or when the engine reports PREVIEW_END or PREVIEW_INVALID.
          if ((dblProgress >= 1) || (pnState == (uint)PREVIEW_STATUS_TYPE.PREVIEW_END) || (pnState == (uint)PREVIEW_STATUS_TYPE.PREVIEW_INVALID))
          {
            m_bPreviewStopped = true;
            m_dblMainUIProgress = 1;
            if (cc != null)
              cc(m_nCurState);
            
            m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_HX, m_nCurHXVidID, out nResult);
            if (nResult == 0)
            {
              TimerStop();
              return;
            }

            TimerStop();
          }
          else
          {
            m_dblMainUIProgress = dblProgress;
            if (cc != null)
              cc(m_nCurState);
          }

          break;

        case ENGINE_STATE.PLAYING_SOURCE_VID:
          m_mvAppCoord.GetPreviewStatus((uint)telviVel.API_TYPE.ACCESS_SRC_VID, this.m_nCurSrcVidIdx, out pnState,out nResult);
          m_mvAppCoord.GetPreviewPos((uint)telviVel.API_TYPE.ACCESS_SRC_VID, out dblProgress, this.m_nCurSrcVidIdx, out nResult);

          if (nResult == 0)
          {
            TimerStop();
            return;
          }
          
          // Source video and source music end at position 1 or on PREVIEW_END.
          if ((dblProgress >= 1) || (pnState == (uint)PREVIEW_STATUS_TYPE.PREVIEW_END))
          {
            m_bPreviewStopped = true;
            if (cc != null)
              cc(m_nCurState);

            m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_SRC_VID, m_nCurSrcVidIdx, out nResult);
            if (nResult == 0)
            {
              TimerStop();
              return;
            }

            TimerStop();
          }
          else
          {
            m_dblMainUIProgress = dblProgress;
            if (cc != null)
              cc(m_nCurState);
          }
          break;

        case ENGINE_STATE.PLAYING_SOURCE_MUS:
          m_mvAppCoord.GetPreviewStatus((uint)telviVel.API_TYPE.ACCESS_SRC_MUS, m_nCurSrcMusIdx, out pnState,out nResult);
          m_mvAppCoord.GetPreviewPos((uint)telviVel.API_TYPE.ACCESS_SRC_MUS, out dblProgress, m_nCurSrcMusIdx, out nResult);

          if (nResult == 0)
          {
            TimerStop();
            return;
          }

          if ((dblProgress >= 1) || (pnState == (uint)PREVIEW_STATUS_TYPE.PREVIEW_END))
          {
            m_bPreviewStopped = true;
            if (cc != null)
              cc(m_nCurState);

            m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_SRC_MUS, m_nCurSrcMusIdx, out nResult);
            if (nResult == 0)
            {
              TimerStop();
              return;
            }

            TimerStop();
          }
          else
          {
            m_dblMainUIProgress = dblProgress;
            if (cc != null)
              cc(m_nCurState);
          }
          break;

        case ENGINE_STATE.PLAYING_VOICEOVER:
          m_mvAppCoord.GetPreviewStatus((uint)telviVel.API_TYPE.ACCESS_VO, 0, out	pnState, out	nResult);
          m_mvAppCoord.GetPreviewPos((uint)telviVel.API_TYPE.ACCESS_VO, out	dblProgress, 0, out	nResult);
          if (nResult == 0)
          {
            TimerStop();
            return;
          }

          // Voice-over progress is the position divided by the preview duration: a position of 30
          // in a 120 duration gives 0.25.
          m_mvAppCoord.GetMuveeForPreviewDuration(out	dblPreviewDuration, out	nResult);
          if (nResult == 0)
          {
            TimerStop();
            return;
          }

          dblProgress /= dblPreviewDuration;
          if ((dblProgress >= 1) || (pnState == (uint)PREVIEW_STATUS_TYPE.PREVIEW_END))
          {
            m_bPreviewStopped = true;
            m_dblMainUIProgress = 1;
            if (cc != null)
              cc(m_nCurState);

            m_mvAppCoord.StopPreview((uint)telviVel.API_TYPE.ACCESS_VO, 0, out	nResult);
            if (nResult == 0)
            {
              TimerStop();
              return;
            }

            TimerStop();
          }
          else
          {
            m_dblMainUIProgress = dblProgress;
            if (cc != null)
              cc(m_nCurState);
          }

          break;

        // States without a case, including the paused states and PLAYING_TWEAK, do nothing on a
        // tick.
        default:
          break;
      }

    }
    #endregion

    /// <summary>
    /// Checks whether Windows Media Player newer than version 9 is installed.
    /// </summary>
    private bool CheckMediaPlayerVersion() {
      //if NOT have WMP9 or higher, it may render a black screen because of Direct X effects
			WMPLib.WindowsMediaPlayerClass oPlayer;
      // Creating the WMPLib COM object fails where the player is absent; that failure, and any
      // later parse failure, returns false.
      try {
        oPlayer = new WMPLib.WindowsMediaPlayerClass();
      }
      catch (Exception) {
        oPlayer = null;
        return false;
      }
 
			if (oPlayer == null)
				return false;
 
			// Only the part before the first dot is parsed: "12.0.7601" gives 12, which passes,
			// while "9.00" gives 9, which does not.
			string sVersion = oPlayer.IWMPPlayer3_get_versionInfo();
			int nDotIdx = sVersion.IndexOf('.');
			if (nDotIdx > 0)
				sVersion = sVersion.Substring(0, nDotIdx);
 
      Decimal versionNumber;
      try {
        versionNumber = Decimal.Parse(sVersion);
      }
      catch (Exception) {
        oPlayer = null;
        return false;
      }
 
      // The version must be strictly greater than 9.
      if (versionNumber > 9) 
      {
				oPlayer = null;
				return true;
			} 
      else 
			{
				oPlayer = null;
				return false;
			}
    }

    #region Customized Addons
    /// <summary>
    /// Get the number of import addon DLLs
    /// </summary>
    /// <param name="nImportManagerCount"></param>
    public void GetImportAddonManagerCount(out uint nImportManagerCount) {
			// The import getters first check the flag set in Init, and answer empty without asking
			// the engine when no import addons exist.
			if( !m_bImportAddonExist)
			{
				nImportManagerCount = 0;
				return;
			}

			int nResult=0;
			m_mvAppCoord.GetImportAddonManagerCount(out nImportManagerCount, out nResult);
			if (nResult == 0) 
			{
				nImportManagerCount = 0;
				return;
			}
		}

    /// <summary>
    /// gets the string for tab menu of addon dll
    /// </summary>
    public bool GetManagerMenuStr(uint uIndex, out string sMenuStr) {
			if( !m_bImportAddonExist)
			{
				sMenuStr = "";
				return false;
			}

			int nResult=0;
			m_mvAppCoord.GetManagerMenuStr(uIndex, out sMenuStr, out nResult);
			if (nResult == 0)
			{
				return false;
			}

			return true;
		}

    /// <summary>
    /// gets the path of dll for Import View
    /// </summary>
    public bool GetImportUIDllPath(uint uIndex, out string sDllPath) {
			if( !m_bImportAddonExist)
			{
				sDllPath = "";
				return false;
			}

			int nResult=0;
			m_mvAppCoord.GetImportUIDllPath(uIndex, out sDllPath, out nResult);
			if (nResult == 0)
				return false;

			return true;
		}

    public bool GetImportedMediaType(uint uIndex, out uint pulMediaType) {
			if( !m_bImportAddonExist)
			{
				pulMediaType = 0;
				return false;
			}

			int nResult=0;
			m_mvAppCoord.GetImportedMediaType(uIndex, out pulMediaType, out nResult);
			if (nResult == 0) 
				return false;

			return true;		
    }

    /// <summary>
    /// Check the existence of HD and AC3 DLLs
    /// </summary>
    /// <returns></returns>
    public bool IsHDAddonExist() {
			// HD requires the export addons to exist; AC3 and QT are asked of the engine directly,
			// and bExist is returned as the engine left it.
			if( !m_bExportAddonExist)
				return false;

			int nResult=0;
			bool bExist=false;
			m_mvAppCoord.IsHDAddonExist(out	bExist, out	nResult);
			return bExist;
		}

    public bool IsAC3AddonExist() {
			int nResult=0;
			bool bExist=false;
			m_mvAppCoord.IsAC3AddonExist(out	bExist, out nResult);
			return bExist;
		}

    public bool IsQTExist() {
			int nResult=0;
			bool bExist=false;
			m_mvAppCoord.IsQTExist(out bExist, out	nResult);
			return bExist;
		}

    public void GetExportAddonManagerCount(out uint nExportManagerCount) {
			if( !m_bExportAddonExist)
			{
				nExportManagerCount = 0;
				return;
			}

			int nResult=0;
			// The export count is the engine's export tab count.
			m_mvAppCoord.GetExportAddonTabsCount(out nExportManagerCount, out nResult);
			if (nResult == 0) 
			{
				nExportManagerCount = 0;
				return;
			}
		}

    public bool GetExportTabIconAt(uint uIndex, out string sIconPathDefault, out string sIconPathHover, out string sIconPathDisable) {
			if( !m_bExportAddonExist)
			{
				sIconPathDefault = "";
				sIconPathHover	 = "";
				sIconPathDisable = "";
				return false;
			}

			int nResult=0;
      m_mvAppCoord.GetExportAddonIconAt(uIndex, out	sIconPathDefault, out sIconPathHover, out sIconPathDisable, out	nResult);
			if (nResult == 0)
				return false;

			return true;
		}

    public bool GetExportTabTitleAt(uint uIndex, out string sTabTitle) {
			if( !m_bExportAddonExist)
			{
				sTabTitle		= "";
				return false;
			}

			int nResult=0;
			m_mvAppCoord.GetExportAddonTitleAt(uIndex, out	sTabTitle, out	nResult);
			if (nResult == 0)
				return false;

			return true;
		}

    public bool GetExportTabDescriptionAt(uint uIndex, out string sTabDescript) {
			if( !m_bExportAddonExist)
			{
				sTabDescript	= "";
				return false;
			}

			int nResult=0;
			m_mvAppCoord.GetExportAddonDescriptionAt(uIndex, out sTabDescript, out	nResult);
			if (nResult == 0)
				return false;

			return true;
		}

    public bool GetExportTabDllPath(uint uIndex, out string sDllPath) {
			if( !m_bExportAddonExist)
			{
				sDllPath = "";
				return false;
			}

			int nResult=0;
			m_mvAppCoord.GetExportAddonUIPathAt(uIndex, out sDllPath, out nResult);
			if (nResult == 0)
				return false;
			return true;
		}

		/// <summary>
		/// for getting the addon flag
		/// </summary>
    public bool GetExportAddonFlag(uint uIndex, out uint pulAddonFlag) {
			if( !m_bExportAddonExist)
			{
				pulAddonFlag = 0;
				return false;
			}

			int nResult=0;
			m_mvAppCoord.GetExportAddonFlag(uIndex, out pulAddonFlag, out nResult);
			if (nResult == 0)
				return false;
			return true;
		}

		/// <summary>
		/// for getting the addon Id
		/// </summary>
    public bool GetExportAddonId(uint uIndex, out uint pulAddonId) {
			if( !m_bExportAddonExist)
			{
				pulAddonId = 0;
				return false;
			}

			int nResult=0;
			m_mvAppCoord.GetAddonIdAt(uIndex, out pulAddonId, out nResult);
			if (nResult == 0)
				return false;
			return true;
		}

    public bool GetExportAddonId2(uint uIndex, out uint pulAddonId2) {
			if( !m_bExportAddonExist)
			{
				pulAddonId2 = 0;
				return false;
			}

			int nResult=0;
			m_mvAppCoord.GetAddonId2At(uIndex, out pulAddonId2, out nResult);
			if (nResult == 0)
				return false;
			return true;
		}

		/// <summary>
		/// for getting the addon Id
		/// </summary>
    public bool GetImportAddonId(uint uIndex, out uint pulAddonId) {
			if( !m_bImportAddonExist)
			{
				pulAddonId = 0;
				return false;
			}

			int nResult=0;
			m_mvAppCoord.GetImportAddonIdAt(uIndex, out pulAddonId, out nResult);
			if (nResult == 0)
				return false;
			return true;
		}
		#endregion

		#region License API
    /// <summary>
    /// The license calls treat only nResult == 1 as success, where most other wrappers here only
    /// test for 0.
    /// </summary>
    public bool IsLimited(Int32 nEnumFeature, out Int32 nLimited) {
			int nResult = 0;
			m_mvAppCoord.IsLimited(nEnumFeature, out nLimited, out nResult);
			if (nResult != 1)
				return false;
			return true;
		}
    public bool IsLimitsLifted(out Int32 nLifted) {
			int nResult = 0;
			m_mvAppCoord.IsLimitsLifted(out nLifted, out nResult);
			if (nResult != 1)
        return false;
			return true;
		}
    public bool IsPurchased(out Int32 nPurchased) {
			int nResult = 0;
			m_mvAppCoord.IsPurchased(out nPurchased, out nResult);
			if (nResult != 1)
				return false;
			return true;
		}
    public bool EnterKey(string strName, string strKey, bool bCogenkey, out int nError) {
			int nResult=0;

			// bCogenkey is sent as 1 or 0; nError carries the engine's key error code back to the
			// caller.
			m_mvAppCoord.EnterKey(strName, strKey, bCogenkey ? 1 : 0, out nError, out nResult);
			if (nResult != 1)
				return false;

			return true;
		}
    public bool GetTrialPeriod(out Int32 nExpired, out Int32 nDaysLeft, out Int32 nPeriod) {
			int nResult=0;
			m_mvAppCoord.GetTrialPeriod(out nExpired, out nDaysLeft, out nPeriod, out nResult);
			if (nResult != 1)
				return false;
			return true;
		}
    public bool GetSKU(out Int32 nSKU) {
			int nResult=0;
			m_mvAppCoord.GetSKU(out nSKU, out nResult);
			if (nResult != 1)
				return false;
			return true;
		}
    public bool GetMaxMediaLimit(out uint nMaxImage, out uint nMaxVideo, out uint nMaxMusic) {
			int nResult=0;
			m_mvAppCoord.GetMaxMediaLimit(out nMaxImage, out nMaxVideo, out nMaxMusic, out nResult);
			if (nResult != 1)
				return false;
			return true;
		}
    public bool GetStyleNumber(out uint nLtdStyles, out uint nFullStyles) {
			int nResult=0;
			m_mvAppCoord.GetStyleNumber(out nLtdStyles, out nFullStyles, out nResult);
			if (nResult != 1)
				return false;
			return true;
		}
    public bool GetFirstTrialKey(out string szKey) {
			int nResult=0;
			m_mvAppCoord.GetFirstTrialKey(out szKey, out nResult);
			if (nResult != 1)
				return false;
			return true;
		}
    public bool GetInputLimit(out Int32 nLimit) {
			int nResult=0;
			m_mvAppCoord.GetInputLimit(out nLimit, out nResult);
			if (nResult != 1)
				return false;
			return true;
		}
    public bool IsFirstTimeExpired(out Int32 bFirstTimeExpired) {
			int nResult=0;
			m_mvAppCoord.IsFirstTimeExpired(out bFirstTimeExpired, out nResult);
			if (nResult != 1)
				return false;
			return true;
		}
		#endregion
		#region MuveeSubmit
   /// <summary>
   /// Check OEM setting for image enhancement
   /// </summary>
   /// <param name="bEnableRedEye"></param>
   /// <param name="bEnableAutoEnhance"></param>
   /// <param name="bEnableNoiseRemove"></param>
   /// <returns></returns>
   public bool GetImageEnhanceConfig(out bool bEnableRedEye, out bool bEnableAutoEnhance, out bool bEnableNoiseRemove) {
			int nResult=0;
			int bEnableRedEyeTemp;
			int bEnableAutoEnhanceTemp;
			int bEnableNoiseRemoveTemp;
			m_mvAppCoord.GetImageEnhanceConfig(out bEnableRedEyeTemp, out bEnableAutoEnhanceTemp, out bEnableNoiseRemoveTemp, out nResult);
			if (nResult == 1)
			{
				bEnableRedEye		= bEnableRedEyeTemp==1;
				bEnableAutoEnhance	= bEnableAutoEnhanceTemp==1;
				bEnableNoiseRemove	= bEnableNoiseRemoveTemp==1;
				return true;
			}
			else
			{
				// On failure every enhancement is reported as enabled and false is returned.
				bEnableRedEye		= true;
				bEnableAutoEnhance	= true;
				bEnableNoiseRemove	= true;
				return false;
			}
		}

   /// <summary>
   /// Display the EnterProductKey view.
   /// App call it when you click "Enter Product Key".
   /// </summary>
   /// <returns></returns>
   public bool RunEnterProductKeyDlg(Window parentWnd) 
   {
     // Shows the key dialog modally over parentWnd and returns its Successful flag; both branches
     // use the same dialog type.
     bool bSuccessful = false;

     if (this.IsForWhom((uint)FOR_WHOM.IS_COGEN))
     {
       MVEnterProductKeySony dlgCogenKey = new MVEnterProductKeySony();
       dlgCogenKey.Owner = parentWnd;
       dlgCogenKey.ShowDialog();
       bSuccessful = dlgCogenKey.Successful;
     }
     else
     {
       MVEnterProductKeySony dlgKey = new MVEnterProductKeySony();
       dlgKey.Owner = parentWnd;

       dlgKey.ShowDialog();
       bSuccessful = dlgKey.Successful;
     }

     return bSuccessful;
		}

    /// <summary>
    /// This function submits the product key by calling AppSDK.EnterKey.
    /// </summary>
    /// <returns></returns>
    public bool SubmitProductKey(string sInfo, string sKey) {
			// nRes 0 means success; any other value is mapped to a localized message and false is
			// returned.
			int nRes=0;
			// The owner check goes through App.mvEngine rather than this instance.
			bool cogenkey = App.mvEngine.IsForWhom((uint)FOR_WHOM.IS_COGEN);
			EnterKey(sInfo, sKey, cogenkey, out nRes);
			if (nRes != 0)
			{
				string sInfoAreaStr = string.Empty;

				switch(nRes)
				{
					case (int)ProdKeyRes.INVALID_KEY:
						sInfoAreaStr = telviVel.Properties.Resources.ProdKeysEmptyKey;// "Please enter valid keys!";					
						break;
					case (int)ProdKeyRes.FIRST_TRIAL_AFTER_SECOND_TRIAL:
						sInfoAreaStr = telviVel.Properties.Resources.ProdKeysFirstTrialAfterSecondTrial;
						break;
					case (int)ProdKeyRes.FIRST_TRIAL_KEY_AGAIN:
						sInfoAreaStr = telviVel.Properties.Resources.ProdKeysFirstTrialAgain;
						break;
					case (int)ProdKeyRes.INVALID_PRODUCT:
						sInfoAreaStr = telviVel.Properties.Resources.ProdKeysInvalidKey;// "Authentification result: This product key is not valid. Please try again. (PK_PF)";
						break;
					case (int)ProdKeyRes.INVALID_TRIAL_KEY:
						sInfoAreaStr = telviVel.Properties.Resources.ProdKeysInvalidPeriod;
						break;
					case (int)ProdKeyRes.SECOND_TRIAL_KEY_AGAIN:		
						sInfoAreaStr = telviVel.Properties.Resources.ProdKeysSecondTrialAgain; // "Authentification result: You had used this key, please wait for above two days to use again! (PK_ST2)";									
						break;
					case (int)ProdKeyRes.SECOND_TRIAL_BEFORE_FIRST_TRIAL:
						sInfoAreaStr = telviVel.Properties.Resources.ProdKeysSecondTrialBeforeFirstTrial;
						break;
					case (int)ProdKeyRes.EXCEED_ACTIVATION:
						sInfoAreaStr = telviVel.Properties.Resources.MVCogenExceedMaxActivation; // "Error Code 8";	
						break;
					case (int)ProdKeyRes.INVALID_ACTIVATION_KEY:
						sInfoAreaStr = telviVel.Properties.Resources.MVCogenInvalidKeyActivation; // "Error code:9 Invalid key for activation.";	
						break;
					case (int)ProdKeyRes.UNKNOW_ERROR_H:
					case (int)ProdKeyRes.UNKNOW_ERROR_NEG:
					case (int)ProdKeyRes.ACTIVATION_REMINDER:
						// These codes are shown in hexadecimal, so a code of 255 appears as FF.
						sInfoAreaStr = telviVel.Properties.Resources.CogenRegisterFailedMsgFormat(nRes.ToString("X"));
						break;
					case (int)ProdKeyRes.FROM_NJR:
						sInfoAreaStr = telviVel.Properties.Resources.NoServerResponse; // "You did not receive a server response. Please try again later.";
						break;
					default: 
						// For unlisted codes, a machine with no network gets the no-connection
						// text; otherwise the hex-code message is shown.
						if( false==System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable() )
						{
							sInfoAreaStr = telviVel.Properties.Resources.MVCogenNoInternetConn; // "Your are not connected to the internet";
						}
						else
						{
							sInfoAreaStr = telviVel.Properties.Resources.CogenRegisterFailedMsgFormat(nRes.ToString("X"));
						}
						break;
				}

				MessageBox.Show(sInfoAreaStr, MvAppTitle());
				return false;
			}

      // after you succeeded in Registering, you will call this function to use free authorized style and call Make Muvee Process.
      App.mvEngine.LoadBlockedStyles();

			return true;
		}

    public bool GetOemVarId(out string sOemId, out string sVarId) {
			int nResult = 0;
			int nSku = 0;
			string oemvarinfo = "";
      string	esklibver;

      m_mvAppCoord.GetAppOEMInfo(out oemvarinfo, out esklibver, out nSku, out	nResult);

			// Splits the engine's OEM info into a four-character OEM id and the remainder:
			// "12345678" gives "1234" and "5678". Null info, or info of four characters or fewer,
			// gives the fixed defaults. The outputs are set even when the call failed.
			if (oemvarinfo != null && oemvarinfo.Length > 4)
			{
				sOemId = oemvarinfo.Substring(0, 4);
				sVarId = oemvarinfo.Substring(4);
			}
			else
			{
				sOemId = "0000";// default as DEMO
				sVarId = "0010";// default as DEMO
			}

			if (nResult != 1)
				return false;

			return true;
		}

    public bool GetAppLaunchCount(out uint nCount) {
			int nResult = 0;
			m_mvAppCoord.GetAppLaunchCount(out nCount, out nResult);
			if (nResult != 1)
				return false;

			return true;
		}

    public bool ResetAppLaunchCount() {
			int nResult = 0;
			m_mvAppCoord.ResetAppLaunchCount(out nResult);
			if (nResult != 1)
				return false;

			return true;
		}

    public bool GetServerURL(uint nURLType, string sExtra, out string sURL) {
			int nResult = 0;
			m_mvAppCoord.GetServerURL(nURLType, sExtra, out sURL, out nResult);
			if (nResult != 1)
				return false;

			return true;
		}

    /// <summary>
    /// Opens the URL only when GetServerURL succeeded, using SHExecOpen in URL mode.
    /// </summary>
    public void OpenServerURL(uint nURLType, string sExtra) {
			string sURL = string.Empty;
			if( GetServerURL(nURLType, sExtra, out sURL))
			{
				SHExecOpen(sURL);
			}
		}

    public bool CreateDesktopShortcut(string sLang) {
			int nResult = 0;
			m_mvAppCoord.CreateDesktopShortcut(sLang, out nResult);
			if (nResult != 1)
				return false;

			return true;
		}

    public bool ShortcutAlreadyExist(out int bExist) {
			int nResult = 0;
			m_mvAppCoord.ShortcutAlreadyExist(out bExist, out nResult);
			if (nResult != 1)
				return false;

			return true;
		}

    public bool SetAskForCreateShortcut(uint nAsk) {
			int nResult = 0;
			m_mvAppCoord.SetAskForCreateShortcut(nAsk, out nResult);
			if (nResult != 1)
				return false;

			return true;
		}

    public bool GetAskForCreateShortcut(out uint nAsk) {
			int nResult = 0;
			m_mvAppCoord.GetAskForCreateShortcut(out nAsk, out nResult);
			if (nResult != 1)
				return false;

			return true;
		}

    public bool SetAskForRegAgain(uint nAsk) {
			int nResult = 0;
			m_mvAppCoord.SetAskForRegAgain(nAsk, out nResult);
			if (nResult != 1)
				return false;

			return true;
		}

    public bool GetAskForRegAgain(out uint nAsk) {
			int nResult = 0;
			m_mvAppCoord.GetAskForRegAgain(out nAsk, out nResult);
			if (nResult != 1)
				return false;

			return true;
		}

    public void GetPostMakeStatus(out uint pdwStatus, out Int32 bAlert, out string sTip) {
			int nResult = 0;
			m_mvAppCoord.GetPostMakeStatus(out pdwStatus, out bAlert, out sTip, out nResult);
		}

    public void IsCallinDue(out Int32 pbDue, out Int32 pbNotify, out Int32 pbEnabled) {
			int nResult = 0;
			m_mvAppCoord.IsCallinDue(out pbDue, out pbNotify, out pbEnabled, out nResult);
		}

    public void InvokeCallin(Int32 bAuto) {
			int nResult = 0;
			m_mvAppCoord.InvokeCallin(bAuto, out nResult);
		}

    public void GetCallinServerResponse(out uint pdwResponse, out string pbsRedirectURL) {
			int nResult = 0;
			m_mvAppCoord.GetCallinServerResponse(out pdwResponse, out pbsRedirectURL, out nResult);
		}

    public void SetCallinPreference(uint nPref) {
			int nResult = 0;
			m_mvAppCoord.SetCallinPreference(nPref, out nResult);
		}

    public uint GetCallinPreference() {
			int nResult = 0;
			uint uPref = 0;
			m_mvAppCoord.GetCallinPreference(out uPref, out nResult);
			return uPref;
		}

    public void EnableEventsLogging(Int32 bEnable) {
			int nResult = 0;
			m_mvAppCoord.EnableEventsLogging( bEnable, out nResult);
		}

    public void IsEventsLogEnabled(out Int32 pbEnabled) {
			int nResult = 0;
			m_mvAppCoord.IsEventsLogEnabled(out pbEnabled, out nResult);
		}

    public void GenerateEventLogPath(out string pbsPath) {
			int nResult = 0;
			m_mvAppCoord.GenerateEventLogPath(out pbsPath, out nResult);
		}

    public void GenerateImportMediaLog(int numPic, double vidDur, string deviceName) {
      int nResult = 0;
      m_mvAppCoord.GenerateImportMediaLog(numPic, vidDur, deviceName, out nResult);
    }

    public void UploadEventsLog() {
			int nResult = 0;
			m_mvAppCoord.UploadEventsLog(out nResult);
		}
		
    #region FUE && Upsels

    /// <summary>
    /// Retrieve the aspect ratio of the muvee file that is loaded (used for FUE)
    /// </summary>
    public void GetSavedMuveeAspectRatio(string sXMLPath, uint nUserAspectRatio, out uint nARType) {
			int nResult = 0;
			m_mvAppCoord.GetSavedMuveeAspectRatio(sXMLPath, nUserAspectRatio, out nARType, out nResult);
		}
		
    public void GetLastMadeMuveeProject(out string pbsProjFile) {
			int nResult = 0;
			m_mvAppCoord.GetLastMadeMuveeProject( out pbsProjFile, out nResult);
		}
		
    public void GetAppVersionInfo(out string pbsVersion, out string pbsBuildID) {		
			int nResult = 0;
			m_mvAppCoord.GetAppVersionInfo(out pbsVersion, out pbsBuildID, out nResult);
    }
    public bool GetCommonModVersionInfo(out uint nBuildId) {
      int nResult = 0;
      m_mvAppCoord.GetCommonModulesVersionInfo(out nBuildId, out nResult);
			// A build id of 0 counts as failure even if the call succeeded.
			if(nResult == 0 || nBuildId == 0)
				return false;

			return true;
		}

    /// <summary>
    /// First Use Experience, all the UI set the same as last use
    /// </summary>
    /// <returns></returns>
    public void GetDefaultStyle(out string sStyle) {
			int nResult = 0;
			m_mvAppCoord.GetDefaultStyle( out sStyle, out nResult);
    }

    /// <summary>
    /// Open the help for the given topic, online for the basic family, otherwise the CHM file
    /// </summary>
    public void openHelpFile(MV_HELP_DOC_TYPE topicType)
    {
      // The BASIC family gets online help; every other family gets the local help file.
      Utils.MVLOG("openHelpFile, type=" + topicType.ToString("G"));
      if (IsForFamily((uint)FAMILY_TYPE.REVEAL_BASIC))
      {
        openOnlineHelp(topicType);
      }
      else
      {
        openChmHelp(topicType);
      }
    }

    /// <summary>
    /// Open the online help in the shortcut menu "Help" --> "Help Documentation" 
    /// </summary>
    public void openOnlineHelp(MV_HELP_DOC_TYPE topicType) {
      string sURL = string.Empty;
			int nResult = 0;

      // Opens the URL only when nResult is exactly 1.
      m_mvAppCoord.GetOnlineHelpURL((uint)topicType, out sURL, out nResult);
			if(1==nResult)
			{
				SHExecOpen(sURL);
			}
    }

    /// <summary>
    /// Open the help CHM in the shortcut menu "Help" --> "Help Documentation" 
    /// </summary>
    public void openChmHelp(MV_HELP_DOC_TYPE topicType) {
      // The CHM path comes from the UI culture name, as help\<culture>\telvivel.chm next to the
      // executable. Topics not listed fall back to the welcome page.
      FileInfo fileInfo = new FileInfo(System.Windows.Forms.Application.ExecutablePath);
      FileInfo helpFile = new FileInfo(System.IO.Path.Combine(fileInfo.DirectoryName, @"help\" + Thread.CurrentThread.CurrentUICulture.Name.ToString() + "\\telvivel.chm"));
      
      if (helpFile.Exists)
      {
        // The help file is addressed through the mk:@MSITStore form, with "::/" and the topic page
        // appended, and the result is handed to hh.exe.
        string sLaunchHelp = "mk:@MSITStore:" + helpFile.FullName + "::/";
        string sHtmlPage;
        switch (topicType)
        {
          case MV_HELP_DOC_TYPE.BURN_TO_DVD:
            sHtmlPage = "251_Save_to_DVD.html";
            break;
          case MV_HELP_DOC_TYPE.DURATION_TAB:
            sHtmlPage = "190_Duration.html";
            break;
          case MV_HELP_DOC_TYPE.MAGICMOMENTS:
            sHtmlPage = "170_magicMoments.html";
            break;
          case MV_HELP_DOC_TYPE.MAGICSPOT:
            sHtmlPage = "132_magicSpot.html";
            break;
          case MV_HELP_DOC_TYPE.PICTURE_CAPTION:
            sHtmlPage = "221_Captions_for_pictures.html";
            break;
          case MV_HELP_DOC_TYPE.SAVE_AS_HD:
            sHtmlPage = "252_Save_in_HD.html";
            break;
          case MV_HELP_DOC_TYPE.SETTINGS_TAB:
            sHtmlPage = "180_Settings.html";
            break;
          case MV_HELP_DOC_TYPE.SHENTON:
            sHtmlPage = "251_Save_online.html";
            break;
          case MV_HELP_DOC_TYPE.TITLE_CREDITS:
            sHtmlPage = "240_Titles_and_Credits.html";
            break;
          case MV_HELP_DOC_TYPE.VIDEO_CAPTION:
            sHtmlPage = "222_Captions_for_video.html";
            break;
          case MV_HELP_DOC_TYPE.VOICE_OVER_TAB:
            sHtmlPage = "212_Recording_a_voiceover.html";
            break;
          case MV_HELP_DOC_TYPE.WATERMARK:
            sHtmlPage = "241_Logo.html";
            break;
          default:
            sHtmlPage = "100_Welcome.html";
            break;
        }

        sLaunchHelp += sHtmlPage;
        // Launched through the shell in non-URL mode, so a launch error is only logged.
        this.SHExecOpen(@"hh.exe", sLaunchHelp, "", ProcessWindowStyle.Maximized, false);
      }
      else
      {
        System.Windows.MessageBox.Show(telviVel.Properties.Resources.MVGeneralHelpMissing);// "The help file is missing, please check with customer support");
      }
    }

    #region shell exec for open exe

    #region public function oveload
		/// <summary>
		/// Open a file or URL with the shell
		/// </summary>
		/// <param name="sFile"></param>
		public void SHExecOpen(string sFile)
		{
			// The single-argument form is treated as a URL, so a launch failure can show the
			// missing-browser message.
			SHExecOpen(sFile,"","open", ProcessWindowStyle.Normal, true);
		}
		/// <summary>
		/// Open a file with arguments using the shell
		/// </summary>
		/// <param name="sFile"></param>
    /// <param name="sArg"></param>
    public void SHExecOpen(string sFile,string sArg)
		{
			// With arguments, launch failures are only logged.
			SHExecOpen(sFile,sArg,"open", ProcessWindowStyle.Normal, false);
		}
        #endregion
        /// <summary>
        /// Open a file with arguments using the shell
        /// </summary>
        /// <param name="sFile"></param>
        /// <param name="sArg"></param>
        /// <param name="sVerb"></param>
        /// <returns></returns>
        public void SHExecOpen(string sFile,string sArg, string sVerb, ProcessWindowStyle style, bool bOpenURL)
		{
			try
			{
        // The start info takes the file name, the "open" verb and any arguments, and the file is
        // started through the shell.
        Utils.MVLOG("SHExecOpen: " + sFile);

        System.Diagnostics.Process agent = new System.Diagnostics.Process();
				System.Diagnostics.ProcessStartInfo startinfo = new System.Diagnostics.ProcessStartInfo();
				startinfo.FileName = sFile;
				startinfo.UseShellExecute = true;
        startinfo.Verb = "open";
        startinfo.CreateNoWindow = false;
        // Arguments are set only when non-empty.
        if (sArg != null && sArg != "")
          startinfo.Arguments = sArg;

				agent.StartInfo = startinfo;
				agent.Start();
			}
			catch (Exception ex)
			{
				Int32 HR_COR_E_EXCEPTION	= -2146233088;
				// The caught exception's InnerException is wrapped, and the wrapper's GetHResult
				// is compared with HR_COR_E_EXCEPTION. A match in URL mode shows the
				// missing-browser message; anything else is logged.
				SecondLevelException ee = new SecondLevelException(ex.InnerException);
				if( (HR_COR_E_EXCEPTION == ee.GetHResult()) && (bOpenURL==true) )
				{
					System.Windows.MessageBox.Show(telviVel.Properties.Resources.MVCogenMissingBrowser, telviVel.Properties.Resources.MVAppTitle);
				}
				else
				{
					Utils.MVLOG(ex.Message);
				}
			}
		}

    /// <summary>
    /// Exposes HResult through GetHResult; the constructor passes an empty message and the given
    /// inner exception.
    /// </summary>
    private class SecondLevelException : Exception
    {
      private const int SecondLevelHResult = -2128394905;

      public SecondLevelException(Exception inner)
        : base("", inner)
      {
      }

      public int GetHResult()
      {
        return HResult;
      }
    }
    #endregion
    /// <summary>
    /// This function use to get current language that telviVel uses, return TRUE if retrieve succeed, otherwise return false..
    /// </summary>
    /// <returns></returns>
    public bool GetAppLanguage(out string sLang) {
			int nRes = 0; 
			// sLang is cleared when nRes is 0; true is returned only for nRes 1.
			m_mvAppCoord.GetAppLanguage(out sLang, out nRes);
      if(0==nRes)
			{
				sLang = string.Empty;
			}

			if (nRes != 1)
				return false;
			return true;
		}

    public bool LaunchQuickTour() {
			int nResult = 0;
			uint lcid;
			// The quick tour is launched for the current UI culture's LCID.
			lcid = (uint)System.Globalization.CultureInfo.CurrentUICulture.LCID;
			m_mvAppCoord.LaunchQuickTour( lcid, out nResult);

			if (nResult != 1)
				return false;
			return true;
		}
		#endregion
		#endregion

    #region OEM OR Family Spec Control

    /// <summary>
    /// Family code from the engine. REVEAL_DEFAULT also means not loaded, so IsForFamily queries
    /// again while the field holds that value.
    /// </summary>
    private FAMILY_TYPE m_nFamily;
    /// <summary>
    /// IS_UNDEFINED until the first UpdateForWhom; afterwards IS_OTHERS for any owner code not
    /// recognised.
    /// </summary>
    private FOR_WHOM m_nWhom = FOR_WHOM.IS_UNDEFINED;
 
   /// <summary>
   /// General method to check whether the Core tells whether it is for the given FAMILY_TYPE. Called inside IsForWhom.
   /// </summary>
   /// <param name="nType"></param>
   /// <returns></returns>
    public bool IsForFamily(uint nType) {
      // Loads the family on demand; if the engine keeps reporting the default, every call asks
      // again.
      if ((int)m_nFamily == (int)FAMILY_TYPE.REVEAL_DEFAULT) {
        UpdateForWhom();
      }

      // True when every bit of the current family is in nType, so nType can list several families
      // at once: PLUS | BASIC accepts either.
      return ((uint)m_nFamily == ((uint)m_nFamily & nType));
    }

    /// <summary>
   /// General method to check whether the Core tells whether it is for the given OEM_OWNER (FOR_WHOM). 
   /// </summary>
   /// <param name="nType"></param>
   /// <returns></returns>
   public bool IsForWhom(uint nType) 
   {
      // The single-argument form also requires the PLUS family.
      return IsForWhom(nType, (uint)FAMILY_TYPE.REVEAL_PLUS);
   }

   /// <summary>
   /// General method to check whether the Core tells whether it is for the given OEM_OWNER (FOR_WHOM) and FAMILY_TYPE. 
   /// </summary>
   /// <param name="nType"></param>
   /// <returns></returns>
   public bool IsForWhom(uint nType, uint uFamily) 
   {
      // Loaded once, since UpdateForWhom never leaves the field at IS_UNDEFINED.
      if (m_nWhom == FOR_WHOM.IS_UNDEFINED) {
        UpdateForWhom();
      }

      // Unrecognised owners, netbook builds included, never match any owner mask.
      if (m_nWhom == FOR_WHOM.IS_OTHERS)
        return false;

      // Same subset test as IsForFamily: the owner flag must be among those listed in nType.
      bool ret = ((uint)m_nWhom == ((uint)m_nWhom & nType));

      // Passing REVEAL_DEFAULT as uFamily skips the family test.
      if(uFamily != (uint)FAMILY_TYPE.REVEAL_DEFAULT)
         ret = ret & IsForFamily(uFamily);

      return ret;
   }

   /// <summary>
   /// Method to check whether the Netbook flag is set or not
   /// </summary>
   /// <returns></returns>
   public bool IsForNetbook()
   {
     // Netbook builds are recognised by the raw owner string, not by FOR_WHOM, because
     // UpdateForWhom maps that string to IS_OTHERS.
     return this.ForWhom == "Netbook";
   }

   /// <summary>
   /// Raw owner and family strings from the engine, exposed by ForWhom and Family.
   /// </summary>
   string m_sForWhom = null;
   string m_sFamily = null;

   private void UpdateForWhom()
   {
     int nResult = 0;
     // Set before the query, so an early return or an unmatched code still leaves a defined value.
     m_nWhom = FOR_WHOM.IS_OTHERS;

     m_mvAppCoord.ForWhom(out m_sForWhom, out m_sFamily, out nResult);
     if (nResult == 0) 
     {
       // On failure the owner becomes empty and the family becomes the default, so ForWhom will
       // not query again but IsForFamily will.
       m_sForWhom = "";
       m_nFamily = FAMILY_TYPE.REVEAL_DEFAULT;
       return;
     }

     // Exact, case-sensitive match on the owner string; anything else stays IS_OTHERS.
     switch (m_sForWhom) {
       case "HPDB":
         m_nWhom = FOR_WHOM.IS_HP_CUPER_BASIC;
         break;

       case "HPDP":
         m_nWhom = FOR_WHOM.IS_HP_CUPER_PREMIUM;
         break;

       case "HPHB":
         m_nWhom = FOR_WHOM.IS_HP_HOUST_BASIC;
         break;

       case "HPHP":
         m_nWhom = FOR_WHOM.IS_HP_HOUST_PREMIUM;
         break;

       case "eTail":
         m_nWhom = FOR_WHOM.IS_ETAIL;
         break;

       case "OEMB":
         m_nWhom = FOR_WHOM.IS_EVAL_BASIC;
         break;

       case "Cogen":
         m_nWhom = FOR_WHOM.IS_COGEN;
         break;
     }

     if (m_sFamily != null)
     {
       // The family is compared in lower case, and the lowered string replaces the stored one, so
       // Family returns it lowered.
       this.m_sFamily = this.m_sFamily.ToLower();
       if (m_sFamily == "plus")
       {
         m_nFamily = FAMILY_TYPE.REVEAL_PLUS;
       }
       else if (m_sFamily == "basic")
       {
         m_nFamily = FAMILY_TYPE.REVEAL_BASIC;
       }
       else
       {
         // Unknown family names fall back to REVEAL_DEFAULT, which makes IsForFamily query again
         // on its next call.
         m_nFamily = FAMILY_TYPE.REVEAL_DEFAULT;
       }
       
       Utils.MVLOG("ForWhom: " + m_sForWhom + " Family: " + m_sFamily);
     }
     else
     {
       Utils.MVLOG("ForWhom: " + m_sForWhom + " Family: [undefined]");
     }
   }
   #endregion

    #region IXVEVO Theme Setup
    /// <summary>
    /// Theme instance supplied once through IdentifyUITheme; IsNetbookTheme and IsBasicTheme read
    /// it.
    /// </summary>
    private UITheme mvTheme;

    public void IdentifyUITheme(UITheme theme) 
    {
      // Only the first call stores a theme. If that call passes null, a default UITheme is used
      // and an error is logged.
      if (mvTheme == null)
      {
        mvTheme = theme;
        if (mvTheme == null)
        {
          Utils.MVLOG("Error! theme is undefined in resources");
          mvTheme = new UITheme();
        }
      }

      // A netbook owner or a debug marker file selects the netbook theme, otherwise the BASIC
      // family selects the basic theme. In any other case the theme keeps its existing type, and
      // later calls can still change it.
      if (ForWhom == "Netbook" || File.Exists(@"C:\NorthwindDebug\NetbookOptimized.txt"))
      {
        mvTheme.ThemeType = UITHEME_TYPE.NETBOOK;
      }
      else if (this.IsForFamily((uint)FAMILY_TYPE.REVEAL_BASIC))
      {
        mvTheme.ThemeType = UITHEME_TYPE.ANDERSON_BASIC;
      }
    }

    public bool IsNetbookTheme
    {
      get {
        // False until a theme has been identified.
        return (mvTheme != null) && mvTheme.IsNetbook;
      }
    }

    public bool IsBasicTheme
    {
      get {
        return (mvTheme != null) && mvTheme.IsBasic;
      }
    }
    #endregion
    #region MRU - Most Recently Used Projects

    /// <summary>
    /// Get MRU count.
    /// </summary>
    /// <returns></returns>
    public uint GetMRUCount() {
			int nResult=0;
			uint uCount=0;
			// The MRU count and paths are returned as the engine left them.
			m_mvAppCoord.GetMRUCount(out uCount, out nResult);
			return uCount;
		}

    /// <summary>
    /// Get Project Path of an MRU entry.
    /// </summary>
    /// <param name="nIdx"></param>
    /// <returns></returns>
    public string GetMRUInfo(Int32 nIdx) {
			int nResult=0;
			string bsProjPath="";
      m_mvAppCoord.GetMRUInfo(nIdx, out bsProjPath, out	nResult);
			return bsProjPath;
		}

    /// <summary>
    /// Clear MRU list.
    /// </summary>
    /// <returns></returns>
    public void ClearMRUList() {
			int nResult=0;
			m_mvAppCoord.ClearMRUList(out nResult);
		}

    /// <summary>
    /// Add Proj to MRU List.
    /// </summary>
    /// <param name="bsProjPath"></param>
    /// <returns></returns>
    public void AddMRUToList(string bsProjPath) {
			int nResult=0;
			m_mvAppCoord.AddMRUToList(bsProjPath, out nResult);
    }
    #endregion
    #region Folder for Writing

    /// <summary>
    /// Check if target folder is OK for writing, create if necessary.
    /// </summary>
    /// <param name="sFolder"></param>
    /// <returns></returns>
    public bool IsFolderOKForWriting(string sFolder) {
			int nResult=0;
			Int32 bOK=0;

      // True only when the call succeeds and the engine reports 1.
      m_mvAppCoord.IsFolderOkForWriting(sFolder, out	bOK, out nResult);
			if (nResult == 0)
				return false;

			if (bOK == 1)
				return true;

			return false;
		}
		#endregion

    /// <summary>
    /// Check if our graphics meet the minimum requirement.
    /// </summary>
    /// <returns></returns>
    public bool IsGraphicsOK(out uint nIssue) 
    {
			int nResult = 0;
			m_mvAppCoord.IsGraphicsOK(out nIssue, out nResult);
			// Graphics count as OK when nIssue is 0; the call's own result plays no part in the
			// answer.
			return ( nIssue==0 );
		}

    /// <summary>
    /// Popup a page from where customer can access related graphic driver software.
    /// </summary>
    /// <returns></returns>
    public void GuideToUpgradeGraphics() {
			int nResult = 0;
			m_mvAppCoord.GuideToUpgradeGraphics(out nResult);
		}

    #region Crash Recovery, UFSDK

    /// <summary>
    /// Enable Crash recovery
    /// </summary>
    public void SetEnableAutoRecovery(bool bEnable) {
			int nResult=0;
			m_mvAppCoord.SetEnableAutoRecovery(bEnable?1:0, out nResult);
		}

    /// <summary>
    /// Query whether crash recovery is enabled.
    /// </summary>
    /// <param name="bEnabled"></param>
    public void IsAutoRecoveryEnabled(out bool bEnabled) {
			int nResult=0;
			Int32 nEnabled=0;
			m_mvAppCoord.IsAutoRecoveryEnabled(out nEnabled, out nResult);
			// Enabled only when the call succeeded and the flag is 1.
			bEnabled = ( (nResult==1) && (nEnabled==1) );
		}

		/// <summary>
		/// Check whether the last process exited properly.
		/// </summary>
		/// <param name="bExitOK"></param>
    public void IsLastExitOK(out bool bExitOK) 
    {
			int nResult = 0;
			int bOK = 0;
			m_mvAppCoord.IsLastExitOK(out bOK, out nResult);
			// Only bOK is tested; nResult is not consulted.
			bExitOK = (bOK == 1);
		}

    /// <summary>
    /// Get project file path of this crash.
    /// When restarting after app crash, using this function to get the project file path, 
    /// then load this project to restore user's muvee settings.
    /// </summary>
    /// <param name="sProjFile"></param>
    public void GetCrashRecoveryProject(out string sProjFile) {
			int nResult = 0;
      m_mvAppCoord.GetCrashRecoveryProject(out sProjFile, out nResult);
		}
    #endregion

    #region Upload Debug Logs, UFSDK

    /// <summary>
    /// Get the crash report upload URL
    /// </summary>
    /// <param name="sURL"></param>
    public void GetCrashUploadURL(out string sURL) {
			int nResult = 0;
		  m_mvAppCoord.GetCrashUploadURL(out sURL, out nResult);
		}

    /// <summary>
    /// Create debug logs in the given folder.
    /// </summary>
    /// <param name="sLogDir"></param>
    /// <param name="bTrace"></param>
    public void CreateDebugLogs(string sLogDir, bool bTrace) {
			int nResult = 0;
      m_mvAppCoord.CreateDebugLogs(sLogDir, bTrace?1:0, out nResult);
		}

    #endregion

    #region Window position recall

    /// <summary>
    /// winState is always Normal. Returns true only when the call worked, a position was stored,
    /// and the stored state was normal.
    /// </summary>
    public bool RecallWinPosition(out WindowState winState, out int nTop, out int nLeft, out int nHeight, out int nWidth) {
            int nResult = 0;
			Int32 bLastPosAvailable = 0;
      uint nLastWinState = 0;

			winState = WindowState.Normal;

      m_mvAppCoord.RecallWinPosition( out	bLastPosAvailable,
                                      out	nLastWinState,
                                      out	nTop,
                                      out	nLeft,
                                      out	nHeight,
                                      out	nWidth,
                                      out	nResult);

      if (nResult == 0)
        return false;

      return (1 == bLastPosAvailable) && ((uint)WINDOW_LAST_STATE.WINDOW_LAST_NORMAL == nLastWinState);
    }

    public void SaveWinPosition() {
      // Requires the main window to be an MVMain; nothing is saved when there is no main window.
      MVMain mainApp = (MVMain)Application.Current.MainWindow;
			if (mainApp != null)
			{
         int nResult = 0;
         // Top, left, height and width are truncated to integers before being stored.
         m_mvAppCoord.SaveWinPosition( (uint)MapToWindowLastState(mainApp.WindowState), (int)mainApp.Top, (int)mainApp.Left, (int)mainApp.Height, (int)mainApp.Width, out nResult);
			}
		}

    private WINDOW_LAST_STATE MapToWindowLastState(WindowState nWinState)
     {
        // Minimized maps to minimized; Maximized and any other value map to maximized.
        switch(nWinState)
        {
        case WindowState.Normal:
         return WINDOW_LAST_STATE.WINDOW_LAST_NORMAL;
        case WindowState.Minimized:
         return WINDOW_LAST_STATE.WINDOW_LAST_MINIMIZED;
        case WindowState.Maximized:
        default:
         return WINDOW_LAST_STATE.WINDOW_LAST_MAXIMIZED;
       }
     }
    #endregion
  }
}
