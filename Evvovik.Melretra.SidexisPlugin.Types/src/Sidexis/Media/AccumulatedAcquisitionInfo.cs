using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using OrientationMarker = Evvovik.Api.AppServices.V6.Types.Media.OrientationMarker;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Media
{
    /// <summary>
    /// The acquisition information Sidexis keeps for a stored image, with the filter infos and the
    /// exposure in the plugin's types.
    /// </summary>
    public class AccumulatedAcquisitionInfo
    {
        public GeneralAcquisitionInfo GeneralAcquisitionInfo { get; set; }
        public OrientationMarker OrientationMarker { get; set; }
        public double? Rotation { get; set; }
        public ImageProcessingHints ImageProcessingHints { get; set; }
        public ExposureQuality ExposureQuality { get; set; }
    }
}
