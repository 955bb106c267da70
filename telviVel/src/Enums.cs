namespace telviVel
{
    using mvAppSDKLib;

    // Ids handed to the engine (MVRTL/MVCoordinator). Where the same feature, edition or setting
    // is also named by an mvAppSDKLib or telviVel enum, the value is taken from that enum, so one
    // check cannot pass where another blocks.

    /// <summary>Engine access (preview) type.</summary>
    public enum API_TYPE : int
    {
        ACCESS_MAIN = 0,
        ACCESS_SRC_VID = 1,
        ACCESS_SRC_MUS = 2,
        ACCESS_HX = 3,
        ACCESS_TITLE = 4,
        ACCESS_CREDITS = 5,
        ACCESS_TWEAK = 6,
        ACCESS_VO = 7,
    }

    /// <summary>What sets the length of the movie.</summary>
    public enum DURATION_TYPE : int
    {
        DURATION_MUSIC = 0,
        DURATION_PICTURES_VIDEOS = 1,
        DURATION_USER = 2,
    }

    /// <summary>Engine error codes (MVRTL.GetLastError and the error events).</summary>
    public enum MV_COORD_ERR : int
    {
        ERR_ALL_MEDIA_ANALYSED = 1,
        ERR_LTD_TOO_MANY_FILES = 2,
        ERR_TGT_NO_RESOURCES = 3,
        ERR_TC_BGIMG_MISSING = 4,
        ERR_WATERMARK_IMAGE_MISSING = 5,
        ERR_VO_MISSING = 6,
        ERR_TBX_MEDIA_UNSUPP_AC3 = 7,
        ERR_TBX_MEDIA_UNSUPP_HD = 8,
        ERR_TBX_MEDIA_UNSUPP_MP2 = 9,
        ERR_TBX_MEDIA_UNSUPP_QT = 10,
        ERR_TBX_MEDIA_UNSUPP_H264 = 11,
        ERR_TBX_MEDIA_UNSUPP_MP1 = 12,
        ME_DRM_NOT_SUPPORTED = 13,
    }

    /// <summary>Preview state of the video dialog.</summary>
    public enum PREVIEW_STATE : int
    {
        STOPPED = 0,
        PLAYING = 1,
        PAUSED = 2,
    }

    /// <summary>Export add-on ids as the engine reports them (GetExportAddonId).</summary>
    public enum AddOnId : uint
    {
        APPLE = 1u << 18,
        COMPUTER = 1u << 21,
        SHWUP = 1u << 25,
        YOUTUBE = 1u << 26,
        FACEBOOK = 1u << 27,
    }

    /// <summary>Page ids for MVRTL.OpenServerURL.</summary>
    public enum MVHTMLTYPE : int
    {
        TO_COMPARE_EDITIONS_LINK = 40,
    }

    /// <summary>Page ids for MVRTL.OpenServerURL.</summary>
    public enum ServerURL : int
    {
        NEW_STYLES = 41,
        NEW_STYLE_GROUPS = 42,
        REGISTRATION = 44,
    }

    /// <summary>Download editions, FOR_WHOM bits for MVRTL.IsForWhom.</summary>
    public static class MVNET_DOWNLOAD
    {
        public const uint MVNET_ID_20 = 1u << 7;
        public const uint MVNET_ID_LITE = 1u << 8;
        public const uint MVNET_ID_PK = 1u << 9;
        public const uint MVNET_ID_PK1 = 1u << 10;
        public const uint MVNET_ID_PK2 = 1u << 11;
        public const uint MVNET_ID_NB = 1u << 12;
    }

    /// <summary>Which audio mix MVRTL.GetAudioMix reads (its isDefault argument).</summary>
    public enum MVSTYLE_MIX : int
    {
        MIX_BASIC = 0,
        MIX_STYLE_DEFAULT = 1,
    }

    /// <summary>Editions for MVRTL.IsForWhom.</summary>
    public enum APP_REG_APPLICATION : int
    {
        WITH_TS_CONTROL_MAX_DUR = 1 << 13,
    }

    public enum DEV_OPTIONS_FOR_WHOM : int
    {
        TALMEDOR_For_CALTADOR = (int)(FOR_WHOM.IS_HP_CUPER_BASIC | FOR_WHOM.IS_EVAL_BASIC),
    }

    public static class MvFamily
    {
        public enum FAMILY_TYPE : int
        {
            PERSONALIZE = (int)(FOR_WHOM.IS_HP_CUPER_BASIC | FOR_WHOM.IS_EVAL_BASIC),
        }
    }

    /// <summary>Families for MVRTL.IsForFamily.</summary>
    public enum ENGINE_TYPE : int
    {
        ENGINE_TYPE_FAMILY_BASIC = (int)FAMILY_TYPE.REVEAL_BASIC,
    }

    public enum APP_REG_APP_FAMILY : int
    {
        WITH_RENDER_HQ = (int)FAMILY_TYPE.REVEAL_BASIC,
    }

    public enum DEV_OPTIONS_FAMILY_FOR_CLIENT : int
    {
        TALMEDOR_FAMILY_OF_CHANNEL = (int)FAMILY_TYPE.REVEAL_BASIC,
    }

    /// <summary>Feature ids for MVRTL.IsLimited.</summary>
    public enum LIMIT_TYPE : int
    {
        LIMIT_TEXT_CUSTOMIZE = (int)FEATURE_LIMIT.FEATURE_CAPTION,
        LIMIT_MAGIC_SPOT = 8,       // a feature of its own: no FEATURE_LIMIT member has 8
    }

    public static class PackageManager
    {
        public enum FEATURE : int
        {
            FONT = (int)FEATURE_LIMIT.BLOCK_VIDEOCAPTION,
            MagicMoment = (int)FEATURE_LIMIT.BLOCK_MAGICMOMENTS,
        }
    }

    /// <summary>Bits of MVRTL.UnsupportedFmt.</summary>
    public enum UNSUPPORTED_FMT : uint
    {
        VIDEO_QT = (uint)MEDIA_FORMAT.UNSPT_EXPORT_QT,
    }

    /// <summary>Title or credits, as MVRTL's preview and text-settings calls take it.</summary>
    public enum TC_PAGEID : int
    {
        TC_PAGE_TITLE = (int)PLAY_TITLE_TYPE.PLAY_TITLE_CREDIT_TYPE_TITLE_ONLY,
    }

    public enum PREVIEW_TC_TYPE : int
    {
        PREVIEW_TC_TYPE_TITLE = (int)PLAY_TITLE_TYPE.PLAY_TITLE_CREDIT_TYPE_TITLE_ONLY,
        PREVIEW_TC_TYPE_CREDITS = (int)TEXTEFFECTS_TYPE.TYPE_CREDITROLL,
    }

    public enum SDK_TXT_MODE_TYPE_VAL : int
    {
        SDK_TXT_MODE_TITLE = (int)PLAY_TITLE_TYPE.PLAY_TITLE_CREDIT_TYPE_TITLE_ONLY,
        SDK_TXT_MODE_CREDITS = (int)TEXTEFFECTS_TYPE.TYPE_CREDITROLL,
    }

    /// <summary>Title/credits background type (the same numbers as TEXTEFFECTS_BGTYPE).</summary>
    public enum TC_BG_TYPE : int
    {
        TC_BG_DEFAULT = (int)TEXTEFFECTS_BGTYPE.TEXTEFFECTSBGTYPE_FOLLOWSTYLE,
        TC_BG_COLOR = (int)TEXTEFFECTS_BGTYPE.TEXTEFFECTSBGTYPE_COLOR,
        TC_BG_IMAGE = (int)TEXTEFFECTS_BGTYPE.TEXTEFFECTSBGTYPE_IMAGE,
    }

    public enum MVPERSONAL_TEXT_BG : int
    {
        MVPERSONAL_TEXT_BG_COLOR = (int)TC_BG_TYPE.TC_BG_COLOR,
    }

    public enum TC_FONT_TYPE : int
    {
        TC_FONT_DEFAULT = 0,
        TC_FONT_USER = 1,
    }

    /// <summary>Audio resource for MVRTL.SetAudioMix (0 = none).</summary>
    public enum SDK_AUDIO_RESOURCE : uint
    {
        SDK_AUDIO_VO = 1,
    }

    public enum NOREPEAT_OR_DROP_PIC : int
    {
        NOREPEAT_OR_DROP_PIC_DROP = 1,
    }

    public enum TRUE_FALSE_VAL : int
    {
        True = 1,
    }
}
