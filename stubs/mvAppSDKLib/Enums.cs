// Stand-in for the enums of the COM library mvAppSDKLib (the video engine), with the members the
// program names. A feature named by several enums keeps one number (see FEATURE_LIMIT).
namespace mvAppSDKLib
{
    public enum API_VIDEO_CAPTION_ALIGN { ALIGN_LEFT = 1, ALIGN_BOTTOM = 8 }

    public enum AddOnFlag { ADDON_FLAG_OPTIONAL = 1, ADDON_FLAG_ALWAYSOK = 2 }

    /// <summary>
    /// Feature ids handed to IsLimited. 0 is the media count. Magic moments and the video caption
    /// are named here twice, and by telviVel's PackageManager.FEATURE and LIMIT_TYPE too: each
    /// feature keeps one number.
    /// </summary>
    public enum FEATURE_LIMIT
    {
        FEATURE_LIMIT_TITLE = 1,
        FEATURE_LIMIT_CREDITS = 2,
        FEATURE_LIMIT_WATERMARK = 3,
        FEATURE_LIMIT_VOICEOVER = 4,
        FEATURE_LIMIT_EDIT_VIDEO = 5,
        BLOCK_MAGICMOMENTS = FEATURE_LIMIT_EDIT_VIDEO,
        BLOCK_VIDEOCAPTION = 6,
        FEATURE_CAPTION = 7,
        EXPORT_COMPUTER_OUTPUT = 9,
        EXPORT_DVD_OUTPUT = 10,
        EXPORT_HD_OUTPUT = 11,
        EXPORT_MOBILE_OUTPUT = 12,
        EXPORT_IPOD_OUTPUT = 13,
        EXPORT_PSP_OUTPUT = 14,
        EXPORT_SHENTON_OUTPUT = 15,
        EXPORT_ADVANCED_OUTPUT = 16,
    }

    public enum IMAGE_CAPTION_FLAGS { IMG_CAP_FLAG_UPDATE_METADATA = 1 }

    public enum LICENSE_TYPE { NOT_PURCHASED = 0, TRIAL_PURCHASED = 1 }

    /// <summary>
    /// Bits of the unsupported-format mask.
    /// </summary>
    public enum MEDIA_FORMAT
    {
        UNSPT_EXPORT_HD_FMT = 1,
        UNSPT_EXPORT_DOLBY_AUDIO = 2,
        UNSPT_EXPORT_HD_MPEG = 4,
        UNSPT_EXPORT_AVCHD = 8,
        UNSPT_NOT_SUPPORTED_IPOD = 16,
        UNSPT_EXPORT_QT = 32,
    }

    public enum MISSING_FILE_TYPE { MFT_IMAGE, MFT_VIDEO, MFT_MUSIC, MFT_TITLE_BG, MFT_CREDITS_BG, MFT_WATERMARK }

    /// <summary>
    /// Edition bits, as telviVel.FOR_WHOM: all HP editions, eTail, eval.
    /// </summary>
    public enum MV_EMBED_FOR_WHOM { MV_FOR_HP = 15, MV_FOR_STD = 16, MV_PAYHER = 32 }

    public enum MV_SERVER_URL { MV_UPGRADE_URL = 1 }

    /// <summary>
    /// Credits are text 0, the title text 1.
    /// </summary>
    public enum PLAY_TITLE_TYPE { PLAY_TITLE_CREDIT_TYPE_TITLE_ONLY = 1 }

    public enum PREVIEW_STATUS_TYPE { PREVIEW_INVALID = 0, PREVIEW_END = 1, PREVIEW_STOPPED = 2, PREVIEW_PLAYING = 3, PREVIEW_PAUSED = 4 }

    /// <summary>
    /// EnterKey error codes; 0 is no error.
    /// </summary>
    public enum ProdKeyRes
    {
        INVALID_KEY = 1,
        INVALID_PRODUCT = 2,
        INVALID_TRIAL_KEY = 3,
        FIRST_TRIAL_KEY_AGAIN = 4,
        SECOND_TRIAL_KEY_AGAIN = 5,
        FIRST_TRIAL_AFTER_SECOND_TRIAL = 6,
        SECOND_TRIAL_BEFORE_FIRST_TRIAL = 7,
        EXCEED_ACTIVATION = 8,
        INVALID_ACTIVATION_KEY = 9,
        FROM_NJR = 10,
        ACTIVATION_REMINDER = 11,
        UNKNOW_ERROR_H = 0x7FFF,
        UNKNOW_ERROR_NEG = -1,
    }

    public enum SRC_WARNING_TYPE { SRC_TYPE_NO_WARN_S = 0, SRC_TYPE_WARN_NEWER_VERSION = 1 }

    /// <summary>
    /// Kinds of last-used folder. PROJECT is the folder of pictures and videos, STORAGE_TYPE_PROJ
    /// that of project files.
    /// </summary>
    public enum STORAGE_TYPE { PROJECT, MUSIC, STORAGE_TYPE_PROJ, STORAGE_TITLE_BGIMAGE, STORAGE_CREDITS_BGIMAGE, ST_WATERMARK, ST_IMPORT_ADDON, TALMEDOR_OUTPUT }

    public enum TARGET_TYPE { TARGET_TYPE_NONE, TARGET_TYPE_SMART_CROP, TARGET_TYPE_PERSON_DETECT, TARGET_TYPE_USER }

    public enum TC_TXTEFFECTS_TYPE { TXTEFFECTS_USE_DEFAULT, TXTEFFECTS_BASIC, TXTEFFECTS_FADEINOUT, TXTEFFECTS_ZOOMINOUT, TXTEFFECTS_TYPEWRITER, TXTEFFECTS_ROLLING }

    public enum TEXTEFFECTS_BGTYPE { TEXTEFFECTSBGTYPE_FOLLOWSTYLE, TEXTEFFECTSBGTYPE_COLOR, TEXTEFFECTSBGTYPE_IMAGE }

    public enum TEXTEFFECTS_TYPE { TYPE_CREDITROLL = 0 }

    public enum TXTEFFECTS_ADDON { TXTEFFECTS_STATIC, TXTEFFECTS_FADEINOUT, TXTEFFECTS_TICKERTAPE }

    public enum WINDOW_LAST_STATE { WINDOW_LAST_NORMAL, WINDOW_LAST_MINIMIZED, WINDOW_LAST_MAXIMIZED }
}
