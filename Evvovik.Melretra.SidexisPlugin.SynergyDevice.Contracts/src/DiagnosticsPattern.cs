namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts
{
    /// <summary>
    /// DTO class wrapper for the USB_MONITOR and SENSOR_MONITOR structure.
    /// </summary>
    public class DiagnosticsPattern
    {
        /// <summary>
        /// URL to XRD File of the pattern.
        /// </summary>
        public string PatternUrl;

        /// <summary>
        /// flag that tells if image has been verified.  This is a combination of various 
        /// system checks, and can be used as an OR to these flags.  Meaning if it is 1,
        /// we can assume the usb and sensor patterns have been verified.
        /// </summary>
        public bool IsPatternVerified;
    }
}
