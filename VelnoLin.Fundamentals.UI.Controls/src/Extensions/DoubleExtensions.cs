using System;

namespace VelnoLin.Fundamentals.UI.Controls.Extensions
{
    public static class DoubleExtensions
    {
        /// <summary>
        /// True when the two values differ by less than 0.000001, the tolerance the dial uses for
        /// an empty range.
        /// </summary>
        public static bool AlmostEqual(this double value, double other)
        {
            return Math.Abs(value - other) < 0.000001;
        }
    }
}
