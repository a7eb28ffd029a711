namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceUpgrade
{
    /// <summary>
    /// Both values are strings, so they cannot be ordered numerically without parsing.
    /// </summary>
    public class DevicePackageInfo
    {
        /// <summary>
        /// CUID number or UID.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Version string.
        /// </summary>
        public string Version { get; set; }
    }
}
