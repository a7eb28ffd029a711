namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts
{
    /// <summary>
    /// This interface allows us to get the overall diagnostics health of the device.
    /// </summary>
    public interface IDiagnostics
    {
        /// <summary>
        /// Method to get the health of the Synergy device. 
        /// </summary>
        DiagnosticHealth GetDeviceHealth();

        /// <summary>
        /// Method to determine if USB hardware is setup correctly.
        /// </summary>
        bool PerformUsbPatternTest();

        /// <summary>
        /// Method to determine if Sensor hardware is setup correctly.
        /// </summary>
        bool PerformSensorPatternTest();
    }
}
