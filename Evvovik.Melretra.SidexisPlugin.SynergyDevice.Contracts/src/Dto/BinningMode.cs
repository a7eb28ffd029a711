namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.Dto
{
    /// <summary>
    /// Status flag values for rows and columns selections.
    /// </summary>
    public enum BinningMode
    {
        /// <summary>
        /// Defines a constant for unbinned state.
        /// </summary>
        Unbinned,

        /// <summary>
        /// Defines a constant for binned state.
        /// </summary>
        Binned,
    }
}
