namespace Evvovik.Melretra.SidexisPlugin.Types.Authentication
{
    /// <summary>
    /// Identifies the device that registers with the imaging host.
    /// </summary>
    public class DeviceCredentials
    {
        public string DeviceRegistrationName { get; set; }
        public string DeviceModel { get; set; }
        public string DeviceSerialNo { get; set; }
    }
}
