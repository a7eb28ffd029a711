namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts
{
    /// <summary>
    /// This class is designed to return the diagnostic health of the Synergy.
    /// </summary>
    public class DiagnosticHealth
    {
        /// <summary>
        /// Values are distinct codes, not bit flags, so conditions cannot be combined into one
        /// value.
        /// </summary>
        public enum StateTypeEnum
        {
            Ok = 0x0,

            UsbLowVoltage = 0x1,

            SensorLowVoltage = 0x2,

            CorruptedSensorFirmware = 0x3,

            // Set by the device (Error, fault, info) and read by the controller (Error, UsbTestFailure,
            // SensorFailure); their codes are not in the tree.
            Error,

            UsbTestFailure,

            SensorFailure,

            fault,

            info
        }

        /// <summary>
        /// Error Conditions that can be represented by a KeyValuePair.
        /// </summary>
        public StateTypeEnum ErrorCondition;

        /// <summary>
        /// Device Status
        /// true: okay
        /// false: there are problems
        /// </summary>
        public bool IsHealthy;
    }
}
