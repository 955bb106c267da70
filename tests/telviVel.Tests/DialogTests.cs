using Xunit;

namespace telviVel.Tests
{
    /// <summary>Rules of the dialogs that hold without PresentationFramework (see README).</summary>
    public class DialogTests
    {
        [Fact]
        public void UnknownMagicMomentBarIsTheNoActionValueOfTheVideoDialog()
        {
            // MVVideoDialog.UpdateVideoOverlay looks the bar type up at the play position
            // (GetCurLocHXInfo) only for a type whose value is -1; UNKNOWN is that type.
            Assert.Equal(-1, (int)Toolbox.MagicMomentBarType.UNKNOWN);
        }
    }
}
