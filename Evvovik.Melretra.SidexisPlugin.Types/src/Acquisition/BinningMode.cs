namespace Evvovik.Melretra.SidexisPlugin.Types.Acquisition
{
    /// <summary>
    /// The numbers match the devices' own binning enums, which are cast to this one.
    /// </summary>
    public enum BinningMode
    {
        Unbinned = 0,
        Binned = 1
    }
}
