/*
 * Holds the gray range plus gamma, slope and offset that OmegaFilterInfo carries as its LUT
 * settings.
 */
namespace Evvovik.Filters.Omega.V1.Types;

public class LutTransformInfo
{
    public int TotalGrays { get; set; }

    public int MinimumGray { get; set; }

    public int MaximumGray { get; set; }

    public double Gamma { get; set; }

    public double Slope { get; set; }

    public double Offset { get; set; }
}
