namespace Evvovik.Melretra.SidexisPlugin.Types.Acquisition
{
    /// <summary>
    /// A hash of the pixel data and the algorithm that computed it.
    /// </summary>
    public class HashInfo
    {
        public string Alg { get; set; }
        public string Hash { get; set; }
    }
}
