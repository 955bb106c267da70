/*
 * Holds one highlight bar's span as a start and end play location plus a bar type, where -1 at
 * both ends marks an empty bar; IsWithin tests a play location against that span with both ends
 * inclusive.
 */
using Toolbox;

namespace telviVel
{
    public class HXBar
    {
        #region Constructors

        public HXBar()
        {
            Reset();
        }

        #endregion
        #region Data Member

        public double startLoc;
        public double endLoc;
        public MagicMomentBarType hxType;

        #endregion
        #region Methods

        public void Reset()
        {
            // Both ends at -1 form the empty marker that IsWithin checks first, so a reset bar
            // never matches any location.
            startLoc = -1;
            endLoc = -1;
            hxType = MagicMomentBarType.Default;
        }

        public void Set(double start, double end, MagicMomentBarType type)
        {
            startLoc = start;
            endLoc = end;
            hxType = type;
        }

        public bool IsWithin(double dPlayLoc)
        {
            /// The condistion of (dPlayLoc == startLoc) would cause flickering of hxbar! 
            /// For the begining and ending of playing...
            if (startLoc == -1 && endLoc == -1 ||
                startLoc > dPlayLoc ||
                endLoc < dPlayLoc) 
            {

                return false;
            }

            // Example: start 2.0 and end 5.0 give true for 2.0 and 5.0, and false for 5.1.
            return true;
        }

        #endregion
    }
}
