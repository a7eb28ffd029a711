/*
 * Keeps the device manager's list of Velocity devices in step with USB plug, unplug, suspend and
 * resume events. A caller enables the listener, which subscribes the added and removed handlers
 * and registers for notifications on the Velocity interface GUID and hardware ID.
 * AddConnectedDevices sends devices that are already attached through the same added handler. A
 * device's id comes from its upper-cased, NUL-trimmed path, so replugging at that path reuses the
 * existing VelocityDevice and only attaches a fresh USB object. Suspend detaches Velocity devices
 * but leaves them in the manager, and resume re-adds connected devices through that reattach path.
 */
using System;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceNotification;
using Evvovik.Melretra.SidexisPlugin.Contracts.FleetManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.SensorSerialization;
using Evvovik.Melretra.SidexisPlugin.Contracts.Settings;
using Evvovik.Melretra.SidexisPlugin.Contracts.PowerManagement;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Velocity.Contracts;
using Evvovik.Melretra.SidexisPlugin.Velocity.VelocityHost;
using Evvovik.Melretra.SidexisPlugin.Velocity.Calibration.Contracts;
using Evvovik.Melretra.SidexisPlugin.VelocityDevice;

namespace Evvovik.Melretra.SidexisPlugin.Velocity.VelocityDevice
{
    public class VelocityDeviceListener : IVelocityDeviceListener
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(VelocityDeviceListener));

        private readonly IDeviceManager _deviceManager;
        private readonly IAcquisitionManager _acquisitionManager;
        private readonly IDeviceNotificationProvider _deviceNotificationProvider;
        /// <summary>
        /// The converter, web host mapper, settings, calibration objects, fleet manager and device
        /// manager are passed on to each VelocityDevice that the added handler creates.
        /// </summary>
        private readonly ISensorSerializationConverter _sensorSerializationConverter;
        private readonly IWebHostMapper _webHostMapper;
        private readonly ISettingsManager _settingsManager;
        private readonly ICalibrationFactory _calibrationFactory;
        private readonly ICalibrator _calibrator;
        private readonly IFleetManager _fleetManager;
        private readonly IPowerNotificationProvider _powerNotificationProvider;

        public Guid InterfaceClassGuid { get { return VelocityUsbDevice.VelocityCustomGuid; } }

        public string HardwareId { get { return VelocityUsbDevice.VelocityHardwareId; } }

        public VelocityDeviceListener(
            IDeviceManager deviceManager,
            IAcquisitionManager acquisitionManager,
            IDeviceNotificationProvider deviceNotificationProvider,
            ISensorSerializationConverter sensorSerializationConverter,
            IWebHostMapper webHostMapper,
            ISettingsManager settingsManager,
            ICalibrationFactory calibrationFactory,
            ICalibrator calibrator,
            IFleetManager fleetManager,
            IPowerNotificationProvider powerNotificationProvider)
        {
            _deviceManager = deviceManager;
            _acquisitionManager = acquisitionManager;
            _deviceNotificationProvider = deviceNotificationProvider;
            _sensorSerializationConverter = sensorSerializationConverter;
            _webHostMapper = webHostMapper;
            _settingsManager = settingsManager;
            _calibrationFactory = calibrationFactory;
            _calibrator = calibrator;
            _fleetManager = fleetManager;
            _powerNotificationProvider = powerNotificationProvider;

            //listen for power event notifications to reset/terminate devices and calibrations
            _powerNotificationProvider.PowerEventReceived += PowerEventReceived;
        }

        public bool EnableListener(bool bEnable)
        {
            if (bEnable)
            {
                _deviceNotificationProvider.DeviceAdded += DeviceNotificationProvider_OnDeviceAdded;
                _deviceNotificationProvider.DeviceRemoved += DeviceNotificationProvider_OnDeviceRemoved;
                // The constructor has already subscribed this handler, so removing it first keeps
                // exactly one subscription; without it, every power event would run
                // PowerEventReceived twice.
                _powerNotificationProvider.PowerEventReceived -= PowerEventReceived;
                _powerNotificationProvider.PowerEventReceived += PowerEventReceived;

                // Handlers are attached before registering, so any notification raised right after
                // registration already has a subscriber.
                _deviceNotificationProvider.RegisterDeviceNotification(InterfaceClassGuid, HardwareId);
            }
            else
            {
                // Disabling also drops the power subscription made in the constructor, so suspend
                // and resume are ignored until the listener is enabled again.
                _deviceNotificationProvider.UnregisterDeviceNotification();

                _deviceNotificationProvider.DeviceAdded -= DeviceNotificationProvider_OnDeviceAdded;
                _deviceNotificationProvider.DeviceRemoved -= DeviceNotificationProvider_OnDeviceRemoved;
                _powerNotificationProvider.PowerEventReceived -= PowerEventReceived;
            }

            // Returns the provider's registration state rather than the requested flag, so a
            // registration that did not take effect returns false even when bEnable is true.
            return IsListening;
        }

        public bool IsListening { get { return _deviceNotificationProvider.IsRegistered; } }

        public void AddConnectedDevices()
        {
            Log.Debug("Scanning for currently attached devices with DeviceID: " + HardwareId);

            // Each returned object is used only to read its path and is disposed in the loop; the
            // added handler builds its own device objects from the path.
            var devices = VelocityUsbDevice.GetConnectedDevices(HardwareId);

            foreach (var device in devices)
            {
                //add new device to device manager
                //the path to the virtual com port (interface) is what we need.  Not the path to the actual device
                var path = device.DevicePath;
                // A device with no path is skipped but still disposed.
                if (path != null)
                {
                    Log.Debug("Device found at " + path);

                    // Uses the same handler as a live notification, so a device the manager
                    // already holds is reattached rather than added twice.
                    DeviceNotificationProvider_OnDeviceAdded(this, new DeviceEventArgs { DeviceIdentifier = path });
                }

                //dispose Device, we don't need it now.
                device.Dispose();
            }
        }

        private void PowerEventReceived(object sender, PowerEventArgs e)
        {
            Log.Info($"Velocity Listener received power event {e.PowerEvent}");

            // Power events other than suspend and resume fall through and do nothing.
            switch (e.PowerEvent)
            {
                case PowerEvents.PBT_APMSUSPEND:
                    Log.Debug("Removing existing Velocity devices...");
                    // Make sure to detach all devices while the pc is in standby.
                    // Otherwise exceptions thrown, because the devices will no longer be available.
                    // After the resume from standby, the devices will be added again by the normal procedure.
                    foreach (var device in _deviceManager.GetDevicesByType(VelocityDeviceModule.DeviceType))
                    {
                        // Devices are detached but not removed, so after resume the added handler
                        // finds them under the same id and only attaches a new USB object.
                        if (device is VelocityDevice velocityDevice)
                        {
                            Log.Debug($"Removing device {velocityDevice.DeviceId}");
                            velocityDevice.Detach();
                        }
                    }
                    return;
                case PowerEvents.PBT_APMRESUMESUSPEND:
                    Log.Debug("Resuming status thread after suspend. Adding currently connected devices...");
                    // Add devices, which are currently connected and not added yet.
                    AddConnectedDevices();
                    return;
            }
        }

        private void DeviceNotificationProvider_OnDeviceRemoved(object sender, DeviceEventArgs e)
        {
            
            // This normalisation must match the added handler exactly, or the generated id will
            // not find the stored device; for example "abc\0" becomes "ABC" in both handlers.
            var path = e.DeviceIdentifier.ToUpper().Trim('\0');
            string id = _deviceManager.CreateDeviceId(VelocityDeviceModule.DeviceType, path);

            //search device in manager to determine whether it is an existing device or new virtual com port is detected
            IDevice device = _deviceManager.GetDevice(id);


            // Ids the manager does not know are ignored.
            if (device != null)
            {
                //device found, tell the device object that it has been removed
                VelocityDevice velocityDevice = (device as VelocityDevice);
                if (velocityDevice != null)
                {
                    // Unlike suspend, a removal both detaches the device and drops it from the
                    // manager, so plugging it in again creates a new VelocityDevice.
                    velocityDevice.Detach();
                }

                Log.Info("Removing device " + device.DeviceId + " from manager.");
                _deviceManager.RemoveDevice(device.DeviceId);         
            }
        }

        private void DeviceNotificationProvider_OnDeviceAdded(object sender, DeviceEventArgs e)
        {
            
            var devicePath = e.DeviceIdentifier.ToUpper().Trim('\0');
            string deviceId = _deviceManager.CreateDeviceId(VelocityDeviceModule.DeviceType, devicePath);

            IDevice device = _deviceManager.GetDevice(deviceId);

            //search device in manager: 
            //      if the device is found:  an existing device is replugged, possibly to a different port, we need to update the com port
            //      if the device is not found:  new device is plugged in, we need to add it.
            if (device != null)
            {
                Log.Info("This device already exists in the manager list with id: " + deviceId);
                // The existing VelocityDevice keeps its id and state, and receives a new USB
                // device object created for the current path.
                var replacementDevice = VelocityUsbDevice.CreateDevice(devicePath);
                
                var velocityDevice = (device as VelocityDevice);
                if (velocityDevice != null)
                {
                    Log.Info("Re-attaching VelocityUsbDevice instance");
                    velocityDevice.Attach(replacementDevice);
                }
            }
            else
            {
                Log.Info("Adding new device with path " + devicePath + " and Id: " + deviceId);
                // The manager supplies the id to the factory, and the factory captures devicePath
                // so the new VelocityDevice is built for the same normalised path that produced
                // deviceId.
                device = _deviceManager.CreateAndAddDevice(VelocityDeviceModule.DeviceType, devicePath,
                    id => new VelocityDevice(devicePath, id, _sensorSerializationConverter, _settingsManager, 
                        _calibrationFactory, _calibrator, _deviceManager, _webHostMapper, _fleetManager));
            }
        }
    }
}
