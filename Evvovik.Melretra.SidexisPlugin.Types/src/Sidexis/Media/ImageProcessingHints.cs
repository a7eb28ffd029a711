/*
 * Display hints for an image: optional brightness and contrast, and the applied filters in the
 * plugin's own SidexisFilterInfo type.
 */
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Media
{
    public class ImageProcessingHints
    {
        public double? Brightness { get; set; }
        public double? Contrast { get; set; }
        public SidexisFilterInfo[] FilterInfos { get; set; }
    }
}
