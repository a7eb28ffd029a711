using System;

namespace Evvovik.Melretra.SidexisPlugin.USBHost.Contracts
{
    /// <summary>
    /// The path of the device that was added or removed.
    /// </summary>
    public class DeviceBroadcastEventArgs : EventArgs
    {
        public string DevicePath { get; set; }
    }
}
