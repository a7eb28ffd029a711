using System;

namespace Evvovik.Melretra.SidexisPlugin.USBHost.Contracts
{
    /// <summary>
    /// Tells of Synergy USB devices plugged in and out, and finds those already connected.
    /// </summary>
    public interface IDeviceNotifier
    {
        event EventHandler<DeviceBroadcastEventArgs> DeviceAdded;

        event EventHandler<DeviceBroadcastEventArgs> DeviceRemoved;

        void EnableNotifier(bool enable);

        /// <summary>
        /// Calls onDeviceFound with the path of each connected device.
        /// </summary>
        void ScanForConnectedDevices(Action<string> onDeviceFound);
    }
}
