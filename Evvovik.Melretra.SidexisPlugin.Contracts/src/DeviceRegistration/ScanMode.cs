namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration
{
    /// <summary>
    /// Used by DeviceRegistrationInfo.SupportedScanModes.
    /// </summary>
    public enum ScanMode
    {
        /// <summary>
        /// Wax Left, Wax Right, Occlusion View Left, Occlusion View Right
        /// </summary>
        Standard,
        /// <summary>
        /// Wax Top, Wax Bottom, Wax Cheek, Model
        /// </summary>
        Oem
    }
}
