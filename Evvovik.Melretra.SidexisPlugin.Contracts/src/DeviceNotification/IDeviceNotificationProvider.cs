/*
 * Registers for arrival and removal notices that match an interface class GUID and a hardware id.
 * It raises DeviceAdded and DeviceRemoved, and IsRegistered reports the state.
 */
using System;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceNotification
{
    public interface IDeviceNotificationProvider
    {
        event EventHandler<DeviceEventArgs> DeviceAdded;
        event EventHandler<DeviceEventArgs> DeviceRemoved;
        bool RegisterDeviceNotification(Guid interfaceClassGuid, string hardwareId);
        void UnregisterDeviceNotification();
        bool IsRegistered { get; }
    }
}
