namespace Evvovik.Melretra.SidexisPlugin.Velocity.Contracts
{
    /// <summary>
    /// The diagnostics of a Velocity device: each returns whether the part it tests works.
    /// </summary>
    public interface IVelocityDiagnostics
    {
        /// <summary>
        /// Checks the sensor's test patterns and that its calibration data can be read.
        /// </summary>
        bool TestSensor();

        /// <summary>
        /// Checks the test patterns of the USB interface's loop test.
        /// </summary>
        bool TestUsbInterface();
    }
}
