/*
 * Bridges a device notification provider to the IDeviceNotifier events. EnableNotifier attaches
 * handlers to the provider's added and removed events and registers for the Melretra interface
 * guid and the Synergy hardware id. Each provider event is then raised again with its device
 * identifier as the path. ScanForConnectedDevices works apart from the provider: it lists
 * interface device paths through SetupApi and keeps those that contain the hardware id.
 */
using System;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceNotification;
using Evvovik.Melretra.SidexisPlugin.USBHost.Contracts;
using Evvovik.Melretra.SidexisPlugin.USBHost.Melretra;
using Evvovik.Melretra.SidexisPlugin.USBHost.NativeApi;

namespace Evvovik.Melretra.SidexisPlugin.USBHost
{
    /// <summary>
    /// Passes on the service's device notifications for the Synergy interface and hardware id, and lists the
    /// Synergy devices already connected.
    /// </summary>
    public class DeviceNotifier : IDeviceNotifier
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(DeviceNotifier));
        private readonly IDeviceNotificationProvider _deviceNotificationProvider;

        public event EventHandler<DeviceBroadcastEventArgs> DeviceAdded;
        public event EventHandler<DeviceBroadcastEventArgs> DeviceRemoved;

        public DeviceNotifier(IDeviceNotificationProvider deviceNotificationProvider)
        {
            _deviceNotificationProvider = deviceNotificationProvider;
        }

        public void EnableNotifier(bool enable)
        {
            // Detaching first means that calling again with true doesn't attach the handlers
            // twice. Removing a handler that was never added does nothing.
            _deviceNotificationProvider.DeviceAdded -= ProviderDeviceAdded;
            _deviceNotificationProvider.DeviceRemoved -= ProviderDeviceRemoved;
            if (enable)
            {
                _deviceNotificationProvider.DeviceAdded += ProviderDeviceAdded;
                _deviceNotificationProvider.DeviceRemoved += ProviderDeviceRemoved;
                _deviceNotificationProvider.RegisterDeviceNotification(MelretraTypes.MELRETRA_INTERFACE_GUID, MelretraTypes.SynergyHardwareId);
            }
            else
            {
                // The handlers were already detached above, so this only undoes the registration.
                _deviceNotificationProvider.UnregisterDeviceNotification();
            }
        }

        public void ScanForConnectedDevices(Action<string> onDeviceFound)
        {
            try
            {
                foreach (var devicePath in SetupApi.GetDevicePaths(MelretraTypes.MELRETRA_INTERFACE_GUID))
                {
                    // A path is kept when the hardware id appears anywhere in it, in any letter
                    // case.
                    if (devicePath.IndexOf(MelretraTypes.SynergyHardwareId, StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        onDeviceFound(devicePath);
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception, whether from SetupApi or from the callback, ends the scan here.
                // Paths already passed to onDeviceFound stay reported and the rest are skipped.
                Log.Error("Scanning for connected Synergy devices failed", e);
            }
        }

        private void ProviderDeviceAdded(object sender, DeviceEventArgs e)
        {
            // The provider's DeviceIdentifier is passed on unchanged as DevicePath. When nobody
            // subscribes, nothing is raised.
            DeviceAdded?.Invoke(this, new DeviceBroadcastEventArgs { DevicePath = e.DeviceIdentifier });
        }

        private void ProviderDeviceRemoved(object sender, DeviceEventArgs e)
        {
            DeviceRemoved?.Invoke(this, new DeviceBroadcastEventArgs { DevicePath = e.DeviceIdentifier });
        }
    }
}
