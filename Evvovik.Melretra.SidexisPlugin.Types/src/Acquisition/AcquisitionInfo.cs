namespace Evvovik.Melretra.SidexisPlugin.Types.Acquisition
{
    /// <summary>
    /// Acquisition settings of a session or of one image. Binning is null when it is not known.
    /// </summary>
    public class AcquisitionInfo
    {
        public bool Enable { get; set; }
        public int? Rotation { get; set; }
        public BinningMode? Binning { get; set; }
        public bool ApplyLut { get; set; }
        public string Context { get; set; }
    }
}
