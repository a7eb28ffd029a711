/*
 * Keeps the device manager in step with Synergy USB hardware. Three sources feed device paths into
 * Notifier_DeviceAdded: hot-plug notifications, a background scan when Run starts, and a rescan
 * after power resume. That handler re-attaches the UsbDevice already registered under the
 * type-plus-path ID, or creates and registers a new one. It then reports whether a sensor is
 * present once initialization settles. Removal notifications use the same ID to drop the device
 * and dispose it. On suspend, devices are only detached, so they stay in the manager for
 * re-attachment.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceNotification;
using Evvovik.Melretra.SidexisPlugin.Contracts.PowerManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.SensorSerialization;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using Evvovik.Melretra.SidexisPlugin.USBHost.Contracts;
using ImageStatus = Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition.ImageStatus;
using log4net;

namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice
{
    /// <summary>
    /// Holds no device records itself; every device lives in the device manager, keyed by IDs built
    /// from SynergyDeviceModule.DeviceType and the device path.
    /// </summary>
    public class SynergyDeviceListener : ISynergyDeviceListener
    {
        #region members
        private readonly IDeviceManager _deviceManager;
        private readonly IDeviceNotifier _deviceNotifier;
        private readonly IDeviceNotificationProvider _deviceNotificationProvider;
        private readonly ISensorSerializationConverter _sensorSerializationConverter;
        private readonly IWebHostMapper _webHostMapper;
        private readonly IPowerNotificationProvider _powerNotificationProvider;

        private static readonly ILog Log = LogManager.GetLogger(typeof(SynergyDeviceListener));
        #endregion
        #region constructor

        public SynergyDeviceListener(IDeviceManager deviceManager, IDeviceNotifier deviceDeviceNotifier, IDeviceNotificationProvider deviceNotificationProvider,
            ISensorSerializationConverter sensorSerializationConverter, IWebHostMapper webHostMapper, IPowerNotificationProvider powerNotificationProvider)
        {
            _deviceManager = deviceManager;
            _deviceNotifier = deviceDeviceNotifier;
            _deviceNotificationProvider = deviceNotificationProvider;
            _sensorSerializationConverter = sensorSerializationConverter;
            _webHostMapper = webHostMapper;
            _powerNotificationProvider = powerNotificationProvider;

            // Power events are observed from construction onward, even before Run is called.
            _powerNotificationProvider.PowerEventReceived += PowerEventReceived;
        }
        #endregion

        #region public
        public void Run()
        {
            _deviceNotifier.DeviceAdded += Notifier_DeviceAdded;
            _deviceNotifier.DeviceRemoved += Notifier_DeviceRemoved;
            // Removing before adding leaves exactly one subscription, whether or not the
            // constructor's handler is still attached, for example after Stop followed by another
            // Run.
            _powerNotificationProvider.PowerEventReceived -= PowerEventReceived;
            _powerNotificationProvider.PowerEventReceived += PowerEventReceived;

            // The notifier is enabled before the scan starts. A path reported by both the scan and
            // a notification finds an existing ID the second time and is re-attached rather than
            // added again.
            _deviceNotifier.EnableNotifier(true);

            // scan for connected devices in background
            Task.Factory.StartNew(() =>
            {
                // Each already connected path goes through the same handler as a hot-plug arrival.
                // The scan runs on a task, so Run returns at once.
                _deviceNotifier.ScanForConnectedDevices(path => { Notifier_DeviceAdded(this, new DeviceBroadcastEventArgs { DevicePath = path }); });
            });
        }

        /// <summary>
        /// The power handler is unsubscribed unconditionally; the USB notifier is only disabled and
        /// unhooked when it is non-null.
        /// </summary>
        public void Stop()
        {
            _powerNotificationProvider.PowerEventReceived -= PowerEventReceived;
            if (_deviceNotifier != null)
            {
                _deviceNotifier.EnableNotifier(false);
                _deviceNotifier.DeviceAdded -= Notifier_DeviceAdded;
                _deviceNotifier.DeviceRemoved -= Notifier_DeviceRemoved;
            }
        }

        #endregion
        #region Receiver 

        private void PowerEventReceived(object sender, PowerEventArgs e)
        {
            Log.Info($"Synergy Listener received power event {e.PowerEvent}");
            switch (e.PowerEvent)
            {
                case PowerEvents.PBT_APMSUSPEND:
                    Log.Debug("Removing existing Synergy devices...");
                    // Only devices registered under this module's type are visited, and any that
                    // are not UsbDevice instances are skipped.
                    var synergyDevices = _deviceManager.GetDevicesByType(SynergyDeviceModule.DeviceType);
                    foreach (var device in synergyDevices)
                    {
                        var usbDevice = device as UsbDevice;
                        if (usbDevice != null)
                        {
                            Log.Debug("Removing device " + usbDevice.DeviceId);
                            // this is just to inform device manager that the device is going to be removed and it does not take much effort in initiating it if need arises
                            // removal initiated by Notifier_DeviceRemoved
                            usbDevice.Detach();
                        }
                    }
                    break;
                case PowerEvents.PBT_APMRESUMEAUTOMATIC:
                    Log.Debug("Resuming status thread after suspend. Adding currently connected devices...");
                    // Unlike the scan in Run, this one runs on the thread raising the power event.
                    // Paths of devices detached at suspend resolve to their existing IDs and are
                    // re-attached.
                    _deviceNotifier.ScanForConnectedDevices(path => { Notifier_DeviceAdded(this, new DeviceBroadcastEventArgs { DevicePath = path }); });
                    break;
                default:
                    break;
            }
        }
        #endregion
        #region UsbNotifier 
        private void Notifier_DeviceRemoved(object sender, DeviceBroadcastEventArgs e)
        {
            var devicePath = e.DevicePath;

            // The ID is built from the same type and path as in Notifier_DeviceAdded, so removal
            // finds the device added for that path. Paths with no registered device are ignored.
            var deviceId = _deviceManager.CreateDeviceId(SynergyDeviceModule.DeviceType, devicePath);
            var device = _deviceManager.GetDevice(deviceId);
            if (null != device)
            {
                Log.Info($"Removing Synergy device with path {devicePath}");
                Log.Info($"Removing device {device.DeviceId} from manager.");
                // The device is removed from the manager first, then disposed only if it is a
                // UsbDevice; other device kinds are just removed.
                _deviceManager.RemoveDevice(device.DeviceId);
                var usbDevice = device as UsbDevice;
                if (usbDevice != null)
                {
                    usbDevice.Dispose();
                }
            }
        }

        private void Notifier_DeviceAdded(object sender, DeviceBroadcastEventArgs e)
        {
            // A fresh SynergyDevice is built for every arrival. For a known ID it becomes the
            // hardware behind the existing UsbDevice via Attach; otherwise a new UsbDevice wraps
            // it.
            ISynergyDevice synergyDevice = new SynergyDevice(e.DevicePath);
            var deviceId = _deviceManager.CreateDeviceId(SynergyDeviceModule.DeviceType, synergyDevice.DevicePath);

            var device = _deviceManager.GetDevice(deviceId);
            if (null != device)
            {
                Log.Info("This device already exists - re-attaching path " + synergyDevice.DevicePath);
                var usbDevice = device as UsbDevice;
                if (usbDevice != null)
                {
                    usbDevice.Attach(synergyDevice);
                }
            }
            else
            {
                Log.Info("Adding new device with path " + synergyDevice.DevicePath);
                // The factory receives the ID chosen by the manager and passes every shared
                // service on to the new UsbDevice.
                device = _deviceManager.CreateAndAddDevice(
                    SynergyDeviceModule.DeviceType, synergyDevice.DevicePath, id => new UsbDevice(synergyDevice, id, _deviceManager, _deviceNotifier, _deviceNotificationProvider, _sensorSerializationConverter, _webHostMapper));
            }

            // Status polling runs on a task so the notifying thread is not held for up to 20
            // seconds.
            Task.Factory.StartNew(() =>
            {
                Log.Info("Waiting for Synergy device to finish initialization.");

                // wait for up to 20s for the usb device to be fully initialized before checking the sensor status
                DateTime end = DateTime.UtcNow.AddSeconds(20);
                // Polls roughly once a second; a device that leaves Initializing after 3 s is
                // checked about four times. If it is still initializing after 20 s, the loop ends
                // and sensor info is read anyway.
                while (DateTime.UtcNow < end)
                {
                    Log.Debug($"Synergy USB Device Status: {device.ImageStatus}");
                    if (device.ImageStatus != ImageStatus.Initializing)
                    {
                        break;
                    }
                    Thread.Sleep(1000);
                }

                var sensorInfo = device.GetSensorInfo();
                // A null sensor info and a null serial number both count as no sensor and send
                // SensorRemoved; any non-null serial sends SensorAdded.
                var deviceModification = (sensorInfo?.SerialNumber == null) ? DeviceModification.SensorRemoved : DeviceModification.SensorAdded;
                _deviceManager.SendDeviceChangedNotification(device.DeviceId, deviceModification);
            });
        }
        #endregion
    }
}
