namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts
{
    /// <summary>
    ///     This event argument class allows us to communicate which <see cref="ISynergyDevice" /> instance is being used
    ///     in both <see cref="Evvovik.Melretra.USBHost.Melretra.DeviceMonitor.DeviceArrival" />
    ///     and <see cref="Evvovik.Melretra.USBHost.Melretra.DeviceMonitor.DeviceRemoval" /> events.
    /// </summary>
    public class SynergyDeviceEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        public SynergyDeviceEventArgs()
        {
        }

        /// <summary>
        /// Not set by the constructor; it stays null until a caller assigns it, so handlers should
        /// expect null.
        /// </summary>
        public ISynergyDevice Device { get; set; }
    }
}
