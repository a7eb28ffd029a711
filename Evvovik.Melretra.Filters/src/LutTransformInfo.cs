/*
 * Plain data for a gray-level range plus gamma, slope and offset, carried as the LutTransform
 * property of both filter info classes.
 */
namespace Evvovik.Melretra.Filters
{
    public class LutTransformInfo
    {
        public int TotalGrays { get; set; }

        public int MinimumGray { get; set; }

        public int MaximumGray { get; set; }

        public double Gamma { get; set; }

        public double Slope { get; set; }

        public double Offset { get; set; }
    }
}
