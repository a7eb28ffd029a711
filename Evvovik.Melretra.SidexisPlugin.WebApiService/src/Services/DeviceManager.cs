/*
 * Keeps a lock-guarded list of devices and a concurrent dictionary of subscribed clients, each
 * paired with its own heartbeat monitor. A device enters through CreateAndAddDevice, which derives
 * a repeatable ID from the machine name, type and identifier, asks the caller's factory to build
 * the device and adds it. It then raises the added event and pushes an "added" payload to every
 * client on a background task. RemoveDevice and SendDeviceChangedNotification first look the
 * device up by ID, then notify in the same way. Any client whose push fails is unsubscribed.
 * Disposal unsubscribes every client, disposes the devices and unregisters from the registrar.
 */
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration;
using Evvovik.Melretra.SidexisPlugin.Types.Subscriptions;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using log4net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
    /// <summary>
    /// Device Manager implementation
    /// </summary>
    public class DeviceManager : IDeviceManager, IDisposable
    {

        private static readonly ILog Log = LogManager.GetLogger(typeof(DeviceManager));
        /// <summary>
        /// Used only during disposal, where UnregisterDevice is called once.
        /// </summary>
        private readonly IDeviceRegistrar _deviceRegistrar;
        /// <summary>
        /// Set after the first Dispose, so later calls do nothing.
        /// </summary>
        private bool _disposed;
   
        /// <summary>
        /// List of connected Client Subscriptions with their heartbeat monitors
        /// </summary>
        private readonly ConcurrentDictionary<ClientSubscription<DeviceEventSubscriptionPayload>, ClientHeartbeatMonitor<DeviceEventSubscriptionPayload>> _connectedClients = new ConcurrentDictionary<ClientSubscription<DeviceEventSubscriptionPayload>, ClientHeartbeatMonitor<DeviceEventSubscriptionPayload>>();

        /// <summary>
        /// List of Devices currently managed by the Device Manager
        /// </summary>
        private readonly List<IDevice> _devices = new List<IDevice>();

        /// <summary>
        /// Lock object for thread safety when manipulating the Devices list
        /// </summary>
        private readonly object _lockDeviceList = new object();

        /// <summary>
        /// Event called when a DeviceAdded notification is sent 
        /// </summary>
        public event DeviceAdded OnDeviceAdded = _ => { };

        /// <summary>
        /// Event called when a DeviceChanged notification is sent
        /// </summary>
        public event DeviceChanged OnDeviceChanged = (_, __) => { };

        /// <summary>
        /// Event called when a DeviceRemoved notification is sent
        /// </summary>
        public event DeviceRemoved OnDeviceRemoved = _ => { };

        /// <summary>
        /// Device Manager implementation
        /// </summary>
        public DeviceManager(IDeviceRegistrar deviceRegistrar)
        {
            _deviceRegistrar = deviceRegistrar;                   
        }

        public void Dispose()
        {
            Dispose(true);
            // Cleanup has already run, so the finalizer is not needed.
            GC.SuppressFinalize(this);
        }

        ~DeviceManager()
        {
            // Passes false, so clients and devices are left untouched and the object is only
            // marked disposed.
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing)
                {
                    // Takes a snapshot first, because UnsubscribeFromDeviceEvents removes entries
                    // from this same dictionary while the loop runs.
                    _connectedClients.ToList().ForEach(pair =>
                    {
                        UnsubscribeFromDeviceEvents(pair.Key);
                    });
                    // Empties whatever is still in the dictionary after the snapshot's entries
                    // have been removed.
                    _connectedClients.Clear();

                    lock (_lockDeviceList)
                    {
                        _devices.ForEach(d =>
                        {
                            // Only devices that implement IDisposable are disposed. An exception
                            // from one device is logged and does not stop the rest.
                            if (d is IDisposable)
                            {
                                try
                                {
                                    ((IDisposable) d).Dispose();
                                }
                                catch (Exception e)
                                {
                                    Log.Error($"Exception occurred disposing device {d?.DeviceId}", e);
                                }
                            }
                        });
                        // Called once, whatever the number of devices, while the list lock is
                        // still held.
                        _deviceRegistrar.UnregisterDevice();
                    }
                }
                _disposed = true;
            }
        }

        #region IDeviceManager implementation

        /// <summary>
        /// Returns a list of the current available Devices
        /// </summary>
        public IEnumerable<IDevice> GetDevices()
        {
            lock (_lockDeviceList)
            {
                // Copies the list under the lock and wraps the copy, so later adds and removes
                // do not affect a caller that enumerates it.
                return _devices.ToList().AsReadOnly();
            }
        }

        /// <summary>
        /// Returns a list of the current available Devices by type
        /// </summary>
        public IEnumerable<IDevice> GetDevicesByType(string deviceType)
        {
            lock (_lockDeviceList)
            {
                // The filter is evaluated into a copy while the lock is held, so the result does
                // not depend on the live list.
                return _devices.Where(d => d.DeviceType == deviceType).ToList();
            }
        }

        /// <summary>
        /// Returns the device with a matching Id or null if not found
        /// </summary>
        public IDevice GetDevice(string id)
        {
            lock (_lockDeviceList)
            {
                // Compares strings exactly. Returns null when no device matches. If two entries
                // share an ID, the earlier one is returned.
                return _devices.FirstOrDefault(device => id == device.DeviceId);
            }
        }

        /// <summary>
        /// Creates a device with the specified type and identifier
        /// </summary>
        public IDevice CreateAndAddDevice(string deviceType, string deviceIdentifier, DeviceFactory deviceFactory)
        {
            Log.Info($"Adding new device for Type: {deviceType} and Identifier: {deviceIdentifier}");

            // The same type and identifier on the same machine always give the same ID. Nothing
            // checks whether a device with this ID is already in the list, so adding twice stores
            // two entries.
            string deviceId = CreateDeviceId(deviceType, deviceIdentifier);

            // The factory receives the derived ID and is expected to give it to the device it
            // builds.
            IDevice device = deviceFactory.Invoke(deviceId);
            // should not occur
            if (device == null)
            {
                Log.Error($"Unable to create device using device factory with id {deviceId}");
                return null;
            }

            lock (_lockDeviceList)
            {
                Log.Info("Creating device with Id: " + deviceId);
                _devices.Add(device);
            }
#pragma warning disable 4014
            Task.Factory.StartNew(() =>
            {
                OnDeviceAdded(device);
                SendDeviceEvent(new DeviceEventSubscriptionPayload
                {
                    Action = "added",
                    DeviceInfo = device.GetDeviceInfo()
                });
            });
#pragma warning restore 4014
            return device;
        }

        /// <summary>
        /// Removes the device with matching id from the Devices list
        /// </summary>
        public IDevice RemoveDevice(string deviceId)
        {
            Log.Info("Removing device " + deviceId + " from list");
            // A missing ID returns null from the lookup, is logged as an error and is returned to
            // the caller.
            var device = GetDevice(deviceId);
            if (device != null)
            {
                lock (_lockDeviceList)
                {
                    // Removes by instance, so only the entry found above goes, even if others
                    // share its ID.
                    _devices.Remove(device);
                }
#pragma warning disable 4014
                // Same fire-and-forget pattern as adding. The device is already out of the list
                // when the handlers run.
                Task.Factory.StartNew(() =>
                {
                    OnDeviceRemoved(device);
                    SendDeviceEvent(new DeviceEventSubscriptionPayload
                    {
                        Action = "removed",
                        DeviceInfo = device.GetDeviceInfo()
                    });
                });
#pragma warning restore 4014
            }
            else
            {
                Log.Error("Error trying to remove device - " + deviceId + " not found");
            }

            return device;
        }
        /// <summary>
        /// Unlike add and remove, the handlers and client pushes here run on the caller's thread.
        /// The method returns only after every client has been tried.
        /// </summary>
        public IDevice SendDeviceChangedNotification(string deviceId, DeviceModification deviceModification)
        {
            Log.Info($"Sending device modification {deviceModification} for Device Id: {deviceId}");
            var device = GetDevice(deviceId);

            if (device != null)
            {
                OnDeviceChanged(device, deviceModification);
                SendDeviceEvent(new DeviceEventSubscriptionPayload
                {
                    Action = "changed",
                    DeviceInfo = device.GetDeviceInfo()
                });
            }
            else
            {
                Log.Warn($"Device modification not sent - {deviceId} not found in Device manager.");
            }

            return device;
        }

        #endregion

        /// <summary>
        /// Create a unique deviceId 
        /// </summary>
        public string CreateDeviceId(string deviceType, string deviceIdentifier)
        {
            Log.Info($"Creating Uid using Type: {deviceType} and Identifier: {deviceIdentifier}");

            // For example, machine "WS1", type "xray" and identifier "7" give the string
            // "WS1-xray-7", which is then hashed.
            var sb = new StringBuilder(Environment.MachineName);
            sb.Append("-");
            sb.Append(deviceType);
            sb.Append("-");
            sb.Append(deviceIdentifier);
            string deviceUser = sb.ToString();

            using (MD5 md5 = MD5.Create())
            {
                var inputBytes = Encoding.UTF8.GetBytes(deviceUser);
                // MD5 yields 16 bytes, exactly the length the Guid byte-array constructor
                // requires.
                var hash = md5.ComputeHash(inputBytes);


                // The Guid constructor reads its first eight bytes as little-endian fields, so the
                // 36-character hyphenated text is not the plain hex of the hash.
                deviceUser = new Guid(hash).ToString();
            }
            return deviceUser;
        }

        /// <summary>
        /// Sets up the client connection and sets up heartbeat detection to ensure connection remains active
        /// </summary>
        /// <param name="client">The connected client</param>
        public void SubscribeToDeviceEvents(ClientSubscription<DeviceEventSubscriptionPayload> client)
        {
            Log.Info("Adding client to Device Event subscription");
            // The monitor is started before the client is stored. If this subscription is already
            // a key, TryAdd returns false and the existing entry is kept.
            ClientHeartbeatMonitor<DeviceEventSubscriptionPayload> clientHeartbeatMonitor = new ClientHeartbeatMonitor<DeviceEventSubscriptionPayload>(client);
            clientHeartbeatMonitor.StartHeartbeatMonitor();
            _connectedClients.TryAdd(client, clientHeartbeatMonitor);
        }

        /// <summary>
        /// Disconnects and removes a client from the subscription
        /// and cancels the heartbeat monitor
        /// </summary>
        public void UnsubscribeFromDeviceEvents(ClientSubscription<DeviceEventSubscriptionPayload> client)
        {
            Log.Info("Removing client from Device Event subscription");
            // TryRemove lets only one caller stop the monitor and close the stream, even when a
            // failed push and disposal race for the same client.
            if (_connectedClients.TryRemove(client, out var clientHeartbeatMonitor))
            {
                clientHeartbeatMonitor.StopHeartbeatMonitor();
                client.CloseStream();
                Log.Debug("Client removed from Device Event subscription");
            }
        }

        private void SendDeviceEvent(DeviceEventSubscriptionPayload subscriptionEvent)
        {
            Log.Info($"Sending Device Event Action: {subscriptionEvent.Action} for Device: {subscriptionEvent.DeviceInfo?.Name} to {_connectedClients.Count} clients");
            // Enumerating a ConcurrentDictionary does not throw when entries are removed during
            // the loop, which the catch below relies on.
            foreach (var keyValuePair in _connectedClients)
            {
                try
                {
                    keyValuePair.Key.PushEvent(keyValuePair.Key, subscriptionEvent);
                }
                catch (Exception)
                {
                    // a failure here is typically because of a client disconnecting
                    Log.Warn("Unable to sending Device Event to a client that has disconnected. This is normal and the client will now be unsubscribed.");
                    // Removes the failing client and closes its stream, so later events skip it.
                    UnsubscribeFromDeviceEvents(keyValuePair.Key);
                }
            }
        }
    }
}
