/*
 * Mutable x, y and z offsets of a spline, used by CurvedSliceMediaFrameSnapshot; values are stored
 * without checks.
 */
namespace Evvovik.Api.Common.V2.MediaFrame.Splines
{
    public class SplinePosition
    {
        public SplinePosition(double xOffset, double yOffset, double zOffset)
        {
            XOffset = xOffset;
            YOffset = yOffset;
            ZOffset = zOffset;
        }

        public double XOffset { get; set; }

        public double YOffset { get; set; }

        public double ZOffset { get; set; }
    }
}
