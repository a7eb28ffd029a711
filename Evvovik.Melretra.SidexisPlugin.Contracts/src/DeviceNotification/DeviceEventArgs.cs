/*
 * Payload for device added and removed notifications: one identifier string.
 */
namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceNotification
{
    public class DeviceEventArgs
    {
        public string DeviceIdentifier { get; set; }   
    }
}
