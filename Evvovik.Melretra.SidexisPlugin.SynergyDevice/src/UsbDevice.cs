/*
 * Presents an attached Synergy USB device to the host as an IDevice with diagnostics and firmware
 * upgrade. The wrapped ISynergyDevice is swapped through Attach and Detach, and members read
 * SynergyDevice at call time. Every assignment of DeviceStatus notifies the device manager. Image
 * reads, sensor identification and icon lookup all start from the sensor's id data, from which
 * model, brand, family and generation are derived. Upgrades unpack a firmware zip into a temp
 * folder, load its manifest and apply each matching device package, resetting the unit after each
 * file and waiting for it to return, with host device notifications switched off throughout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Web.Http;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceNotification;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceUpgrade;
using Evvovik.Melretra.SidexisPlugin.Contracts.SensorSerialization;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts;
using Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.Dto;
using Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.FirmwarePackage;
using Evvovik.Melretra.SidexisPlugin.USBHost;
using Evvovik.Melretra.SidexisPlugin.USBHost.Contracts;
using static Evvovik.Melretra.SidexisPlugin.USBHost.Melretra.MelretraTypes;
using static Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.FirmwarePackage.FirmwarePackageManifest;
using StatusChangedEventArgs = Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement.StatusChangedEventArgs;
using ImageStatus = Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition.ImageStatus;

namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice
{
#pragma warning disable 67
    public class UsbDevice : IDevice, IDiagnostics, IUpgradeDevice, IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(UsbDevice));

        /// <summary>
        /// Both fields hold the same resource name: UpgradeDevice reads this one and the
        /// package-version queries read the next, so both use one embedded zip.
        /// </summary>
        private static readonly string USBFirmwarePackageResourceName = "Evvovik.Melretra.SidexisPlugin.SynergyDevice.Resources.SynergyUSB.Firmware.zip";
        private static readonly string FirmwarePackageResourceName = "Evvovik.Melretra.SidexisPlugin.SynergyDevice.Resources.SynergyUSB.Firmware.zip";

        private DeviceStatus _deviceStatus;
        /// <summary>
        /// Filled by TryUpdateSensorBinning, even when that method later returns false, and read by
        /// ReadImage to report the binning mode; while it is null, images are reported as unbinned.
        /// </summary>
        private SensorParamsDto _sensorParams;

        /// <summary>
        /// The empty delegate lets OnSynergyImageStatusChanged raise the event with no null check
        /// when nobody has subscribed.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> OnImageStatusChanged = delegate { };

        private readonly IDeviceManager _deviceManager;
        private readonly IDeviceNotifier _deviceNotifier;
        private readonly IDeviceNotificationProvider _deviceNotificationProvider;
        private readonly ISensorSerializationConverter _sensorSerializationConverter;
        private readonly IWebHostMapper _webHostMapper;

        private bool _disposed;

        /// <summary>
        /// Attach runs last because it sets DeviceStatus, whose setter uses _deviceManager and
        /// DeviceId; both must already be assigned when that notification is sent.
        /// </summary>
        public UsbDevice(ISynergyDevice device, string deviceId,
            IDeviceManager deviceManager,
            IDeviceNotifier deviceNotifier,
            IDeviceNotificationProvider deviceNotificationProvider,
            ISensorSerializationConverter sensorSerializationConverter,
            IWebHostMapper webHostMapper)
        {
            _deviceManager = deviceManager;
            _deviceNotifier = deviceNotifier;
            _deviceNotificationProvider = deviceNotificationProvider;
            _sensorSerializationConverter = sensorSerializationConverter;
            _webHostMapper = webHostMapper;
            DeviceId = deviceId;
            Attach(device);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// SynergyDevice is read before Detach clears it, so the device can still be disposed
        /// afterwards. When disposing is false, Detach is skipped but the device is still disposed,
        /// and _disposed makes every later call a no-op.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed) return;

            var device = SynergyDevice;
            if (disposing)
            {
                Detach();
            }

            if (device is IDisposable)
            {
                ((IDisposable)device).Dispose();
            }
            _disposed = true;
        }


        /// <summary>
        /// A swap unsubscribes and uninitializes the old device, logging any exception, and sets
        /// the status to Error; a non-null new device is then subscribed and set to Ready. Each
        /// status assignment sends a notification, so a swap sends two. With a null argument the
        /// status stays at Error, and with nothing attached and null passed nothing changes.
        /// </summary>
        public void Attach(ISynergyDevice device)
        {
            if (SynergyDevice != null)
            {
                SynergyDevice.OnImageStatusChanged -= OnSynergyImageStatusChanged;
                try
                {
                    SynergyDevice.Uninitialize();
                }
                catch (Exception ex)
                {
                    Log.Error("Exception encountered during Uninitialization", ex);
                }
                SynergyDevice = null;
                DeviceStatus = DeviceStatus.Error;
            }

            SynergyDevice = device;

            if (SynergyDevice != null)
            {
                DeviceStatus = DeviceStatus.Ready;

                SynergyDevice.OnImageStatusChanged += OnSynergyImageStatusChanged;
            }
        }

        public void Detach()
        {
            // Releases the current device through Attach(null), which leaves DeviceStatus at
            // Error.
            Attach(null);
        }

        public ISynergyDevice SynergyDevice { get; private set; }
        public string DeviceName => "USB Interface";
        public string DevicePath => SynergyDevice?.DevicePath;
        public string DeviceId { get; private set; }

        public string DeviceType => SynergyDeviceModule.DeviceType;

        /// <summary>
        /// Null unless the device is initialised and reports a binning; any reported value other
        /// than Binned maps to Unbinned.
        /// </summary>
        public Types.Acquisition.BinningMode? Binning
        {
            get
            {
                if (SynergyDevice?.IsInitialized != true || SynergyDevice?.Binning == null)
                {
                    return null;
                }

                return SynergyDevice.Binning == Contracts.Dto.BinningMode.Binned
                    ? Types.Acquisition.BinningMode.Binned
                    : Types.Acquisition.BinningMode.Unbinned;
            }
        }

        /// <summary>
        /// Returns true for any supported sensor that has a family, but writes parameters only for
        /// a Supreme-family sensor; other families keep their mode and still report success. An
        /// empty family, missing parameters or id data, or an unsupported sensor give false.
        /// </summary>
        public bool TryUpdateSensorBinning(Types.Acquisition.BinningMode binningMode)
        {
            if (SynergyDevice == null)
            {
                Log.Error("Cannot find a valid Synergy Device");
                return false;
            }

            _sensorParams = SynergyDevice.GetSensorParams();
            if (_sensorParams?.UsbParams == null)
            {
                Log.Error("Cannot retrieve Sensor params");
                return false;
            }

            var idData = SynergyDevice.GetSensorInfo();
            if (idData == null)
            {
                Log.Error("Cannot retrieve Sensor id data");
                return false;
            }

            if (!IsSensorSupported(idData))
            {
                Log.Debug("Sensor is not supported");
                return false;
            }

            var sensorFamily = GetSensorFamily(idData);
            if (!string.IsNullOrEmpty(sensorFamily))
            {
                Log.DebugFormat("Sensor family: {0}", sensorFamily);

                //Set binning only for Supreme sensors
                if (sensorFamily == "Supreme")
                {
                    Log.DebugFormat("Setting binning mode to: {0}", binningMode);
                    var newMode = binningMode == Types.Acquisition.BinningMode.Binned
                        ? Contracts.Dto.BinningMode.Binned
                        : Contracts.Dto.BinningMode.Unbinned;

                    if (_sensorParams.UsbParams.BinnedMode != newMode)
                    {
                        Log.DebugFormat("Binning mode is changing. The USB remote will be blocked while changing modes.");

                        _sensorParams.UsbParams.BinnedMode = newMode;
                        // After the new mode is written back, the status and sensor info are
                        // requested again; their returned values are not used here.
                        SynergyDevice.SetSensorParams(_sensorParams);
                        SynergyDevice.RequestStatus();
                        SynergyDevice.GetSensorInfo();
                    }
                }

                return true;
            }

            return false;
        }


        /// <summary>
        /// The result is false without a device; the nullable return type comes from the interface,
        /// and this method never returns null.
        /// </summary>
        public bool? Initialize() => SynergyDevice != null && SynergyDevice.Initialize();

        public bool Uninitialize() => SynergyDevice != null && SynergyDevice.Uninitialize();

        /// <summary>
        /// Collapses the device's finer states into the host's. For example, PatternReady reads as
        /// DataNotValid, DiskGain as OperationReady, LowThresholdCalibration as ReadImage, and both
        /// reading-ready states as ImageAvailable. Any unlisted state reads as ReadImage.
        /// </summary>
        public ImageStatus ImageStatus
        {
            get
            {
                if (SynergyDevice == null)
                {
                    return ImageStatus.DataNotValid;
                }

                switch (SynergyDevice.ImageStatus)
                {
                    case Contracts.ImageStatus.Off:
                        return ImageStatus.Off;
                    case Contracts.ImageStatus.NotReady:
                    case Contracts.ImageStatus.PatternReady:
                        return ImageStatus.DataNotValid;
                    case Contracts.ImageStatus.OperationReady:
                    case Contracts.ImageStatus.DiskGain:
                        return ImageStatus.OperationReady;
                    case Contracts.ImageStatus.Read:
                    case Contracts.ImageStatus.LowThresholdCalibration:
                        return ImageStatus.ReadImage;
                    case Contracts.ImageStatus.LowThresholdDetection:
                        return ImageStatus.StartDetection;
                    case Contracts.ImageStatus.Integrate:
                        return ImageStatus.Integrate;
                    case Contracts.ImageStatus.ReadingReady:
                    case Contracts.ImageStatus.IoLineReadingReady:
                        return ImageStatus.ImageAvailable;
                    case Contracts.ImageStatus.Clear:
                        return ImageStatus.Clear;
                    default:
                        return ImageStatus.ReadImage;
                }
            }
        }

        /// <summary>
        /// The getter asks the device's IsReady. A set is dropped when no device is attached or
        /// IsSensorSupported fails, and that check fetches fresh sensor info on every set.
        /// </summary>
        public bool ExposureReadiness
        {
            get => SynergyDevice != null && SynergyDevice.IsReady;

            set
            {
                if (SynergyDevice != null && IsSensorSupported())
                {
                    SynergyDevice.SetExposureReadiness(value);
                }
            }
        }

        /// <summary>
        /// Every assignment, even of the value already held, logs and sends a StatusChanged
        /// notification for DeviceId.
        /// </summary>
        public DeviceStatus DeviceStatus
        {
            get => _deviceStatus;
            set
            {
                _deviceStatus = value;
                Log.Info($"Device status changed to {_deviceStatus}");
                _deviceManager.SendDeviceChangedNotification(DeviceId, DeviceModification.StatusChanged);
            }
        }

        /// <summary>
        /// The default type 2 is what the sensor test requests; the USB test passes 0. Nothing
        /// happens without a device.
        /// </summary>
        public void RequestPattern(uint patternType = 2)
        {
            Log.Info("Attempting to RequestPattern()");

            if (SynergyDevice != null)
            {
                // sensor must be ready for requesting pattern on S11/S12
                if (!SynergyDevice.IsReady)
                {
                    //set ready before requesting pattern
                    SynergyDevice.SetExposureReadiness(true);
                }
                SynergyDevice.RequestPattern(patternType);
            }
        }

        /// <summary>
        /// Requires an attached device. The byte count is the sensor's operating width × height ×
        /// 2; for example, 1000 × 1500 gives 3,000,000 bytes. The read runs with
        /// UsbReadImageTimeout, and the previous ReadTimeout is restored even when the read throws.
        /// Returns null when no sensor info is available.
        /// </summary>
        public ReadImageResult ReadImage()
        {
            // save timeout for other operations
            var origTimeout = SynergyDevice.ReadTimeout;

            // use extended timeout for reading image
            var timeoutMs = SynergyDevice.UsbReadImageTimeout;
            Log.DebugFormat("Reading image with timeout of {0}ms", timeoutMs);
            // Get sensor information
            var idData = SynergyDevice.GetSensorInfo();
            if (idData != null)
            {
                // Width and height of image can be found in sensor info data
                var width = idData.Configuration.OpWidth;
                var height = idData.Configuration.OpHeight;
                var size = height * width * 2; // 16 bits for each pixel

                SynergyDevice.ReadTimeout = timeoutMs;

                byte[] imageBuffer;
                try
                {
                    imageBuffer = SynergyDevice.ReadImage(size);
                }
                finally
                {
                    // restore timeout
                    SynergyDevice.ReadTimeout = origTimeout;
                }

                // Create image from data
                var bm = BitmapSource.Create(height, width, 96, 96, PixelFormats.Gray16, null, imageBuffer, height * 2);

                // The transforms apply in order: a vertical flip, then, for Gen2 sensors, a 180°
                // rotation. Together the two amount to a horizontal mirror.
                var group = new TransformGroup();

                // Flip image vertically so that is is not upside down
                group.Children.Add(new ScaleTransform(1, -1));

                // Gen2 sensors need to be rotated by 180°, Gen1 need no modification
                if (idData.Permanent.SensorGeneration.ToString() == SensorGeneration.Gen2.ToString())
                {
                    Log.DebugFormat($"Gen 2 sensor detected, adjusting image orientation...");
                    group.Children.Add(new RotateTransform(180));
                }

                // Apply image transformation
                var transformedBitmap = new TransformedBitmap();
                transformedBitmap.BeginInit();
                transformedBitmap.Source = bm;
                transformedBitmap.Transform = group;
                transformedBitmap.EndInit();

                // The binning mode is cast directly from the DTO enum, so both enums must share
                // numeric values. It reflects the parameters last fetched by
                // TryUpdateSensorBinning, not a fresh query.
                return new ReadImageResult
                {
                    ImageBitmapSource = transformedBitmap,
                    SensorInfo = GetSensorInfo(),
                    BinningMode = _sensorParams != null
                        ? (Types.Acquisition.BinningMode)_sensorParams.UsbParams.BinnedMode
                        //In case there are no sensor parameters available, assume non-binned mode
                        : Types.Acquisition.BinningMode.Unbinned
                };
            }
            return null;
        }

        /// <summary>
        /// Builds the summary from GetSensorInfo. With a sensor, the name becomes model and serial
        /// joined by ": " with empty parts left out, so model M and serial 42 give "M: 42", and
        /// HasSensor follows a non-empty serial. Without a sensor, the name stays "USB Interface"
        /// and the default icon is used. Any exception is logged and gives null.
        /// </summary>
        public DeviceInfo GetDeviceInfo()
        {
            try
            {
                var sensorInfo = GetSensorInfo();
                var result = new DeviceInfo
                {
                    DeviceId = DeviceId,
                    Name = DeviceName,
                    IconUrl = GetDeviceIconUrl(sensorInfo?.ModelName),
                    HasSensor = !string.IsNullOrEmpty(sensorInfo?.SerialNumber),
                    Status = DeviceStatus,
                    InterfaceType = "usb",
                    ModelName = "Melretra USB Interface",
                    SerialNumber = "",
                    Version = SynergyDevice?.GetVersionInfo()?.Primary,
                    BatteryInfo = null,
                    ProductionDate = null
                };

                if (sensorInfo != null)
                {
                    var parts = new[]
                    {
                        sensorInfo.ModelName,
                        sensorInfo.SerialNumber
                    }.Where(s => !string.IsNullOrEmpty(s));

                    result.Name = string.Join(": ", parts);
                }

                return result;
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Exception during GetDeviceInfo: {0}", ex.Message);
            }
            return null;
        }

        /// <summary>
        /// Needs both id data and version info; if either is missing, or anything throws, the
        /// result is null. Binning support is reported only for the Supreme family, the same family
        /// TryUpdateSensorBinning changes.
        /// </summary>
        public SensorInfo GetSensorInfo() {
            try
            {
                var idData = SynergyDevice?.GetSensorInfo();
                if (idData == null)
                {
                    return null;
                }
                var versionInfo = SynergyDevice?.GetSensorVersionInfo();
                if (versionInfo == null)
                {
                    return null;
                }

                var sensorFamily = GetSensorFamily(idData);

                return new SensorInfo
                {
                    Version = versionInfo.Primary,
                    Size = (int) idData.Permanent.SensorSize,
                    Width = idData.Configuration.OpWidth,
                    Height = idData.Configuration.OpHeight,
                    SerialNumber = idData.Permanent.SerialNumber,
                    Brand = GetSensorBrand(idData),
                    Family = sensorFamily,
                    ModelName = GetSensorModel(idData),
                    SupportsBinning = sensorFamily == "Supreme",
                    ProductionDate = idData.Permanent.ProductionDate
                };
            }
            catch (Exception ex)
            {
                Log.ErrorFormat("Exception during GetSensorInfo: {0}", ex.Message);
            }
            return null;
        }


        /// <summary>
        /// Reads only the manifest entry of the embedded zip and returns the USB interface
        /// package's id and version, or null when no package has that id.
        /// </summary>
        public DevicePackageInfo GetDevicePackageInfo()
        {
            Log.DebugFormat("Extracting {0} from resource {1}", FirmwarePackageManifest.DEVICE_PACKAGE_ID_USB_INTERFACE, FirmwarePackageResourceName);
            using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(FirmwarePackageResourceName))
            {
                return LoadFirmwarePackageManifestFromStream(stream).DevicePackages.Where(p => p.Id == DEVICE_PACKAGE_ID_USB_INTERFACE)
                    .Select(p => new DevicePackageInfo { Id = p.Id, Version = p.Version }).FirstOrDefault();
            }
        }

        /// <summary>
        /// Picks SensorG1 or SensorG2 by the sensor's generation, where anything other than Gen2
        /// counts as Gen1, and reads that package's version from the embedded manifest. Without
        /// sensor id data it throws HttpResponseException, which Web API turns into a 404 response.
        /// </summary>
        public DevicePackageInfo GetSensorPackageInfo()
        {
            var idData = SynergyDevice.GetSensorInfo();
            if (idData == null)
            {
                Log.ErrorFormat("GetSensorPackageInfo: No sensor connected");
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            var sensorPackageId = GetSensorGeneration(idData) == "Gen1" ? FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G1 : FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G2;
            Log.DebugFormat("Extracting sensor id {0} from resource {1}", sensorPackageId, FirmwarePackageResourceName);

            using (var stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(FirmwarePackageResourceName))
            {
                return LoadFirmwarePackageManifestFromStream(stream).DevicePackages.Where(p => p.Id == sensorPackageId)
                    .Select(p => new DevicePackageInfo { Id = p.Id, Version = p.Version }).FirstOrDefault();
            }
         }

        /// <summary>
        /// Applies the embedded firmware package. An empty targetId runs every package in manifest
        /// order and skips a sensor package whose generation differs from the attached sensor. A
        /// non-empty targetId keeps only packages with that id and leaves the generation check to
        /// UpgradePackage, which fails on a mismatch; an id that matches no package returns false.
        /// The first failing package stops the run. After extraction, the temp folder is deleted
        /// and notifications re-enabled on every exit, and the status is requested again only after
        /// a full run.
        /// </summary>
        public bool UpgradeDevice(string targetId)
        {
            string firmwareFolder;

            using (var resourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(USBFirmwarePackageResourceName))
            {
                if ((resourceStream == null) || (!resourceStream.CanRead))
                {
                    Log.Error("UpgradeDevice called with invalid stream");
                    return false;
                }

                //unpack from stream to temp folder
                firmwareFolder = ExtractFilesFromZippedPackage(resourceStream);

                if (string.IsNullOrEmpty(firmwareFolder))
                {
                    Log.Error("Unable to extract firmware files for upgrade.");
                    return false;
                }
            }

            Log.InfoFormat("UpgradeDevice called for Synergy DevicePath: {0} with target Id: {1}", DevicePath, targetId);
            var deviceUpdateResult = false;
            try
            {
                _deviceNotifier.EnableNotifier(false); //disable device notifications 
                //load manifest.xml
                var manifest = LoadFirmwarePackageManifestFromFolder(firmwareFolder);
                if (manifest == null)
                {
                    Log.Error("Unable to load manifest file");
                    return false;
                }

                List<DevicePackage> devicePackages = manifest.DevicePackages;

                if (!string.IsNullOrEmpty(targetId))
                {
                    Log.DebugFormat("Filtering firmware packages for target Id: {0}", targetId);
                    devicePackages = devicePackages.FindAll(dp => dp.Id == targetId);
                }

                foreach (var devicePackage in devicePackages)
                {
                    if (string.IsNullOrEmpty(targetId) &&
                        (devicePackage.Id == DEVICE_PACKAGE_ID_SENSOR_G1 || devicePackage.Id == DEVICE_PACKAGE_ID_SENSOR_G2))
                    {
                        // With no sensor the generation is null, which matches neither generation,
                        // so both sensor packages are skipped.
                        var sensorGeneration = SynergyDevice?.GetSensorInfo()?.Permanent.SensorGeneration;
                        if ((devicePackage.Id == DEVICE_PACKAGE_ID_SENSOR_G1 && sensorGeneration != SensorGeneration.Gen1) ||
                            (devicePackage.Id == DEVICE_PACKAGE_ID_SENSOR_G2 && sensorGeneration != SensorGeneration.Gen2))
                        {
                            continue;
                        }
                    }
                    deviceUpdateResult = UpgradePackage(devicePackage, firmwareFolder);
                    if (!deviceUpdateResult)
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Exception occurred during UpgradeDevice\n{0}", e);
                return false;
            }
            finally
            {
                Log.InfoFormat("Cleaning up firmware files from {0}", firmwareFolder);
                Directory.Delete(firmwareFolder, true);
                _deviceNotifier.EnableNotifier(true); //enable device notifications
            }

            //request updated status
            SynergyDevice?.RequestStatus();

            return deviceUpdateResult;
        }

        /// <summary>
        /// Follows the same flow as UpgradeDevice for a caller-supplied zip and applies every
        /// package in its manifest. A sensor package is skipped when no sensor is reported, when id
        /// data is missing, or when the generation differs. Here the generation comes from
        /// GetSensorGeneration, so any value other than Gen2 counts as Gen1.
        /// </summary>
        public bool UpgradeDeviceFromFile(Stream upgradeStream)
        {
            Log.InfoFormat("UpgradeDevice called for Synergy DevicePath: {0}", DevicePath);

            if ((upgradeStream == null) || (!upgradeStream.CanRead))
            {
                Log.Error("UpgradeDevice called with invalid stream");
                return false;
            }

            //unpack from stream to temp folder
            var firmwareFolder = ExtractFilesFromZippedPackage(upgradeStream);
            if (string.IsNullOrEmpty(firmwareFolder))
            {
                Log.Error("Unable to extract firmware files for upgrade.");
                return false;
            }

            var deviceUpdateResult = false;
            try
            {
                _deviceNotifier.EnableNotifier(false); //disable device notifications 
                //load manifest.xml
                var manifest = LoadFirmwarePackageManifestFromFolder(firmwareFolder);
                if (manifest == null)
                {
                    Log.Error("Unable to load manifest file");
                    return false;
                }

                foreach (var devicePackage in manifest.DevicePackages)
                {
                    if (devicePackage.Id == DEVICE_PACKAGE_ID_SENSOR_G1 || devicePackage.Id == DEVICE_PACKAGE_ID_SENSOR_G2)
                    {
                        // GetDeviceInfo catches its own exceptions and returns null, which here
                        // counts the same as no sensor.
                        var deviceInfo = GetDeviceInfo();
                        var sensorInfo = SynergyDevice?.GetSensorInfo();
                        if (deviceInfo == null || !deviceInfo.HasSensor || sensorInfo == null)
                        {
                            continue;
                        }
                        var sensorGeneration = GetSensorGeneration(sensorInfo);
                        Log.Debug("Currently connected sensor generation: " + sensorGeneration);
                        if ((devicePackage.Id == DEVICE_PACKAGE_ID_SENSOR_G1 && sensorGeneration != "Gen1") ||
                            (devicePackage.Id == DEVICE_PACKAGE_ID_SENSOR_G2 && sensorGeneration != "Gen2"))
                        {
                            continue;
                        }
                    }
                    deviceUpdateResult = UpgradePackage(devicePackage, firmwareFolder);
                    if (!deviceUpdateResult)
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Exception occurred during UpgradeDevice\n{0}", e);
                return false;
            }
            finally
            {
                Log.InfoFormat("Cleaning up firmware files from {0}", firmwareFolder);
                Directory.Delete(firmwareFolder, true);
                _deviceNotifier.EnableNotifier(true); //enable device notifications
            }

            //request updated status
            SynergyDevice?.RequestStatus();

            return deviceUpdateResult;
        }

        /// <summary>
        /// Falls back to USBModule.png when the model is empty or not in the module's icon map. A
        /// mapped resource name is cut to its last two dot parts, so "...Resources.Icon.png" gives
        /// "Icon.png". The name is appended to the resource virtual path and the module's icon
        /// path, then mapped to an absolute URL.
        /// </summary>
        private string GetDeviceIconUrl(string sensorModelName)
        {
            var iconFileName = "USBModule.png";

            if (!string.IsNullOrEmpty(sensorModelName) &&
                SynergyDeviceModule.IconResourceMap.TryGetValue(sensorModelName, out var iconResource)
            ) {
                iconFileName = iconResource;
                var components = iconResource.Split('.');
                if (components.Length > 2)
                {
                    //take last two elements of array and join elements back together
                    iconFileName = string.Join(".", components.SkipWhile((val, index) => index < components.Length - 2));
                }
            }

            return _webHostMapper.MapVirtualToAbsoluteUrl(
                _webHostMapper.ResourceVirtualPath + SynergyDeviceModule.IconPath + iconFileName
            );
        }

        /// <summary>
        /// Forwards the change with this object's mapped ImageStatus, read when the event is
        /// raised, rather than anything carried in the device's event args.
        /// </summary>
        private void OnSynergyImageStatusChanged(object sender, Contracts.StatusChangedEventArgs args)
        {
            OnImageStatusChanged(this, new StatusChangedEventArgs(ImageStatus));
        }

        /// <summary>
        /// A simulator is named before the serial check. Otherwise an empty serial gives no model,
        /// which makes IsSensorSupported fail. For the two brands handled here, the sensor type
        /// picks one of two names per brand; any other brand or type falls through to the
        /// converter's lookup by serial number.
        /// </summary>
        private string GetSensorModel(IdDataDto idData) {
            var serialNumber = idData.Permanent.SerialNumber;
            var sensorType = (SensorTypeCode) idData.Permanent.SensorType;

            if (sensorType == SensorTypeCode.Simulator)
            {
                return "USB Simulator";
            }

            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            var brand = GetSensorBrand(idData);
            if (brand == "XIOS")
            {
                if (sensorType == SensorTypeCode.Synergy || sensorType == SensorTypeCode.SynergyG2) {
                    return "Xios XG Select";
                }

                if (sensorType == SensorTypeCode.Maximus || sensorType == SensorTypeCode.MaximusG2) {
                    return "Xios XG Supreme";
                }
            }
            else if (brand == "Melretra")
            {
                if (sensorType == SensorTypeCode.Synergy || sensorType == SensorTypeCode.SynergyG2) {
                    return "Melretra Elite";
                }

                if (sensorType == SensorTypeCode.Maximus || sensorType == SensorTypeCode.MaximusG2) {
                    return "Melretra 33";
                }
            }

            return _sensorSerializationConverter.GetSensorModel(serialNumber);
        }
        /// <summary>
        /// An empty serial gives null, and the OEM code checked below fixes the brand whatever the
        /// serial is; any other OEM is resolved from the serial by the converter.
        /// </summary>
        private string GetSensorBrand(IdDataDto idData) {
            var serialNumber = idData.Permanent.SerialNumber;
            var oem = (OemCode) idData.Permanent.Oem;

            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            if (oem == OemCode.EvvovikXios)
            {
                return "XIOS";
            }
            return _sensorSerializationConverter.GetSensorBrand(serialNumber);
        }
        /// <summary>
        /// Synergy types of either generation give Select and Maximus types give Supreme, the
        /// family that binning changes apply to. Other types are resolved from the serial by the
        /// converter, and an empty serial gives null.
        /// </summary>
        private string GetSensorFamily(IdDataDto idData) {
            var serialNumber = idData.Permanent.SerialNumber;
            var sensorType = (SensorTypeCode) idData.Permanent.SensorType;

            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            if (sensorType == SensorTypeCode.Synergy || sensorType == SensorTypeCode.SynergyG2)
            {
                return "Select";
            }

            if (sensorType == SensorTypeCode.Maximus || sensorType == SensorTypeCode.MaximusG2)
            {
                return "Supreme";
            }

            return _sensorSerializationConverter.GetSensorFamily(serialNumber);
        }
        /// <summary>
        /// Any generation other than Gen2, including unexpected values, reads as Gen1.
        /// </summary>
        private string GetSensorGeneration(IdDataDto idData) {
            return idData.Permanent.SensorGeneration != SensorGeneration.Gen2 ? "Gen1" : "Gen2";
        }

        /// <summary>
        /// A sensor counts as supported when it has a non-empty model name. When no id data is
        /// passed, fresh data is fetched from the device, and no data at all counts as unsupported.
        /// </summary>
        private bool IsSensorSupported(IdDataDto idData = null) {
            bool result = false;

            if (idData == null)
            {
                //obtain fresh sensor info data
                idData = SynergyDevice.GetSensorInfo();
            }

            if (idData != null)
            {
                result = !string.IsNullOrEmpty(GetSensorModel(idData));
                if (!result)
                {
                    Log.ErrorFormat("Unsupported sensor detected - Serial Number: {0}", idData.Permanent.SerialNumber);
                }
            }
            return result;
        }

        /// <summary>
        /// Looks for an entry whose full name is manifest.xml, compared case-insensitively, so only
        /// a manifest at the archive root is found. A missing entry or an XML error gives null.
        /// Disposing the ZipArchive also disposes the passed stream, because leaveOpen is not set.
        /// </summary>
        private FirmwarePackageManifest LoadFirmwarePackageManifestFromStream(Stream stream)
        {
            using (var zipArchive = new ZipArchive(stream, ZipArchiveMode.Read ))
            {
                var manifestEntry =
                    zipArchive.Entries.FirstOrDefault(it => it.FullName.Equals(MANIFEST_FILENAME, StringComparison.InvariantCultureIgnoreCase));

                if (manifestEntry != null)
                {
                    using (var manifestStream = manifestEntry.Open())
                    {
                        try
                        {
                            var deserialize = new XmlSerializer(typeof(FirmwarePackageManifest));
                            return (FirmwarePackageManifest) deserialize.Deserialize(manifestStream);
                        }
                        catch (Exception e)
                        {
                            Log.ErrorFormat("Cannot load manifest file\n{0}", e);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Requires an attached device. No USB status gives null, which the controller turns into
        /// an unhealthy result. The listed error codes map to fault, Error or info, all unhealthy,
        /// and 0 maps to Ok. Any other code returns a DiagnosticHealth with its default values.
        /// </summary>
        public DiagnosticHealth GetDeviceHealth()
		{
			var status = SynergyDevice.GetUsbStatus();
			if (!status.HasValue)
			{
				return null;
			}

			var health = new DiagnosticHealth();

			switch (status.Value.Error)
			{
				case 0x13:
				case 0x15:
					health.ErrorCondition = DiagnosticHealth.StateTypeEnum.fault;
					health.IsHealthy = false;
					break;
				case 0x16:
				case 0x17:
				case 0x18:
				case 0x19:
					health.ErrorCondition = DiagnosticHealth.StateTypeEnum.Error;
					health.IsHealthy = false;
					break;
				case 0x14:
					health.ErrorCondition = DiagnosticHealth.StateTypeEnum.info;
					health.IsHealthy = false;
					break;
				case 0:
					health.ErrorCondition = DiagnosticHealth.StateTypeEnum.Ok;
					health.IsHealthy = true;
					break;
			}

			return health;
		}

        /// <summary>
        /// Opens the device, requests pattern 0 and polls every 200 ms for up to 5 s until the
        /// status reaches Integrate. It then reads a 256 × 258 frame of 16-bit values (132,096
        /// bytes), checks it, and polls up to 5 s more for the status to leave Integrate before
        /// uninitializing. Neither wait fails the test when it runs out; only the pattern check
        /// decides the result.
        /// </summary>
        public bool PerformUsbPatternTest()
        {
            //Open device
            Initialize();

            RequestPattern(0); //Just use Pattern 0, causes no extra information to be sent to the DLL

            //Make sure we wait till the pattern is fully back before calling read image, we don't need
            //to wait for a memory operation to complete because the pattern does not exercise the sensor/cpu
            var stopWatch = Stopwatch.StartNew();
            var maxWaitTime = TimeSpan.FromSeconds(5);
            while (ImageStatus != ImageStatus.Integrate && stopWatch.Elapsed < maxWaitTime)
            {
                System.Threading.Thread.Sleep(200);
            }

            var bufferSize = 256 * 258 * 2;

            Log.Info("Reading image for PerformUsbPatternTest()");
            var imageBuffer = SynergyDevice.ReadImage(bufferSize);
            // The frame is checked as 258 values per row over 256 rows, the same dimensions the
            // buffer size was computed from.
            bool patternValid = VerifyUsbPattern(258, 256, imageBuffer);

            Log.Info($"VerifyUsbPatttern() result: {patternValid}");

            stopWatch = Stopwatch.StartNew();
            maxWaitTime = TimeSpan.FromSeconds(5);
            while (ImageStatus == ImageStatus.Integrate && stopWatch.Elapsed < maxWaitTime)
            {
                System.Threading.Thread.Sleep(200);
            }

            Log.Info("Uninit() called in PerformUSBPatternTest()");
            Uninitialize();
            return patternValid;
        }

        /// <summary>
        /// Saves the sensor parameters, forces unbinned mode, arms exposure and requests the
        /// default pattern. It waits up to 7 s for Integrate and then a fixed 10 s before reading a
        /// full operating-size frame. After the check it restores the saved parameters, disarms,
        /// uninitializes and blocks another 10 s, so one run takes at least about 20 s, all of it
        /// with the device marked Busy by the controller.
        /// </summary>
        public bool PerformSensorPatternTest()
        {
            //need to save sensor parameters
            Initialize();
            // savedParams keeps the values written back at the end; sensorParams is the object
            // modified for the test.
            var savedParams = SynergyDevice.GetSensorParams();
            var sensorParams = SynergyDevice.GetSensorParams();
            //Must set binned mode for withen sensor
            sensorParams.UsbParams.BinnedMode = Contracts.Dto.BinningMode.Unbinned;
            SynergyDevice.SetSensorParams(sensorParams);

            //Confirm sensor is writen
            var idData = SynergyDevice.GetSensorInfo();
            // Without id data, the saved parameters are written back and the device is closed
            // before the test fails.
            if (idData == null)
            {
                SynergyDevice.SetSensorParams(savedParams);
                Uninitialize();
                return false;
            }

            //Width and height of image can be found in sensor info data
            var width = idData.Configuration.OpWidth;
            var height = idData.Configuration.OpHeight;

            ExposureReadiness = true;
            RequestPattern();

            //Wait for the page to switch to integrate mode
            var pageChangeTimeout = DateTime.Now + TimeSpan.FromSeconds(7);
            do
            {
                System.Threading.Thread.Sleep(300);
            } while (ImageStatus != ImageStatus.Integrate && DateTime.Now <= pageChangeTimeout);

            //Need to sleep and make sure sensor image is taken
            pageChangeTimeout = DateTime.Now + TimeSpan.FromSeconds(10);         
            do
            {
                System.Threading.Thread.Sleep(300);
            } while (DateTime.Now <= pageChangeTimeout);
            
            //1024 * 1028 is the maximum image size needed
            var size = height * width * 2; // 16 bits for each pixel
            var imageBuffer = new byte[size];
            imageBuffer = SynergyDevice.ReadImage(size);

            //Wait for image to be read, should be instant
            pageChangeTimeout = DateTime.Now + TimeSpan.FromSeconds(7);
            do
            {
                System.Threading.Thread.Sleep(300);
            } while (ImageStatus != ImageStatus.Clear && DateTime.Now <= pageChangeTimeout);

            
            bool patternValid = false;
            // A null buffer from the read counts as a failed pattern.
            if (imageBuffer != null)
            {
                patternValid = VerifySensorPatternGen1Gen2(height, width, imageBuffer);
            }

            //Wait for the reset of the sensor data
            pageChangeTimeout = DateTime.Now + TimeSpan.FromSeconds(7);
            do
            {
                System.Threading.Thread.Sleep(300);
            } while (ImageStatus != ImageStatus.Clear && DateTime.Now <= pageChangeTimeout);

            //Restor sensor parameters to see if we are ready for standard mode
            SynergyDevice.SetSensorParams(savedParams);

            ExposureReadiness = false;
            Uninitialize();
            
            //delay the test program from taking an image and causing sensor confusion.
            System.Threading.Thread.Sleep(10000);

            return patternValid;
        }

        /// <summary>
        /// Expects every pixel in row r to hold (r × 16) mod 4096 in its low 12 bits, with the top
        /// four bits ignored; for example, row 3 holds 48 and row 256 wraps to 0. BlockCopy moves
        /// raw bytes, so the 16-bit values are read in the machine's byte order.
        /// </summary>
        private bool VerifySensorPatternGen1Gen2(int width, int height, byte[] imageByteBuffer)
        {
            // The length check keeps BlockCopy from throwing on a short buffer.
            if (imageByteBuffer.Length < (width * height * 2))
            {
                Log.Error($"VerifySensorPatternGen1Gen2 - invalid array length supplied Width: {width} Height: {height} Buffer Length: {imageByteBuffer.Length}");
                return false;
            }

            var length = (width * height);
            var imageBuffer = new UInt16[length];
            Buffer.BlockCopy(imageByteBuffer, 0, imageBuffer, 0, length * 2);

            for (var row = 0; row < (height - 1); row++)
            {
                //Shift the row by 4 on an unsigned 16 bit int to generate a number 0-> 4095 which the pattern is
                var pattern = (UInt16)(((row << 4) % 4096));

                //Verify the Pattern in the row
                for (var column = 0; column < width; column++)
                {
                    //Since the gen1 and gen2 can produce 4096 level of light values, we need to mask off the upper 4 bits to just ingnore
                    //Gen1 produces 4096 pattern levels and gen2 produces 8192 levels (since 12 bit mode is supported), so just mask the upper 4 bits
                    if ((imageBuffer[(row * width) + column] & 0x0FFF) != pattern)
                    {
                        //If any pixel in the row contains a value other then the expected value then return invalid
                        return false;
                    }
                }
            }
            //All pixels in the image contained expected values
            return true;
        }

        /// <summary>
        /// Each row spans width × 2 bytes. For row r, the first byte must equal r and the last two
        /// bytes must hold the fixed values compared below; with width 258, row 1 starts at offset
        /// 516 and ends at 1031.
        /// </summary>
        private bool VerifyUsbPattern(int width, int height, byte[] imageBuffer)
        {
            //Verify the test pattern recived from the USB remote 
            //Each Row first byte is the row number mod 256
            for (var row = 0; row < (height - 1); row++)
            {
                if (imageBuffer[row * width * 2] != row)
                {
                    return false;
                }

                if (imageBuffer[(row * width * 2) + ((width * 2) - 1)] != 0x6E || imageBuffer[(row * width * 2) + (width * 2) - 2] != 0x40)
                {
                    return false;
                }
				
                for (var column = 1; column < (width - 1); column++)
                {
                    if (row % 2 == 0)
                    {
                        if (imageBuffer[row * width * 2] != row)
                            return false;
                    }
                    else
                    {
                        if (imageBuffer[row * width * 2] != row)
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Unpacks into a new, randomly named folder under the temp path and returns its path, or
        /// null when the archive cannot be read or extracted. ExtractToDirectory creates the folder
        /// itself, and the callers delete it when they finish.
        /// </summary>
        private string ExtractFilesFromZippedPackage(Stream zipStream)
        {
            //create tempPath to unzip contents
            var tempPath = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            try
            {
                using (ZipArchive archive = new ZipArchive(zipStream, ZipArchiveMode.Read))
                {
                    archive.ExtractToDirectory(tempPath);
                }
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Failed to expand zip File: {0} ", e.Message);
                return null;
            }

            return tempPath;
        }

        /// <summary>
        /// Unlike the stream variant, this throws on a missing manifest or bad XML; both upgrade
        /// methods catch the exception and return false.
        /// </summary>
        private FirmwarePackageManifest LoadFirmwarePackageManifestFromFolder(string firmwareFolder)
        {
            using (var stream = new FileStream(Path.Combine(firmwareFolder, FirmwarePackageManifest.MANIFEST_FILENAME), FileMode.Open))
            {
                var deserialize = new XmlSerializer(typeof(FirmwarePackageManifest));
                return (FirmwarePackageManifest)deserialize.Deserialize(stream);
            }
        }

        /// <summary>
        /// For the USB interface package, every Blackfin file is flashed to the remote CPU, then
        /// every FPGA file, each followed by a reset. For a sensor package matching the attached
        /// generation, the Upgrade file is applied with the full target and then the Operational
        /// file, each followed by a reset. A generation mismatch, a package with none of the
        /// expected devices or files, a failed step, or any exception gives false. Exceptions
        /// include more than one device or file of a type in SingleOrDefault, a failed cast and a
        /// reset timeout.
        /// </summary>
        private bool UpgradePackage(DevicePackage devicePackage, string firmwareFolder)
        {
            //upgrade result status - default to false
            bool upgradeResult = false;
            try
            {
                Log.InfoFormat("Performing upgrade for target device: {0} to version: {1}", devicePackage.Id, devicePackage.Version);
                var deviceUpgrader = (ISynergyDeviceUpgrade)SynergyDevice;

                if (devicePackage.Id == DEVICE_PACKAGE_ID_USB_INTERFACE)
                {
                    Log.Debug("Upgrading USB Interface...");
                    var cpuDevice = devicePackage.Devices.SingleOrDefault(d => d.Type == DEVICE_TYPE_BLACKFIN);
                    if (cpuDevice != null)
                    {
                        foreach (var file in cpuDevice.Files)
                        {
                            var filePath = Path.Combine(firmwareFolder, file.Path);
                            upgradeResult = deviceUpgrader.UpgradeRemoteCPU(filePath);
                            //only continue if upgrade is still successful
                            if (!upgradeResult)
                            {
                                return false;
                            }
                            ResetDevice();
                        }
                    }

                    var fpgaDevice = devicePackage.Devices.SingleOrDefault(d => d.Type == DEVICE_TYPE_FPGA);
                    if (fpgaDevice != null)
                    {
                        foreach (var file in fpgaDevice.Files)
                        {
                            var filePath = Path.Combine(firmwareFolder, file.Path);
                            upgradeResult = deviceUpgrader.UpgradeRemoteFPGA(filePath);
                            //only continue if upgrade is still successful
                            if (!upgradeResult)
                            {
                                return false;
                            }
                            ResetDevice();
                        }
                    }
                }
                else
                {
                    var sensorGeneration = SynergyDevice.GetSensorInfo()?.Permanent.SensorGeneration;
                    Log.DebugFormat("Currently connected sensor generation: {0}", sensorGeneration);
                    if ((devicePackage.Id == DEVICE_PACKAGE_ID_SENSOR_G1 && sensorGeneration == SensorGeneration.Gen1) ||
                        devicePackage.Id == DEVICE_PACKAGE_ID_SENSOR_G2 && sensorGeneration == SensorGeneration.Gen2)
                    {
                        var sensorDevice = devicePackage.Devices.SingleOrDefault(d => d.Type == DEVICE_TYPE_SENSOR);
                        if (sensorDevice != null)
                        {
                            Log.DebugFormat("Found device package for sensor id: {0} with version: {1}", devicePackage.Id, devicePackage.Version);
                            var diagFile = sensorDevice.Files.SingleOrDefault(f => f.Type == FILE_TYPE_UPGRADE);
                            if (diagFile != null)
                            {
                                var filePath = Path.Combine(firmwareFolder, diagFile.Path);
                                upgradeResult = deviceUpgrader.UpgradeSensor(filePath, UPGRADE_TARGET.UPGRADE_SENSOR_FULL);
                                //only continue if upgrade is still successful
                                if (!upgradeResult)
                                {
                                    return false;
                                }
                                ResetDevice(true);
                            }

                            var sensorFile = sensorDevice.Files.SingleOrDefault(f => f.Type == FILE_TYPE_OPERATIONAL);
                            if (sensorFile != null)
                            {
                                var filePath = Path.Combine(firmwareFolder, sensorFile.Path);
                                upgradeResult = deviceUpgrader.UpgradeSensor(filePath, UPGRADE_TARGET.UPGRADE_SENSOR_OPERATIONAL);
                                //only continue if upgrade is still successful
                                if (!upgradeResult)
                                {
                                    return false;
                                }
                                ResetDevice(true);
                            }
                        }
                    }
                    else
                    {
                        Log.DebugFormat("Currently connected sensor does not support this device pacakge");
                        upgradeResult = false; //unsupported device package for sensor determine -should return fail;
                    }
                }
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Exception occurred during UpgradePackage\n{0}", e);
                upgradeResult = false;
            }

            return upgradeResult;
        }

        /// <summary>
        /// Listens on a fresh DeviceNotifier, sends the reset, then polls every 2.5 s until an add
        /// event for the same path arrives, throwing TimeoutException after about 60 s. A removal
        /// event for that path clears the flag again, so the device must be added after it was last
        /// removed. Once the device returns, a fixed 12 s wait follows, and the notifier is
        /// switched off before each return or timeout.
        /// </summary>
        private void ResetDevice(bool needSensor = false)
        {
            Log.InfoFormat("Resetting device...");

            var deviceNotifier = new DeviceNotifier(_deviceNotificationProvider);
            deviceNotifier.EnableNotifier(true);

            var deviceUpgrader = SynergyDevice as ISynergyDeviceUpgrade;
            if (deviceUpgrader == null)
            {
                Log.Error("ResetDevice error - Cannot obtain ISynergyDeviceUpgrade interface");
                deviceNotifier.EnableNotifier(false);
                return;
            }

            var readyToUpdate = false;
            // The path is read once before the reset, and both handlers compare event paths
            // against that value.
            var devicePath = DevicePath;

            deviceNotifier.DeviceAdded += (sender, args) =>
            {
                Log.InfoFormat("argsDevicePath: {0}  devicePath: {1}", args.DevicePath, devicePath);
                if (args.DevicePath == devicePath)
                {
                    readyToUpdate = true;
                    Log.InfoFormat("Device is ready for update");
                }
            };
            deviceNotifier.DeviceRemoved += (sender, args) =>
            {
                Log.InfoFormat("argsDevicePath: {0}  devicePath: {1}", args.DevicePath, devicePath);
                if (args.DevicePath == devicePath)
                {
                    readyToUpdate = false;
                    Log.Info("DeviceRemoved in during upgrade");
                }
            };

            deviceUpgrader.SendReset();
            Log.Info("Waiting for Device to reset");
            // A device that does not come back fails the upgrade step instead of blocking it forever.
            var stopWatch = Stopwatch.StartNew();
            var maxWaitTime = TimeSpan.FromSeconds(60);
            while (!readyToUpdate)
            {
                if (stopWatch.Elapsed >= maxWaitTime)
                {
                    deviceNotifier.EnableNotifier(false);
                    throw new TimeoutException("Device did not return after reset");
                }
                System.Threading.Thread.Sleep(new TimeSpan(0, 0, 0, 0, 2500));
            }
            deviceNotifier.EnableNotifier(false);
            Log.Info("Device was reset and has returned.");
            System.Threading.Thread.Sleep(new TimeSpan(0, 0, 0, 0, 12 * 1000));
            Log.Info("Device is ready");
        }
    }
#pragma warning restore 67
}
