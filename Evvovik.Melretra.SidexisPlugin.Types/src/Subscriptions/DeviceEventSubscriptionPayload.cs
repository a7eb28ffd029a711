using Evvovik.Melretra.SidexisPlugin.Types.Devices;

namespace Evvovik.Melretra.SidexisPlugin.Types.Subscriptions
{
    /// <summary>
    /// A device event for subscribers: what happened (Action) and to which device.
    /// </summary>
    public class DeviceEventSubscriptionPayload
    {
        public string Action { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
    }
}
