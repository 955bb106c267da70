#pragma warning disable 1591

namespace XamlGeneratedNamespace {
    
    
    /// <summary>
    /// GeneratedApplication
    /// </summary>
    public partial class GeneratedApplication : System.Windows.Application {
        
        private bool _contentLoaded;
        
        /// <summary>
        /// InitializeComponent
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public void InitializeComponent() {
            if (_contentLoaded) {
                return;
            }
            _contentLoaded = true;
            System.Uri resourceLocater = new System.Uri("/telviVel;component/app.xaml", System.UriKind.Relative);
            System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        
        /// <summary>
        /// Application Entry Point.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        [System.STAThreadAttribute()]
        public static void Main() {
            XamlGeneratedNamespace.GeneratedApplication app = new XamlGeneratedNamespace.GeneratedApplication();
            app.InitializeComponent();
            app.Run();
        }
    }
}

namespace telviVel {
    using System;
    
    
    /// <summary>
    /// The client Talmedor exposes TalmedorEventHandler for handling engine state changing
    /// </summary>
    public delegate void TalmedorEventHandler(ENGINE_STATE nState);
    
    /// <summary>
    /// The client Talmedor exposes TMEventHandler for handling the ThumbManager messages
    /// </summary>
    public delegate void TMEventHandler();
    
    /// <summary>
    /// Preview State in Talmedor Preview module
    /// </summary>
    public enum MV_PREVIEW_STATE : int {
        
        NULL = 0,
        
        PLAYING = 1,
        
        PAUSED = 2,
        
        STOPPED = 3,
    }
    
    public enum FOR_WHOM : int {
        
        IS_UNDEFINED = 65535,
        
        IS_OTHERS = 0,
        
        IS_ANY_HP = 15,
        
        IS_HP_CUPER_BASIC = 1,
        
        IS_HP_CUPER_PREMIUM = 2,
        
        IS_HP_HOUST_BASIC = 4,
        
        IS_HP_HOUST_PREMIUM = 8,
        
        IS_HP_CUPERTINO = 3,
        
        IS_HP_HOUSTON = 12,
        
        IS_HP_BASIC = 5,
        
        IS_HP_PREMIUM = 10,
        
        IS_ETAIL = 16,
        
        /// <summary>
        /// Talmedor Reveal Basic Try-and-Buy Software
        /// </summary>
        IS_EVAL_BASIC = 32,
        
        IS_COGEN = 64,
    }
    
    public enum UITHEME_TYPE : int {
        
        UNDEFINED = 0,
        
        ANCHORVALE = 1,
        
        NETBOOK = 2,
        
        ANDERSON_BASIC = 4,
    }
    
    public enum FAMILY_TYPE : int {
        
        UNDEFINED = 0,
        
        REVEAL_BASIC = 1,
        
        REVEAL_DEFAULT = 2,
        
        REVEAL_PLUS = 4,
    }
    
    public enum MIN_DURATION_PER_PIC : int {
        
        DEFAULT = 0,
        
        TYPE_ONE = 1,
        
        TYPE_TWO = 2,
        
        TYPE_THREE = 3,
        
        TYPE_FOUR = 4,
        
        TYPE_FIVE = 5,
        
        TYPE_SIX = 6,
        
        TYPE_SEVEN = 7,
        
        TYPE_EIGHT = 8,
        
        TYPE_NINE = 9,
        
        TYPE_TEN = 10,
    }
    
    public enum PHOTO_DIALOG_TAB : int {
        
        PREVIEW = 0,
        
        MAGICSPOT = 1,
        
        CAPTION = 2,
    }
    
    public enum VIDEO_DIALOG_TAB : int {
        
        PREVIEW = 0,
        
        MAGICMOMENT = 1,
        
        CAPTION = 2,
    }
    
    public enum PERSONAL_SETTING_TAB : int {
        
        TAB_DURATION = 0,
        
        TAB_TITLE = 1,
        
        TAB_CREDITS = 2,
        
        TAB_WATERMARK = 3,
        
        TAB_SETTINGS = 4,
        
        TAB_VOICEOVER = 5,
        
        TAB_TEMP = 6,
    }
    
    public enum ENGINE_STATE : int {
        
        IDLE = 0,
        
        LOADING_STYLE = 1,
        
        LOADING_ADDON_IMPORT = 2,
        
        LOADING_ADDON_EXPORT = 3,
        
        ANALYZING_MEDIA = 4,
        
        ANALYZING_MEDIA_FOR_SAVE = 5,
        
        MAKING_TALMEDOR_FOR_PLAY = 6,
        
        MAKING_TALMEDOR_FOR_SAVE = 7,
        
        PLAYING_TALMEDOR = 8,
        
        PAUSED_PLAYING_TALMEDOR = 9,
        
        SAVING_TALMEDOR = 10,
        
        PLAYING_TITLE = 11,
        
        PLAYING_CREDITS = 12,
        
        ANALYZING_HX = 13,
        
        PLAYING_HX = 14,
        
        PAUSED_PLAYING_HX = 15,
        
        PLAYING_SOURCE_VID = 16,
        
        PAUSED_PLAYING_SOURCE_VID = 17,
        
        PLAYING_SOURCE_MUS = 18,
        
        PAUSED_PLAYING_SOURCE_MUS = 19,
        
        PLAYING_TWEAK = 20,
        
        PAUSED_PLAYING_TWEAK = 21,
        
        PLAYING_VOICEOVER = 22,
        
        PAUSED_PLAYING_VOICEOVER = 23,
        
        ERR_MAKE_LIMITED_VISUAL = 24,
        
        ERR_MAKE_INTERNAL_ERROR = 25,
        
        ERR_MAKE_FILE_NOTFOUND = 26,
        
        ERR_MAKE_VO_MISSING = 27,
        
        ERR_MAKE_TC_BGIMG_MISSING = 28,
        
        ERR_MAKE_WATERMARK_IMAGE_MISSING = 29,
        
        ERR_GET_ANALYSE_PROGRESS = 30,
        
        ERR_PLAYINGMV_FILEMISSING = 31,
        
        ERR_ANALYSE_MEDIA = 32,
        
        SPLITTING_VID_BY_SHOTS = 33,
        
        LAUNCH_ADDON_TAB = 34,
    }
    
    public enum ThumbManagerState : int {
        
        /// <summary>
        /// Nothing need be done, thumbs exist, info ends ok
        /// </summary>
        IDLE = 0,
        
        /// <summary>
        /// Generate thumbs
        /// </summary>
        THUMB_RUNNING = 1,
        
        THUMB_PAUSING = 2,
        
        /// <summary>
        /// Get info from HX
        /// </summary>
        INFO_RUNNING = 3,
        
        INFO_PAUSING = 4,
    }
    
    public enum BADFILE_MODE : int {
        
        FILE_MISSING = 0,
        
        /// <summary>
        /// AC3 audio codec, no HD video
        /// </summary>
        FILE_UNSUP_AC3 = 1,
        
        /// <summary>
        /// HD video possibly
        /// </summary>
        FILE_UNSUP_HD = 2,
        
        FILE_UNSUP_QT = 3,
        
        FILE_UNSUP_MP1 = 4,
        
        FILE_UNSUP_MP2 = 5,
        
        FILE_UNSUP_H264 = 6,
        
        FILE_UNSUP_OTHERS = 7,
    }
    
    public enum SEEK_TO_TYPE : int {
        
        BY_FRAME = 0,
        
        BY_SECOND = 1,
        
        BY_SNAPSHOT = 2,
        
        BY_EXTREME = 3,
    }
    
    public enum SKIP_MAKE_CHECK : int {
        
        /// <summary>
        /// all vis and aud has not yet been analysed
        /// </summary>
        SKIP_NONE = 0,
        
        /// <summary>
        /// vis has already been analysed, aud not
        /// </summary>
        SKIP_VIS_ANALYSED = 1,
        
        /// <summary>
        /// aud has already been analysed, vis not
        /// </summary>
        SKIP_AUD_ANALYSED = 2,
    }
    
    public enum MV_HELP_DOC_TYPE : int {
        
        WELCOME = 0,
        
        MAGICMOMENTS = 1,
        
        VIDEO_CAPTION = 2,
        
        MAGICSPOT = 3,
        
        PICTURE_CAPTION = 4,
        
        BURN_TO_DVD = 5,
        
        SAVE_AS_HD = 6,
        
        SHENTON = 7,
        
        DURATION_TAB = 8,
        
        SETTINGS_TAB = 9,
        
        TITLE_CREDITS = 10,
        
        VOICE_OVER_TAB = 11,
        
        WATERMARK = 12,
    }
    
    public enum TYPE_OF_HTML : int {
        
        NORMAL = 0,
        
        INPUT_LIMITATION = 1,
        
        FIRST_TIME_LAUNCH = 2,
        
        FULL_SCREEN_PREVIEW = 3,
        
        AC3_INPUT = 4,
        
        HD_INPUT = 5,
        
        /// <summary>
        /// maybe HD, maybe HD profile not supported
        /// </summary>
        HD_INPUT_ALT = 6,
        
        HD_OUTPUT = 7,
        
        PRODUCT_REGISTRATION = 8,
        
        EXPIRED_A = 9,
        
        EXPIRED_B = 10,
        
        EXPIRED_C = 11,
        
        CONTINUE = 12,
        
        MPEG2 = 13,
        
        H264 = 14,
        
        PERSONALIZE = 15,
        
        BLOCKED_STYLE = 16,
        
        MPEG1 = 17,
        
        OUTPUT_COMPUTER = 18,
        
        OUTPUT_IPHONE = 19,
        
        SHARE = 20,
    }
}

#pragma warning restore 1591
