/*
 * Declares the registry of devices. Devices are created from a type, an identifier and a
 * DeviceFactory. They are listed, found by id or type, and removed by id. Additions, removals and
 * changes are announced through three events and to client subscriptions.
 */
using System;
using System.Collections.Generic;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using Evvovik.Melretra.SidexisPlugin.Types.Subscriptions;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement
{
    /// <summary>
    /// Other covers any change that is not a sensor being added or removed or a status change.
    /// </summary>
    public enum DeviceModification
    {
        SensorAdded,
        SensorRemoved,
        StatusChanged,
        Other
    }

    public delegate void DeviceAdded(IDevice device);
    /// <summary>
    /// Only the changed event carries a DeviceModification; the added and removed events pass the
    /// device alone.
    /// </summary>
    public delegate void DeviceChanged(IDevice device, DeviceModification deviceModification);
    public delegate void DeviceRemoved(IDevice device);

    public interface IDeviceManager : IDisposable
    {
        event DeviceAdded OnDeviceAdded;
        event DeviceRemoved OnDeviceRemoved;
        event DeviceChanged OnDeviceChanged;

        IEnumerable<IDevice> GetDevices();
        IEnumerable<IDevice> GetDevicesByType(string deviceType);

        IDevice GetDevice(string id);

        IDevice CreateAndAddDevice(string deviceType, string deviceIdentifier, DeviceFactory deviceFactory);
        IDevice RemoveDevice(string deviceId);
        IDevice SendDeviceChangedNotification(string deviceId, DeviceModification deviceModification);
        string CreateDeviceId(string deviceType, string deviceIdentifier);

        void SubscribeToDeviceEvents(ClientSubscription<DeviceEventSubscriptionPayload> client);
        void UnsubscribeFromDeviceEvents(ClientSubscription<DeviceEventSubscriptionPayload> client);
    }
}
