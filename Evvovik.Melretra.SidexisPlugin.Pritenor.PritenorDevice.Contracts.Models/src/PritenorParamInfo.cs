namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    /// <summary>
    /// The sensor parameters the device service reads and writes as XML (ReadParameters /
    /// WriteParameters); only the binning is used here.
    /// </summary>
    public class PritenorParamInfo
    {
        public BinningMode BinnedMode { get; set; }
    }
}
