/*
 * The dial's scale. The knob turns a full circle over a range centred on DefaultValue whose half is
 * the larger of DefaultValue's distances to Maximum and to Minimum (the range CircleSegment checks
 * before asking for an angle). DefaultValue sits at half a turn (180°), the low end of that range
 * at 0° and the high end at 360°. The shown percentage counts the same half range as 100, so
 * DefaultValue shows 0 and the ends show -100 and 100. Example: Minimum 0, Maximum 100 and
 * DefaultValue 20 give a half range of 80, so Value 60 is 50 % and 270°, and Value 0 is -25 %
 * and 135°. An empty half range divides by zero; the callers check for it or reject the
 * non-finite result.
 */
using System;

namespace VelnoLin.Fundamentals.UI.Controls.PotiButton
{
    public static class PotiButtonCalculationHelper
    {
        /// <summary>
        /// The percentage of the half range by which value lies above DefaultValue.
        /// </summary>
        public static double CalculateDisplayValue(double maximum, double defaultValue, double minimum, double value)
        {
            return (value - defaultValue) * 100 / HalfRange(maximum, defaultValue, minimum);
        }

        /// <summary>
        /// The value shown as the given percentage; the inverse of CalculateDisplayValue.
        /// </summary>
        public static double CalculateFromDisplayValue(double maximum, double defaultValue, double minimum, double displayValue)
        {
            return defaultValue + displayValue * HalfRange(maximum, defaultValue, minimum) / 100;
        }

        /// <summary>
        /// The sweep in degrees, clockwise from the start position, that shows value.
        /// </summary>
        public static double CalculateAngele(double maximum, double defaultValue, double minimum, double value)
        {
            return 180 + (value - defaultValue) * 180 / HalfRange(maximum, defaultValue, minimum);
        }

        /// <summary>
        /// The value at the given angle; the inverse of CalculateAngele. It is not clamped to
        /// Minimum and Maximum.
        /// </summary>
        public static double CalculateValue(double maximum, double defaultValue, double minimum, double angle)
        {
            return defaultValue + (angle - 180) * HalfRange(maximum, defaultValue, minimum) / 180;
        }

        private static double HalfRange(double maximum, double defaultValue, double minimum)
        {
            return Math.Max(maximum - defaultValue, defaultValue - minimum);
        }
    }
}
