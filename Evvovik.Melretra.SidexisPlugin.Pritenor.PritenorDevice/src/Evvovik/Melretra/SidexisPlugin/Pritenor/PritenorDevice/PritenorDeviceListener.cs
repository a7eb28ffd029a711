/*
 * Keeps the host's device list in step with Pritenor units reported by a COM service. Handlers for
 * added, removed, disconnected and multicast notifications find the matching device by the unit's
 * UUID through IDeviceManager. They attach or detach the COM-backed PritenorDevice wrapper, set
 * Busy or Ready status and send change notifications. Handlers that need the service create a new
 * PritenorDeviceManager through CreatePritenorDeviceManager, which returns null when creation
 * fails. Multicast events also register units not yet known and then call CheckForAutoPair, whose
 * in-progress flag is state shared across calls on the listener.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using log4net;
using PritenorServiceLib;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.SensorSerialization;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts;
using Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using DeviceStatus = Evvovik.Melretra.SidexisPlugin.Types.Devices.DeviceStatus;

namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice
{
    public partial class PritenorDeviceListener : IPritenorDeviceListener
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(PritenorDeviceListener));
        private readonly IDeviceManager _deviceManager;
        private readonly IAcquisitionManager _acquisitionManager;
        private readonly ISensorSerializationConverter _sensorSerializationConverter;
        private readonly IWebHostMapper _webHostMapper;
        private PritenorDeviceManager _pritenorComDeviceManager;
        /// <summary>
        /// Set only while an auto-pair Initialize call runs, so that CheckForAutoPair entered again
        /// meanwhile does not start a second pairing; a finally block resets it.
        /// </summary>
        private bool _isAutoPairInProgress;

        public PritenorDeviceListener(IDeviceManager deviceManager,
            IAcquisitionManager acquisitionManager,
            ISensorSerializationConverter sensorSerializationConverter,
            IWebHostMapper webHostMapper)
        {
            _deviceManager = deviceManager;
            _acquisitionManager = acquisitionManager;
            _sensorSerializationConverter = sensorSerializationConverter;
            _webHostMapper = webHostMapper;
        }

        /// <summary>
        /// Handles the Pritenor Device disconnection event
        /// </summary>
        private void PritenorComDeviceManager_OnDeviceDisconnected(string pritenorUUID)
        {
            // Matches on the UUID held by each device's attached wrapper rather than on the device
            // id. Entries that are not IWiFiDevice become null in the Select and are skipped by
            // the null-conditional test.
            var pritenorDevice =
                _deviceManager.GetDevices()
                    .Where(d => d.DeviceType == PritenorDeviceModule.DeviceType)
                    .Select(d => d as IWiFiDevice)
                    .FirstOrDefault(d => d?.PritenorDevice?.DeviceUUID == pritenorUUID)?.PritenorDevice
                as Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.PritenorDevice;
            if (pritenorDevice != null)
            {
                Log.Info("PritenorComDeviceManager_OnDeviceDisconnected " + pritenorDevice.DeviceName);
                // The wrapper is marked disconnected first; the id rebuilt from type and UUID is
                // then used to notify listeners with DeviceModification.Other.
                pritenorDevice.OnDisconnected(pritenorUUID);
                var deviceId = _deviceManager.CreateDeviceId(PritenorDeviceModule.DeviceType, pritenorUUID);
                _deviceManager.SendDeviceChangedNotification(deviceId, DeviceModification.Other);
            }
        }

        private void PritenorComDeviceManager_OnDeviceRemoved(string pritenorUuid)
        {
            Log.Info("DeviceRemoved event received for Pritenor device with uuid: " + pritenorUuid + ".");

            // Unlike the disconnect handler, the device is looked up directly by the id built from
            // type and UUID. A device that is not an IWiFiDevice stays in the manager.
            var deviceId = _deviceManager.CreateDeviceId(PritenorDeviceModule.DeviceType, pritenorUuid);
            var device = _deviceManager.GetDevice(deviceId);
            if (device != null)
            {
                var wifiDevice = device as IWiFiDevice;
                if (wifiDevice != null)
                {
                    // Detaches the wrapper before the entry is removed from the manager.
                    wifiDevice.Detach();

                    Log.Info("Removing device " + device.DeviceId + " from manager.");
                    _deviceManager.RemoveDevice(device.DeviceId);
                }
            }
        }

        private void PritenorComDeviceManager_OnDeviceAdded(string pritenorUuid)
        {
            Log.Info("DeviceAdded event received for Pritenor device with uuid: " + pritenorUuid + ".");
            // A new service manager is created for this event. If creation fails it is null,
            // FindDevice is skipped and the handler does nothing.
            var deviceManager = CreatePritenorDeviceManager();
            var device = deviceManager?.FindDevice(pritenorUuid) as PritenorServiceLib.IPritenorDevice;
            if (device != null)
            {
                var deviceId = _deviceManager.CreateDeviceId(PritenorDeviceModule.DeviceType, pritenorUuid);
                // A new wrapper is built around the COM device even though here it is only used
                // for re-attaching.
                var pritenorDevice = new Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.PritenorDevice(device);
                var existingDevice = _deviceManager.GetDevice(deviceId);
                // Only devices already registered are handled. A unit not yet known returns early;
                // the multicast handler is the one that creates devices.
                if (existingDevice != null)
                {
                    Log.Info("This Pritenor device already exists with UID " + deviceId);
                    var w = existingDevice as IWiFiDevice;
                    if (w != null)
                    {
                        Log.Info("Re-attaching Pritenor Device " + pritenorDevice.DeviceName);
                        w.Attach(pritenorDevice);
                    }
                }
                else
                {
                    return;
                }

                // Status comes from the new wrapper's in-use check: Busy when in use, otherwise
                // Ready. This also runs when the existing device is not an IWiFiDevice and so was
                // not re-attached.
                existingDevice.DeviceStatus = pritenorDevice.IsDeviceInUse()
                    ? DeviceStatus.Busy
                    : DeviceStatus.Ready;
            }
        }

        private void PritenorComDeviceManager_OnMulticastEvent(string pritenorUuid, string mcastEventData)
        {
            // Any exception, including malformed event XML or a failure from the service, is
            // logged and swallowed, so a bad event ends only this call.
            try
            {
                var pritenorDevice =
                    _deviceManager.GetDevices()
                        .Where(d => d.DeviceType == PritenorDeviceModule.DeviceType)
                        .Select(d => d as IWiFiDevice)
                        .FirstOrDefault(d => d?.PritenorDevice?.DeviceUUID == pritenorUuid);

                // An unknown UUID is registered here. The device manager hands the new id to the
                // factory, which builds a WiFiDevice around a new PritenorDevice. The cast leaves
                // pritenorDevice null if the result is not an IWiFiDevice.
                if (pritenorDevice == null)
                {
                    var deviceManager = CreatePritenorDeviceManager();
                    var pritenorComDevice = deviceManager?.FindDevice(pritenorUuid) as PritenorServiceLib.IPritenorDevice;
                    if (pritenorComDevice != null)
                    {
                        pritenorDevice =
                            _deviceManager.CreateAndAddDevice(PritenorDeviceModule.DeviceType, pritenorUuid,
                                    id =>
                                        new WiFiDevice(
                                            new Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.PritenorDevice(
                                                pritenorComDevice), id, _deviceManager, _sensorSerializationConverter,
                                            _webHostMapper))
                            as IWiFiDevice;
                    }
                }

                var device = pritenorDevice?.PritenorDevice as Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.PritenorDevice;
                if (device != null)
                {
                    var multicastData = PritenorSerialization.DeserializePATMulticastEventData(mcastEventData);
                    var oldMulticastData = device.MulticastData;
                    var newMulticastData = multicastData;
                    // The first event for a wrapper has no previous data, so it only stores the
                    // data and sends no notification.
                    if (oldMulticastData != null)
                    {

                        // checking for multicast Data changes
                        if (oldMulticastData.SensorSerial != newMulticastData.SensorSerial
                            || oldMulticastData.BatteryStrength != newMulticastData.BatteryStrength
                            || oldMulticastData.ConnectedClient != newMulticastData.ConnectedClient
                            || oldMulticastData.PATSerial != newMulticastData.PATSerial)
                        {
                            Log.Debug("MulticastEvent received for Pritenor device with uuid: " + pritenorUuid +
                                      " - updating device.");

                            var deviceNotification = pritenorDevice as IDevice;
                            if (deviceNotification != null)
                            {
                                // Precedence: Other by default, StatusChanged if Busy/Ready
                                // flipped, and a sensor serial change overrides both. Example:
                                // only the battery strength changed and the status stayed Ready,
                                // so Other is sent.
                                var notification = DeviceModification.Other;
                                var previousStatus = deviceNotification.DeviceStatus;
                                deviceNotification.DeviceStatus = device.IsDeviceInUse()
                                    ? DeviceStatus.Busy
                                    : DeviceStatus.Ready;
                                if (previousStatus != deviceNotification.DeviceStatus)
                                {
                                    notification = DeviceModification.StatusChanged;
                                }

                                if (oldMulticastData.SensorSerial != newMulticastData.SensorSerial)
                                {
                                    // Added versus removed is decided from the device's current
                                    // sensor info, not from the multicast serials. A non-empty
                                    // serial number gives SensorAdded; null info or an empty
                                    // serial gives SensorRemoved.
                                    notification = !string.IsNullOrEmpty(deviceNotification.GetSensorInfo()
                                        ?.SerialNumber)
                                        ? DeviceModification.SensorAdded
                                        : DeviceModification.SensorRemoved;
                                }

                                _deviceManager.SendDeviceChangedNotification(deviceNotification.DeviceId, notification);
                            }
                        }
                    }

                    // Stored even when nothing changed, so the next event is compared against the
                    // latest data.
                    device.MulticastData = multicastData;
                }

                // Runs for every event that did not throw, even when no matching device was found
                // or created.
                CheckForAutoPair(pritenorUuid);
            }
            catch (Exception exc)
            {
                Log.Error("Error in reading Multicast Event Data XML", exc);
            }
        }

        private PritenorDeviceManager CreatePritenorDeviceManager()
        {
            // Null is returned on any failure, so callers must check the result. Each call creates
            // a separate instance.
            PritenorDeviceManager pritenorComDeviceManager = null;
            try
            {
                // The managed coclass of the service's interop assembly when one is beside the exe, else the COM class.
                var pritenorServiceType = Type.GetType("PritenorServiceLib.PritenorDeviceManagerClass, PritenorServiceLib")
                    ?? Type.GetTypeFromCLSID(new Guid("4F7B26BB-752D-426F-B5FE-E4A79390FC9B"));
                // The cast requires the created object to implement PritenorDeviceManager. A
                // failed cast, or a null type when neither lookup succeeds, ends up in the general
                // catch below.
                pritenorComDeviceManager = (PritenorDeviceManager)Activator.CreateInstance(pritenorServiceType);
            }
            catch (COMException comEx)
            {
                // This HRESULT gets its own message, the one for an unregistered service. Other
                // COM errors are logged together with the exception.
                if (comEx.HResult == unchecked((int) 0x80040154))
                {
                    Log.Error(
                        "Pritenor Service is not registered with COM. Please re-install this component.");
                }
                else
                {
                    Log.Error("CreatePritenorDeviceManager failed with COM Exception", comEx);
                }
            }
            catch (Exception exc)
            {
                Log.Error("CreatePritenorDeviceManager failed", exc);
            }
            return pritenorComDeviceManager;
        }

        private void CheckForAutoPair(string pritenorUuid)
        {
            var pritenorManager = CreatePritenorDeviceManager();
            var pritenorDevice = pritenorManager.FindDevice(pritenorUuid) as PritenorServiceLib.IPritenorDevice;
            var connectedDevice = pritenorManager.GetConnectedDevice();

            // Auto-pairing is considered only when all of these hold: the service reports no
            // connected device, the unit is known, its last known client equals this machine's
            // name ignoring case, and no pairing is already running.
            var autoPairedIsRequired = connectedDevice == null && pritenorDevice != null
                && string.Equals(Environment.MachineName, pritenorDevice.LastKnownClient, StringComparison.OrdinalIgnoreCase)
                && !_isAutoPairInProgress;

            if (autoPairedIsRequired)
            {
                Log.DebugFormat(
                    "Initiating AutoPair for Pritenor device: {0} and last known client {1}: MachineName: {2}",
                    pritenorDevice.PATSerial, pritenorDevice.LastKnownClient, Environment.MachineName);
                var deviceId = _deviceManager.CreateDeviceId(PritenorDeviceModule.DeviceType, pritenorUuid);
                var device = _deviceManager.GetDevice(deviceId);

                // Without a registered device for this UUID, nothing further happens.
                if (device != null)
                {
                    // Check whether the sesssion has been closed and the device is running only as a passive
                    // If it is not in use by anyone, then uninitialize the device
                    var activeSession = _acquisitionManager.GetActiveSessions().Any(session => session.Device?.DeviceId == deviceId);
                    // Example: no active session refers to this id, so Uninitialize runs and the
                    // method returns without pairing. Pairing is attempted only while some session
                    // uses the device.
                    if (!activeSession)
                    {
                        var result = device.Uninitialize();
                        Log.DebugFormat(
                      "AutoPair: Device with pritenorUuid: {0} no longer used by any session un-initialized with result: {1}",
                      pritenorUuid, result);
                        return;
                    }

                    var device2 = device as WiFiDevice;
                    if (device2 != null)
                    {
                        // The flag covers only the Initialize(true) call. The finally block clears
                        // it even if Initialize throws, so later events can try again.
                        _isAutoPairInProgress = true;
                        try
                        {
                            // Its result is only logged. After a failed pairing, a new attempt
                            // happens only when a later multicast event meets the same conditions.
                            var initialized = device2.PritenorDevice.Initialize(true);
                            Log.DebugFormat("Start autopair with device: {0} and the result: {1}", device.DeviceName,
                                initialized);
                            Log.DebugFormat("Autopair complete with result: {0}", initialized);
                        }
                        finally
                        {
                            _isAutoPairInProgress = false;
                        }
                    }
                }
            }
        }
    }
}
