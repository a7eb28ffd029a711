namespace Evvovik.Melretra.SidexisPlugin.Types.Acquisition
{
    /// <summary>
    /// The exposure of an image against its range; published as ExposureInfo.
    /// </summary>
    public class ExposureQuality
    {
        public int Min { get; set; }
        public int Max { get; set; }
        public double Low { get; set; }
        public double High { get; set; }
        public double Optimum { get; set; }
        public double Value { get; set; }
    }
}
