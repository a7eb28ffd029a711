namespace Evvovik.Melretra.SidexisPlugin.Types.Acquisition
{
    /// <summary>
    /// The lookup table transform that belongs to an image.
    /// </summary>
    public class LutInfo
    {
        public double Gamma { get; set; }
        public int MaximumGray { get; set; }
        public int MinimumGray { get; set; }
        public double Offset { get; set; }
        public double Slope { get; set; }
        public int TotalGrays { get; set; }
    }
}
