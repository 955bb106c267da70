// Stand-in for the COM library mvLifeSaver (the update/callin client): only the constants the
// program names. MV_REVEAL_SHORTCUT values are server-URL types handed to the engine's GetServerURL.
namespace mvLifeSaver
{
    public static class CONST
    {
        public enum MVCALLIN_PERMISSION
        {
            MVCALLIN_PERMISSION_DISABLE = 0,
            MVCALLIN_PERMISSION_ENABLE_AUTO = 1,
            MVCALLIN_PERMISSION_ENABLE_MANUAL = 2,
        }

        public enum MV_REVEAL_SHORTCUT
        {
            MV_REVEAL_SHORTCUT_QUICKTOUR = 43,
        }
    }
}
