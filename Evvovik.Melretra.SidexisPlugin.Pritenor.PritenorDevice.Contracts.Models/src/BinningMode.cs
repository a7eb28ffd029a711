namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    /// <summary>
    /// The binning of the sensor's parameters (PritenorParamInfo.BinnedMode); written by name.
    /// </summary>
    public enum BinningMode
    {
        Unbinned = 0,
        Binned = 1,
    }
}
