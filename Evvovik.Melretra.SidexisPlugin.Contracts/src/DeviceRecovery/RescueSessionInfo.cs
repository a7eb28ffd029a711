namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRecovery
{
    /// <summary>
    /// Describes where the recorded data of one rescue incident is stored and whether it is being
    /// sent again.
    /// </summary>
    public class RescueSessionInfo
    {
        /// <summary>
        /// Incidernt Guid: Could be a unique event ID, to clasify all the recorded data.
        /// </summary>
        public string SessionId { get; set; }

        /// <summary>
        /// JSON root directory: Place to store all recorded data.
        /// </summary>
        public string SessionPath { get; set; }

        /// <summary>
        /// Flag to indicate status of sendinf process.
        /// </summary>
        public bool IsResending { get; set; }
    }
}
