namespace Evvovik.Melretra.SidexisPlugin.Types.Acquisition
{
    /// <summary>
    /// The X-ray dose data of an exposure, where the device reports it.
    /// </summary>
    public class DoseInfo
    {
        public double? DoseAreaProduct { get; set; }
        public double? XRayTubeVoltage { get; set; }
        public int? XRayTubeCurrent { get; set; }
        public int? ExposureTime { get; set; }
    }
}
