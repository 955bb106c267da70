/*
 * Enumerates int-valued configuration kinds, numbered zero through four.
 */
namespace telviVel
{
    public enum HP_CONFIG_TYPE : int
    {
        /// <summary>
        /// Zero, so this is also the value of an unset field.
        /// </summary>
        IS_ANY_HP = 0,
        IS_PREMIUM = 1,
        IS_BASIC = 2,
        IS_HOUSTON = 3,
        /// <summary>
        /// Has no explicit value, so it takes 4, one past IS_HOUSTON.
        /// </summary>
        IS_CUPERTINO,
    }

}
