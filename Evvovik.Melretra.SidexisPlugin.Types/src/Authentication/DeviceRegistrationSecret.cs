namespace Evvovik.Melretra.SidexisPlugin.Types.Authentication
{
    /// <summary>
    /// The device credentials together with the secret used when registering the device.
    /// </summary>
    public class DeviceRegistrationSecret
    {
        public DeviceRegistrationSecret(DeviceCredentials deviceCredentials, string secret)
        {
            DeviceCredentials = deviceCredentials;
            Secret = secret;
        }

        public DeviceCredentials DeviceCredentials { get; }
        public string Secret { get; }
    }
}
