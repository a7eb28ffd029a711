/*
 * Checks the knob's mappings, called as (Maximum, DefaultValue, Minimum, input): the default sits
 * at half a turn, and the side of the range farther from it spans half a turn and 100 %.
 */
using VelnoLin.Fundamentals.UI.Controls.PotiButton;
using Xunit;

namespace SensorPlugin.Tests.Controls
{
    public class PotiButtonCalculationHelperTests
    {
        // Minimum 0, Maximum 100, DefaultValue 20: the larger side (80) is half a turn and 100 %.

        [Fact]
        public void Angle_PutsDefaultAtHalfTurnAndMapsBack()
        {
            Assert.Equal(180, PotiButtonCalculationHelper.CalculateAngele(100, 20, 0, 20), 9);
            // 60 is 40 above the default, half of the 80 side, so 180 + 90 = 270; 0 is 20 below,
            // so 180 − 45 = 135.
            Assert.Equal(270, PotiButtonCalculationHelper.CalculateAngele(100, 20, 0, 60), 9);
            Assert.Equal(135, PotiButtonCalculationHelper.CalculateAngele(100, 20, 0, 0), 9);
            Assert.Equal(60, PotiButtonCalculationHelper.CalculateValue(100, 20, 0, 270), 9);
        }

        [Fact]
        public void Percentage_IsRelativeToDefaultAndMapsBack()
        {
            // (60 − 20) / 80 × 100 = 50 and (0 − 20) / 80 × 100 = −25; reading 50 back gives 20 +
            // 40 = 60.
            Assert.Equal(50, PotiButtonCalculationHelper.CalculateDisplayValue(100, 20, 0, 60), 9);
            Assert.Equal(-25, PotiButtonCalculationHelper.CalculateDisplayValue(100, 20, 0, 0), 9);
            Assert.Equal(60, PotiButtonCalculationHelper.CalculateFromDisplayValue(100, 20, 0, 50), 9);
        }

        [Fact]
        public void HalfRange_IsTakenFromTheLongerSideBelowDefault()
        {
            // Minimum 0, Maximum 30, DefaultValue 20: the side below (20) is the longer one.
            Assert.Equal(360, PotiButtonCalculationHelper.CalculateAngele(30, 20, 0, 40), 9);
            // (0 − 20) / 20 × 100 = −100; the 360 expected for 40, above Maximum 30, shows that an
            // input outside the range is mapped, not clamped.
            Assert.Equal(-100, PotiButtonCalculationHelper.CalculateDisplayValue(30, 20, 0, 0), 9);
        }
    }
}
