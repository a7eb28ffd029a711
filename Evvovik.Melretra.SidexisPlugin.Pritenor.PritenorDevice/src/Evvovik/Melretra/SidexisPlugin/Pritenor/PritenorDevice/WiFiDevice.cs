/*
 * Adapts one attached wireless imaging device object to the host's device, acquisition and upgrade
 * interfaces by translating its image states, sensor data, battery readings and parameters into
 * host types. Attach binds a device object, subscribes to its image-status event and sets
 * DeviceStatus, whose setter logs and notifies the device manager on every assignment. Sensor
 * brand, family and model come first from the OEM and sensor type codes in the device's permanent
 * sensor information, and otherwise from the serialization converter keyed by serial number.
 * Firmware upgrades unzip a package into a random temp folder and read its XML manifest. They then
 * post each firmware file as multipart form data to the device's web endpoints and poll a result
 * endpoint until the device reports success, failure or five minutes pass, and the folder is
 * deleted afterward.
 */
namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice
{
    using log4net;
    using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
    using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
    using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceUpgrade;
    using Evvovik.Melretra.SidexisPlugin.Contracts.SensorSerialization;
    using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
    using Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.FirmwarePackage;
    using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
    using Evvovik.Melretra.SidexisPlugin.Types.Devices;
    using System;
    using System.IO;
    using System.IO.Compression;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Reflection;
    using System.Threading;
    using System.Web.Http;
    using System.Windows.Media;
    using System.Windows.Media.Imaging;
    using System.Xml.Serialization;
    using PritenorDeviceContracts = Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts;

    /// <summary>
    /// Class for providing Device specific functionality to Sidexis
    /// </summary>
    public class WiFiDevice : IDevice, PritenorDeviceContracts.IWiFiDevice, IDeviceInUse, IUpgradeDevice, IDisposable
    {
        /// <summary>
        /// One logger shared by every instance; status changes, upgrade steps and caught exceptions
        /// are all reported through it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(WiFiDevice));

        /// <summary>
        /// Receives a status-changed notification each time DeviceStatus is assigned, so it has to
        /// be set before the constructor calls Attach.
        /// </summary>
        private readonly IDeviceManager _deviceManager;
        /// <summary>
        /// Fallback source for sensor brand, family, model, size and generation, used when the
        /// serial number is present but the type and OEM codes do not decide the answer.
        /// </summary>
        private readonly ISensorSerializationConverter _sensorSerializationConverter;
        /// <summary>
        /// Supplies the resource virtual path and maps the assembled icon path to an absolute URL
        /// in GetDeviceIconUrl.
        /// </summary>
        private readonly IWebHostMapper _webHostMapper;
        /// <summary>
        /// Name of the firmware zip embedded in this assembly; GetDevicePackageInfo,
        /// GetSensorPackageInfo and UpgradeDevice each open their own stream over it, because
        /// reading it through a ZipArchive and disposing the archive also closes the stream.
        /// </summary>
        private static readonly string FirmwarePackageResourceName = "Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Resources.Pritenor.Firmware.zip";
        private DeviceStatus _deviceStatus;
        /// <summary>
        /// Lets Dispose release the attached device once; repeated Dispose calls do nothing
        /// further.
        /// </summary>
        private bool _disposed = false;

        private const string PritenorUpgradeFirmware = "cgi-bin/upload_file?/ENG/firmware.html";
        private const string PritenorUpgradeFpga = "cgi-bin/upload_fpga?/ENG/firmware.html";
        private const string PritenorUpgradeSensorFirmware = "cgi-bin/upload_sensor?/ENG/firmware.html";
        private const string PritenorUpgradeResult = "files/upgrade_result";

        /// <summary>
        /// Raised when any acquisition image events occur.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> OnImageStatusChanged = (d, f) => { };

        /// <summary>
        /// Initializes a new instance of the WiFiDevice class.
        /// </summary>
        /// <param name="device">The <see cref="PritenorDeviceContracts.IPritenorDevice" /> managed by this ICPritenorDevice</param>
        /// <param name="deviceId">The device Id provided by device management for this device</param>
        /// <param name="deviceManager">device manager</param>
        /// <param name="sensorSerializationConverter">sensor serialiazation converter</param>
        /// <param name="webHostMapper">webhost mapper</param>
        public WiFiDevice(PritenorDeviceContracts.IPritenorDevice device, string deviceId, IDeviceManager deviceManager,
            ISensorSerializationConverter sensorSerializationConverter, IWebHostMapper webHostMapper)
        {
            // The collaborators are stored before Attach runs because Attach assigns DeviceStatus,
            // and that setter calls _deviceManager.
            _deviceManager = deviceManager;
            _sensorSerializationConverter = sensorSerializationConverter;
            _webHostMapper = webHostMapper;

            // DeviceId is also set before Attach, since the status notification sent during Attach
            // carries this id.
            DeviceId = deviceId;
            Attach(device);
        }

        public void Dispose()
        {
            // Disposes the currently attached device through the private overload; the status and
            // event subscription are left as they are.
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // The flag makes the device disposal happen at most once per instance; the disposing
            // argument does not change what is done.
            if (!_disposed)
            {
                (PritenorDevice as IDisposable)?.Dispose();
                _disposed = true;
            }
        }

        #region IDevice

        /// <summary>
        /// Attaches this device to the provided ICPritenorDevice
        /// </summary>
        /// <param name="device">The <see cref="PritenorDeviceContracts.IPritenorDevice" /> to attach</param>
        public void Attach(PritenorDeviceContracts.IPritenorDevice device)
        {
            // When a device is already attached, its handler is removed before it is disposed so
            // the old object can no longer raise status events into this instance, and the status
            // drops to NotPlugged, which sends one notification.
            if (PritenorDevice != null)
            {
                PritenorDevice.OnImageStatusChanged -= OnPritenorImageStatusChanged;

                (PritenorDevice as IDisposable)?.Dispose();

                PritenorDevice = null;
                DeviceStatus = DeviceStatus.NotPlugged;
            }

            // Passing null leaves the instance detached with status NotPlugged; Detach relies on
            // this.
            PritenorDevice = device;

            if (PritenorDevice != null)
            {
                PritenorDevice.OnImageStatusChanged += OnPritenorImageStatusChanged;

                // Only an exactly empty client name yields Ready; any other value, including a
                // null ConnectedClient, compares unequal and yields Busy. Re-attaching over an
                // existing device therefore sends two notifications, first NotPlugged and then
                // this status.
                DeviceStatus = ClientName != "" ? DeviceStatus.Busy : DeviceStatus.Ready;
            }
        }

        /// <summary>
        /// Detaches this device from the ICPritenorDevice it's currently attached to
        /// </summary>
        public void Detach()
        {
            // Attach(null) unsubscribes and disposes the current device and leaves the status at
            // NotPlugged.
            Attach(null);
        }

        /// <summary>
        /// The Pritenor Device being requested.
        /// </summary>
        public PritenorDeviceContracts.IPritenorDevice PritenorDevice { get; private set; }

        /// <summary>
        /// Null while detached; every upgrade URL built by CreateUrl starts from this value.
        /// </summary>
        public string IPAddress => PritenorDevice?.PritenorIpAddress;

        /// <summary>
        /// The current battery strength percentage.
        /// </summary>
        public double BatteryStrengthPercentage => Math.Max(0, PritenorDevice?.BatteryStrengthPercentage ?? 0d);

        /// <summary>
        /// Reads false while detached, so CheckForAdequateBattery treats a detached device as
        /// running on battery.
        /// </summary>
        public bool IsCharging => PritenorDevice?.IsCharging ?? false;

        /// <summary>
        /// The Ssid of the Pritenor
        /// </summary>
        public string ClientName => PritenorDevice?.ConnectedClient;

        /// <summary>
        /// Unique identifier for this device
        /// </summary>
        public string DeviceId { get; private set; }

        /// <summary>
        /// The name of the device type that created this instance.
        /// </summary>
        public string DeviceType => PritenorDeviceModule.DeviceType;

        /// <summary>
        /// Information about the device
        /// </summary>
        public string DeviceName => PritenorDevice?.DeviceName;

        /// <summary>
        /// Device's current status
        /// </summary>
        public DeviceStatus DeviceStatus
        {
            // Plain read of the backing field; the device itself is not queried, so the value only
            // changes through Attach or explicit assignment.
            get => _deviceStatus;
            set
            {
                // Every assignment logs and notifies the device manager, even when the new value
                // equals the old one.
                _deviceStatus = value;
                Log.Info($"Device status changed to {_deviceStatus}");
                _deviceManager.SendDeviceChangedNotification(DeviceId, DeviceModification.StatusChanged);
            }
        }

        /// <summary>
        /// Readiness reads true only with a device attached, initialized and itself reporting
        /// readiness; assigning it while detached is silently ignored.
        /// </summary>
        public bool ExposureReadiness
        {
            get => PritenorDevice != null && PritenorDevice.IsInitialized && PritenorDevice.ExposureReadiness;
            set => PritenorDevice?.EnableExposureReadiness(value);
        }

        #endregion

        #region IWiFiDevice

        /// <summary>
        /// The current acquisition image status
        /// </summary>
        public ImageStatus ImageStatus
        {
            get
            {
                // A detached instance reports Aborted, so listeners see an ended acquisition
                // rather than Unknown.
                if (PritenorDevice == null)
                {
                    return ImageStatus.Aborted;
                }

                // Device states map onto host states: for example WaitingForImage becomes
                // Capturing, ExposingFinished becomes Exposed and DataReadFinished becomes Read.
                // Both reading states collapse to Reading, while the two waiting-for transitions
                // and any unlisted value give Unknown.
                var imageStatus = ImageStatus.Unknown;
                switch (PritenorDevice.ImageStatus)
                {
                    case PritenorDeviceContracts.Models.ImageStatus.WaitingForImage:
                        imageStatus = ImageStatus.Capturing;
                        break;
                    case PritenorDeviceContracts.Models.ImageStatus.Aborted:
                        imageStatus = ImageStatus.Aborted;
                        break;
                    case PritenorDeviceContracts.Models.ImageStatus.ReadyToExpose:
                        imageStatus = ImageStatus.Ready;
                        break;
                    case PritenorDeviceContracts.Models.ImageStatus.Exposing:
                        imageStatus = ImageStatus.Exposing;
                        break;
                    case PritenorDeviceContracts.Models.ImageStatus.WaitingForReadyToExpose:
                    case PritenorDeviceContracts.Models.ImageStatus.WaitingForAbort:
                        imageStatus = ImageStatus.Unknown;
                        break;
                    case PritenorDeviceContracts.Models.ImageStatus.ExposingFinished:
                        imageStatus = ImageStatus.Exposed;
                        break;
                    case PritenorDeviceContracts.Models.ImageStatus.ReadingImage:
                    case PritenorDeviceContracts.Models.ImageStatus.ReadingFinished:
                        imageStatus = ImageStatus.Reading;
                        break;
                    case PritenorDeviceContracts.Models.ImageStatus.DataReadFinished:
                        imageStatus = ImageStatus.Read;
                        break;
                    default:
                        imageStatus = ImageStatus.Unknown;
                        break;
                }

                return imageStatus;
            }
        }

        public BinningMode? Binning
        {
            get
            {
                // No device, an empty serial or the serial "-1" counts as no sensor, the same test
                // GetDeviceInfo uses for HasSensor, and yields null instead of a mode.
                if (string.IsNullOrEmpty(PritenorDevice?.SensorSerial) || PritenorDevice?.SensorSerial == "-1")
                {
                    return null;
                }

                // Reads the parameter set from the device on every property access; unreadable
                // parameters also yield null.
                var readParameterResult = PritenorDevice?.ReadParameters();
                if (readParameterResult == null)
                {
                    return null;
                }

                // Any device mode other than Unbinned reports Binned here, while ReadImage
                // defaults the other way, reporting Unbinned for anything other than Binned or for
                // missing parameters.
                return readParameterResult.BinnedMode == PritenorDeviceContracts.Models.BinningMode.Unbinned
                    ? BinningMode.Unbinned
                    : BinningMode.Binned;
            }
        }

        /// <summary>
        /// Returns false only when the device is detached, sensor info cannot be read, parameters
        /// cannot be read or the write fails; for any family other than Supreme it returns true
        /// without touching the device.
        /// </summary>
        public bool TryUpdateSensorBinning(BinningMode binningMode)
        {
            if (PritenorDevice == null)
            {
                Log.Error("Cannot find Pritenor Device");
                return false;
            }

            // Sensor info is read to learn the family, which decides whether the device accepts a
            // binning change at all.
            var sensorInfo = GetSensorInfo();
            if (sensorInfo == null)
            {
                Log.Error("Cannot get sensor info");
                return false;
            }

            Log.DebugFormat("Sensor family: {0}", sensorInfo.Family);

            // Supreme is the only model supporting binning
            if (sensorInfo.Family == "Supreme")
            {
                Log.DebugFormat("Setting binning mode to: {0}", binningMode);

                // Read-modify-write: the whole parameter set is read and written back so only
                // BinnedMode changes, and nothing is written when the mode already matches.
                var readParameters = PritenorDevice.ReadParameters();
                if (readParameters == null)
                {
                    return false;
                }

                // Translates the host enum into the device enum; for example BinningMode.Binned
                // becomes the device's Binned and every other host value becomes Unbinned.
                var binningMode2 = (binningMode == BinningMode.Binned) ? PritenorDeviceContracts.Models.BinningMode.Binned : PritenorDeviceContracts.Models.BinningMode.Unbinned;

                if (readParameters.BinnedMode != binningMode2)
                {
                    readParameters.BinnedMode = binningMode2;
                    if (!PritenorDevice.WriteParameters(readParameters))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns information about the device
        /// </summary>
        /// <returns>Device Info</returns>
        public DeviceInfo GetDeviceInfo()
        {
            // Detached returns null before any device access is attempted.
            if (PritenorDevice == null)
            {
                return null;
            }

            // Any exception while reading sensor data or building the result is logged and turned
            // into a null return.
            try
            {
                var sensorInfo = GetSensorInfo();

                // HasSensor requires a non-empty serial that is not "-1"; Name starts as the
                // device name, BatteryInfo always claims a battery, and the level is derived from
                // the clamped percentage.
                var deviceInfo = new DeviceInfo
                {
                    DeviceId = DeviceId,
                    Name = DeviceName,
                    IconUrl = GetDeviceIconUrl(sensorInfo?.ModelName),
                    HasSensor = !string.IsNullOrEmpty(sensorInfo?.SerialNumber) && !(sensorInfo?.SerialNumber).Equals("-1"),
                    Status = DeviceStatus,
                    InterfaceType = "network",
                    ModelName = "Melretra WiFi",
                    SerialNumber = PritenorDevice?.DeviceSerial,
                    Version = PritenorDevice?.Version,
                    BatteryInfo = new BatteryInfo
                    {
                        HasBattery = true,
                        PercentRemaining = BatteryStrengthPercentage,
                        Level = BatteryLevel
                    },
                    ProductionDate = null
                };

                if (deviceInfo.HasSensor)
                {
                    // With a sensor the name becomes model and serial joined by ": ", skipping
                    // empty parts; model "M" with serial "123" gives "M: 123", and a null model
                    // gives just "123".
                    var descriptorItems = new[] { sensorInfo?.ModelName, sensorInfo?.SerialNumber }
                                                .Where(s => !string.IsNullOrEmpty(s));
                    deviceInfo.Name = string.Join(": ", descriptorItems);
                }
                return deviceInfo;
            }
            catch (Exception e)
            {
                Log.Error("Exception during GetDeviceInfo", e);
            }

            return null;
        }

        /// <summary>
        /// Returns info about the sensor
        /// </summary>
        /// <returns>SensorInfo</returns>
        public SensorInfo GetSensorInfo()
        {
            // Returns null when detached or when the device supplies no permanent sensor
            // information.
            var sensorInformation = PritenorDevice?.ReadSensorInformation();

            if (sensorInformation?.PermanentInfo != null)
            {
                // Size, brand, family and model are all derived from the ASCII serial; each helper
                // returns null, or 0 for size, when that serial is empty.
                var sensorInfo = new SensorInfo
                {
                    SerialNumber = sensorInformation.PermanentInfo.SerialNumberAscii,
                    Size = GetSensorSize(sensorInformation.PermanentInfo.SerialNumberAscii),
                    Width = sensorInformation.PermanentInfo.Width,
                    Height = sensorInformation.PermanentInfo.Height,
                    Brand = GetSensorBrand(sensorInformation.PermanentInfo.SerialNumberAscii, sensorInformation.PermanentInfo.Oem),
                    Family = GetSensorFamily(sensorInformation.PermanentInfo.SerialNumberAscii, (PritenorDeviceContracts.Models.SensorTypeCode)sensorInformation.PermanentInfo.SensorType),
                    ModelName = GetSensorModel(sensorInformation.PermanentInfo.SerialNumberAscii, sensorInformation.PermanentInfo.SensorType, sensorInformation.PermanentInfo.Oem)
                };

                // Binning support is keyed to the same "Supreme" family string that
                // TryUpdateSensorBinning checks.
                sensorInfo.SupportsBinning = sensorInfo.Family == "Supreme";

                DateTime productionDate;
                // The production date is assigned only when the string parses under the current
                // culture; otherwise the property keeps its default.
                if (DateTime.TryParse(sensorInformation.PermanentInfo.ProductionDate, out productionDate))
                {
                    sensorInfo.ProductionDate = productionDate;
                }

                return sensorInfo;
            }

            return null;
        }

        /// <summary>
        /// Initialize the device.
        /// </summary>
        public bool? Initialize()
        {
            // Passes the device's nullable result straight through, so a null from the device
            // reaches the caller; detached gives false.
            if (PritenorDevice != null)
            {
                return PritenorDevice.Initialize(false);
            }

            return false;
        }

        /// <summary>
        /// Uninizlize the device.
        /// </summary>
        public bool Uninitialize()
        {
            // Detached gives false instead of throwing.
            return PritenorDevice?.Uninitialize() ?? false;
        }

        /// <summary>
        /// Validates Pritenor has battery percentage level needed for xray exposure. Throws an exception if battery is not adequate.
        /// </summary>
        private static void CheckForAdequateBattery(double batteryStrengthPercentage, bool isCharging)
        {
            // Below 50 percent on battery the method throws an HttpResponseException with 412
            // PreconditionFailed, which the upgrade methods do not catch. For example 49.5 while
            // not charging throws, 20 while charging passes, and exactly 50 passes.
            if (batteryStrengthPercentage < 50 && !isCharging)
            {
                throw new HttpResponseException(HttpStatusCode.PreconditionFailed);
            }
        }

        /// <summary>
        /// Returns an image
        /// </summary>
        /// <returns>Image</returns>
        public ReadImageResult ReadImage()
        {
            Log.Info("Reading image...");

            // Null when detached or when the device returns no image; no sensor or parameter reads
            // happen in that case.
            var imageTuple = PritenorDevice?.ReadImage();
            if (imageTuple == null)
            {
                Log.Error("ReadImage failed to return image data.");
                return null;
            }

            Log.Info("Getting imageTuple info...");
            // Item2 is the sensor information delivered with the image and Item1 the raw pixel
            // buffer.
            var sensorInformation = imageTuple.Item2;

            // Pixel width is taken from the sensor Height and pixel height from Width. Gray16 uses
            // 2 bytes per pixel, so the stride is Height * 2; a Height of 1000 gives 2000 bytes
            // per row, and the buffer must hold Width such rows.
            var bitmapSource = BitmapSource.Create(
                imageTuple.Item2.PermanentInfo.Height, imageTuple.Item2.PermanentInfo.Width,
                96, 96, PixelFormats.Gray16, null, imageTuple.Item1, imageTuple.Item2.PermanentInfo.Height * 2);

            var transformGroup = new TransformGroup();
            // Every image is turned 270 degrees; Gen2 Select, Supreme and Mini sensors get a
            // further 180 degrees, a net 90 degree turn.
            transformGroup.Children.Add(new RotateTransform(270));

            var sensorType = (PritenorDeviceContracts.Models.SensorTypeCode)sensorInformation.PermanentInfo.SensorType;

            if (sensorType == PritenorDeviceContracts.Models.SensorTypeCode.Gen2Select ||
                sensorType == PritenorDeviceContracts.Models.SensorTypeCode.Gen2Supreme ||
                sensorType == PritenorDeviceContracts.Models.SensorTypeCode.Gen2Mini)
            {
                Log.DebugFormat("Gen 2 sensor detected, adjusting image orientation...");
                transformGroup.Children.Add(new RotateTransform(180));
            }

            var transformedBitmap = new TransformedBitmap();
            // TransformedBitmap takes Source and Transform only between BeginInit and EndInit; the
            // transform is applied when EndInit runs.
            transformedBitmap.BeginInit();
            transformedBitmap.Source = bitmapSource;
            transformedBitmap.Transform = transformGroup;
            transformedBitmap.EndInit();

            var readImageResult = new ReadImageResult();
            
            readImageResult.ImageBitmapSource = transformedBitmap;
            readImageResult.SensorInfo = new SensorInfo();
            
            // Live sensor info is preferred; when it is missing or reports both dimensions as 0,
            // the fields come from the image's own sensor information, with Size taken from its
            // SensorSize field instead of the serial lookup.
            var sensorInfo = GetSensorInfo();
            if (sensorInfo == null || (sensorInfo.Height == 0 && sensorInfo.Width == 0))
            {
                readImageResult.SensorInfo.SerialNumber = imageTuple.Item2.PermanentInfo.SerialNumberAscii;
                readImageResult.SensorInfo.Size = (int)imageTuple.Item2.PermanentInfo.SensorSize;
                readImageResult.SensorInfo.Width = imageTuple.Item2.PermanentInfo.Width;
                readImageResult.SensorInfo.Height = imageTuple.Item2.PermanentInfo.Height;
                readImageResult.SensorInfo.Brand = GetSensorBrand(imageTuple.Item2.PermanentInfo.SerialNumberAscii, imageTuple.Item2.PermanentInfo.Oem);
                readImageResult.SensorInfo.Family = GetSensorFamily(imageTuple.Item2.PermanentInfo.SerialNumberAscii, (PritenorDeviceContracts.Models.SensorTypeCode)imageTuple.Item2.PermanentInfo.SensorType);
                readImageResult.SensorInfo.ModelName = GetSensorModel(imageTuple.Item2.PermanentInfo.SerialNumberAscii, imageTuple.Item2.PermanentInfo.SensorType, imageTuple.Item2.PermanentInfo.Oem);
            }
            else
            {
                // Reads the sensor information from the device a second time rather than reusing
                // the value checked above.
                readImageResult.SensorInfo = GetSensorInfo();
            }

            // Detached or unreadable parameters leave the mode at Unbinned.
            var pritenorParamInfo = PritenorDevice?.ReadParameters();
            readImageResult.BinningMode = pritenorParamInfo?.BinnedMode == PritenorDeviceContracts.Models.BinningMode.Binned
                ? BinningMode.Binned
                : BinningMode.Unbinned;

            return readImageResult;
        }

        /// <summary>
        /// Returns the module firmware package info
        /// </summary>
        public DevicePackageInfo GetDevicePackageInfo()
        {
            Log.DebugFormat("Extracting {0} from resource {1}",
                FirmwarePackageManifest.DEVICE_PACKAGE_ID_WIFI_MODULE, FirmwarePackageResourceName);

            // Opens the embedded package; the manifest is read from the zip in memory without
            // extracting files.
            using var firmwareStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(FirmwarePackageResourceName);

            var manifest = LoadFirmwarePackageManifestFromStream(firmwareStream);

            // Null when the manifest has no WiFi module package; the first matching package wins.
            var wifiPackageInfo =
                manifest.DevicePackages
                        .Where(p => p.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_WIFI_MODULE)
                        .Select(p => new DevicePackageInfo
                        {
                            Id = p.Id,
                            Version = p.Version
                        })
                        .FirstOrDefault();

            // Check device's FPGA version, if it's different then used by the module
            // Append FPGA version to module's version
            try
            {
                // When device and package versions are equal but the device FPGA differs from the
                // packaged FPGA, the FPGA version is appended. For example package "1.2.3", device
                // "1.2.3" with FPGA "4.0" and packaged FPGA "4.1" reports "1.2.3.4.1", so the
                // reported version no longer equals the device version.
                if (wifiPackageInfo != null)
                {
                    if (!string.IsNullOrEmpty(PritenorDevice?.Version))
                    {
                        if (PritenorDevice?.VersionFpga != null && !string.IsNullOrEmpty(PritenorDevice?.VersionFpga))
                        {
                            // System.Version accepts two to four numeric components; any other
                            // string throws here, the catch logs it and the version is returned
                            // unchanged.
                            var wifiVersion = new Version(PritenorDevice.Version);
                            var moduleVersion = new Version(wifiPackageInfo.Version);
                            if (wifiVersion == moduleVersion)
                            {
                                // The packaged FPGA version is the first file of the first
                                // FPGA-type device in the first WiFi module package, or null when
                                // any step finds nothing.
                                var fpgaVersion = manifest.DevicePackages
                                    .Where(p => p.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_WIFI_MODULE)
                                    .Select(p => p.Devices.FirstOrDefault(d => d.Type == FirmwarePackageManifest.DEVICE_TYPE_FPGA)?.Files.Select(f => f.Version).FirstOrDefault()).FirstOrDefault();

                                if (!string.IsNullOrEmpty(fpgaVersion))
                                {
                                    var itVersion = new Version(PritenorDevice.VersionFpga);
                                    var fileVersion = new Version(fpgaVersion);
                                    if (itVersion != fileVersion)
                                    {
                                        Log.Warn(
                                            $"The WiFi device firmware is current ({wifiPackageInfo.Version}), but the FPGA is outdated (expected: {fpgaVersion} found: {PritenorDevice.VersionFpga})");
                                        wifiPackageInfo.Version += "." + fpgaVersion;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("An exception occurred trying to compare WiFi FPGA Versions", e);
            }

            return wifiPackageInfo;
        }

        /// <summary>
        /// Returns the firmware package info for the embedded sensor
        /// </summary>
        public DevicePackageInfo GetSensorPackageInfo()
        {
            // A null serial means no sensor information is available and is reported as 404
            // NotFound to the web caller.
            var sensorSerial = PritenorDevice.SensorSerial;
            if (sensorSerial == null)
            {
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // The converter decides the generation from the serial; a null result is also reported
            // as 404.
            var sensorSerialization = _sensorSerializationConverter.GetSensorGeneration(sensorSerial);
            if (sensorSerialization == null)
            {
                Log.Error("GetSensorPackageInfo for WiFiDevice: No sensor connected");
                throw new HttpResponseException(HttpStatusCode.NotFound);
            }

            // Exactly "Gen1" selects the first-generation package; every other generation string
            // selects the second-generation package.
            var sensorPackageId = sensorSerialization == "Gen1"
                ? FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G1
                : FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G2;

            Log.DebugFormat("Extracting sensor id {0} from resource {1}", sensorPackageId, FirmwarePackageResourceName);

            using var firmwareStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(FirmwarePackageResourceName);

            var manifest = LoadFirmwarePackageManifestFromStream(firmwareStream);
            var wifiPackageInfo =
                manifest.DevicePackages
                        .Where(p => p.Id == sensorPackageId)
                        .Select(p => new DevicePackageInfo
                        {
                            Id = p.Id,
                            Version = p.Version
                        })
                        .FirstOrDefault();

            // Null when the embedded manifest contains no package with the chosen id.
            return wifiPackageInfo;
        }
        #endregion

        #region IUpgradeDevice

        /// <summary>
        /// Upgrades from the embedded package; an empty targetId upgrades every package, otherwise
        /// only packages whose id equals targetId.
        /// </summary>
        public bool UpgradeDevice(string targetId)
        {
            string firmwareFolder;
            using (var firmwareStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(FirmwarePackageResourceName))
            {
                // A missing or unreadable resource returns false before the battery check or any
                // extraction.
                if (firmwareStream == null || !firmwareStream.CanRead)
                {
                    Log.Error("UpgradeDevice called with invalid stream");
                    return false;
                }

                // An inadequate battery throws out of the method; the using block still disposes
                // the resource stream.
                CheckForAdequateBattery(BatteryStrengthPercentage, IsCharging);

                // Extract firmware files to the file folder
                firmwareFolder = ExtractFilesFromZippedPackage(firmwareStream);
                if (string.IsNullOrEmpty(firmwareFolder))
                {
                    Log.Error("Unable to extract firmware files for upgrade.");
                    return false;
                }
            }

            Log.InfoFormat("UpgradeDevice called for Pritenor with target Id: {0}", targetId);

            var success = false;
            try
            {
                // Failures inside the try, including a missing manifest file, return false, and
                // the finally block still deletes the extracted folder.
                var manifest = LoadFirmwarePackageManifestFromFolder(firmwareFolder);
                if (manifest == null)
                {
                    Log.Error("Unable to load manifest file");
                    return false;
                }

                var packagesToBeUpgraded = manifest.DevicePackages;

                if (!string.IsNullOrEmpty(targetId))
                {
                    Log.DebugFormat("Filtering firmware packages for target Id: {0}", targetId);

                    // FindAll keeps manifest order; when no package matches, the loop body never
                    // runs and the method returns false.
                    packagesToBeUpgraded = packagesToBeUpgraded
                        .FindAll(dp => dp.Id == targetId);
                }

                foreach (var devicePackage in packagesToBeUpgraded)
                {
                    // Packages are upgraded in manifest order and the first failure stops the run,
                    // so later packages are left untouched.
                    success = UpgradePackage(devicePackage, firmwareFolder);
                    if (success == false) { return false; }
                }

            }
            catch (Exception e)
            {
                Log.Error($"Exception occurred during UpgradeDevice", e);
                return false;
            }
            finally
            {
                Log.InfoFormat("Cleaning up firmware files from {0}", firmwareFolder);
                // Runs on every exit from the try, including the early returns, removing the
                // folder and everything extracted into it.
                Directory.Delete(firmwareFolder, true);
            }

            return success;
        }

        /// <summary>
        /// Upgrades the device from a Stream containing a firmware package.
        /// </summary>
        /// <param name="upgradeStream">the Stream contain the firmware package</param>
        public bool UpgradeDeviceFromFile(Stream upgradeStream)
        {
            // Upgrades from a caller-supplied zip; every manifest package is considered, with
            // sensor packages filtered by the connected sensor.
            Log.InfoFormat("UpgradeDevice called for Pritenor Device");
            if (upgradeStream == null || !upgradeStream.CanRead)
            {
                Log.Error("UpgradeDevice called with invalid stream");
                return false;
            }

            CheckForAdequateBattery(BatteryStrengthPercentage, IsCharging);

            // Extract files to the file folder
            var firmwareFolder = ExtractFilesFromZippedPackage(upgradeStream);
            if (string.IsNullOrEmpty(firmwareFolder))
            {
                Log.Error("Unable to extract firmware files for upgrade.");
                return false;
            }

            var success = false;
            try
            {
                var manifest = LoadFirmwarePackageManifestFromFolder(firmwareFolder);

                if (manifest == null)
                {
                    Log.Error("Unable to load manifest file");
                    return false;
                }

                // Non-sensor packages are always upgraded; sensor packages only run when they
                // match the connected sensor's generation.
                foreach (var devicePackage in manifest.DevicePackages)
                {
                    if (devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G1 ||
                        devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G2)
                    {
                        // Don't upgrade the wrong sensor type
                        var deviceInfo = GetDeviceInfo();
                        // No sensor according to GetDeviceInfo, or a null serial, skips the sensor
                        // package instead of failing the whole upgrade.
                        var sensorSerial = PritenorDevice?.SensorSerial;
                        if (!(deviceInfo?.HasSensor == true && sensorSerial != null))
                        {
                            continue;
                        }

                        var sensorSerialization = _sensorSerializationConverter.GetSensorGeneration(sensorSerial);
                        Log.Debug("Currently connected sensor generation: " + sensorSerialization);

                        // A G1 package needs the generation "Gen1" and a G2 package needs "Gen2";
                        // a G2 package with a "Gen1" sensor is skipped, while a G1 package with a
                        // "Gen1" sensor is upgraded.
                        if ((devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G1 &&
                             sensorSerialization != "Gen1") ||
                            (devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G2 &&
                             sensorSerialization != "Gen2"))
                        {
                            continue;
                        }
                    }

                    // When every package is skipped, success stays false and the method reports
                    // failure.
                    success = UpgradePackage(devicePackage, firmwareFolder);
                    if (success == false)
                    {
                        return false;
                    }
                }
            }
            catch (Exception e)
            {
                Log.Error("Exception occurred during UpgradeDevice", e);
                return false;
            }
            finally
            {
                Log.InfoFormat("Cleaning up firmware files from {0}", firmwareFolder);
                Directory.Delete(firmwareFolder, true);
            }

            return success;
        }

        #endregion

        #region Upgrade impl

        /// <summary>
        /// Upgrades the packages devices
        /// </summary>
        private bool UpgradePackage(FirmwarePackageManifest.DevicePackage devicePackage, string firmwareFolder)
        {
            // The WiFi module is upgraded as PAT firmware first and FPGA second, each followed by
            // a wait for completion; both device entries are looked up first, so a missing entry
            // aborts before anything is sent.
            if (devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_WIFI_MODULE)
            {
                var firmwarePackage = devicePackage;

                // FPGA firmware
                var fpgaDevice = firmwarePackage.Devices.FirstOrDefault(d => d.Type == FirmwarePackageManifest.DEVICE_TYPE_FPGA);
                if (fpgaDevice == null)
                {
                    Log.Error("FPGA Device firmware file could not be found");
                    return false;
                }

                // PAT firmware
                var patDevice = firmwarePackage.Devices.FirstOrDefault(d => d.Type == FirmwarePackageManifest.DEVICE_TYPE_PAT);
                if (patDevice == null)
                {
                    Log.Error("PAT Device firmware file could not be found");
                    return false;
                }

                try
                {
                    using var client = new HttpClient();

                    // Only the first file of each device entry is used, and its Path is relative
                    // to the extraction folder.
                    var firmwareFile = patDevice.Files.FirstOrDefault()?.Path;
                    if (firmwareFile == null)
                    {
                        Log.Error("PAT upgrade file could not be found in uploaded zip");
                        return false;
                    }

                    var firmwareFilePath = Path.Combine(firmwareFolder, firmwareFile);

                    Log.Info("Upgrading PAT Firmware using file: " + firmwareFilePath);

                    // PostFileStream returns null on transport failure and throws for non-success
                    // codes; here only exactly 200 OK counts as accepted. The last argument is the
                    // form field name that endpoint receives.
                    var uploadResponse = PostFileStream(client, CreateUrl(IPAddress, PritenorUpgradeFirmware), firmwareFilePath, "btnFirmwareFlash");
                    if (uploadResponse?.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        Log.Error($"Error sending PAT Firmware upgrade file: {uploadResponse?.StatusCode}");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Error during firmware upgrade: ", e);
                    return false;
                }

                Log.Info("Waiting for PAT to finish upgrade of PAT Firmware...");
                // The FPGA upload does not start until the device reports the PAT upgrade
                // finished; failure or timeout ends the package with false.
                var upgradeComplete = WaitForUpgradeComplete(IPAddress);
                if (upgradeComplete == false)
                {
                    Log.Error("Upgrade failed to complete");
                    return false;
                }

                try
                {
                    using var client = new HttpClient();

                    var fpgaFile = fpgaDevice.Files.FirstOrDefault()?.Path;

                    if (fpgaFile == null)
                    {
                        Log.Error("FPGA upgrade file could not be found in uploaded zip");
                        return false;
                    }

                    var fpgaFilePath = Path.Combine(firmwareFolder, fpgaFile);

                    Log.Info("Upgrading FPGA using file: " + fpgaFilePath);

                    // Same multipart upload as the PAT step, sent to the FPGA path with its own
                    // field name and a fresh HttpClient.
                    var uploadResponse = PostFileStream(client, CreateUrl(IPAddress, PritenorUpgradeFpga), fpgaFilePath, "btnFPGAUpgrade");
                    if (uploadResponse?.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        Log.Error($"Error sending FPGA upgrade file: {uploadResponse?.StatusCode}");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Error during FPGA upgrade: ", e);
                    return false;
                }

                Log.Info("Waiting for PAT to finish upgrade of FPGA...");
                // A second full wait, of up to five minutes, follows the FPGA upload.
                upgradeComplete = WaitForUpgradeComplete(IPAddress);
                if (upgradeComplete == false)
                {
                    Log.Error("Upgrade failed to complete");
                    return false;
                }
            }

            // A package whose id is neither the WiFi module nor a sensor id falls through both
            // branches and returns true without sending anything.
            if (devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G1 ||
                devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G2)
            {
                // A serial of "-1" or empty means no sensor and fails the package; a null serial
                // does not match either comparison and proceeds.
                if (PritenorDevice.SensorSerial == "-1" || PritenorDevice.SensorSerial == "")
                {
                    return false;
                }

                // Sensor firmware
                var sensorDevice =
                    devicePackage.Devices.FirstOrDefault(d => d.Type == FirmwarePackageManifest.DEVICE_TYPE_SENSOR);

                if (sensorDevice == null)
                {
                    Log.Error("Could not find a sensor device in the manifest");
                    return false;
                }

                try
                {
                    using var client = new HttpClient();

                    var firmwareFile = sensorDevice.Files.FirstOrDefault()?.Path;

                    if (firmwareFile == null)
                    {
                        Log.Error("Sensor upgrade file could not be found in uploaded zip");
                        return false;
                    }

                    var firmwareFilePath = Path.Combine(firmwareFolder, firmwareFile);

                    Log.Info("Upgrading sensor using file: " + firmwareFilePath);

                    // Sensor firmware goes to its own upload path, with the same rule that only
                    // 200 OK counts as accepted.
                    var uploadResponse = PostFileStream(client, CreateUrl(IPAddress, PritenorUpgradeSensorFirmware), firmwareFilePath, "btnFirmwareSensor");
                    if (uploadResponse?.StatusCode != System.Net.HttpStatusCode.OK)
                    {
                        Log.Error($"Error sending sensor upgrade file: {uploadResponse?.StatusCode}");
                        return false;
                    }
                }
                catch (Exception e)
                {
                    Log.Error($"Error during sensor upgrade: ", e);
                    return false;
                }

                Log.Info("Waiting for PAT to finish upgrade of sensor...");
                // Waits for the device to report the sensor upgrade done before the package is
                // counted as successful.
                var upgradeComplete = WaitForUpgradeComplete(IPAddress);
                if (upgradeComplete == false)
                {
                    Log.Error("Upgrade failed to complete");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Extracts the contents of a zip stream to a temporary folder
        /// </summary>
        /// <param name="zipStream">the zip stream containing the firmware files</param>
        /// <returns>the path of the temporary folder containing the firmware files</returns>
        private string ExtractFilesFromZippedPackage(Stream zipStream)
        {
            // Create a temporary directory where firmware files are extracted to
            var firmwareFolder = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());

            // The folder name is random under the temp path and ExtractToDirectory creates it; any
            // failure logs only the message and returns null, which callers treat as an extraction
            // failure.
            try
            {
                // Extract zip contents to folder
                using var archive = new ZipArchive(zipStream, ZipArchiveMode.Read);
                archive.ExtractToDirectory(firmwareFolder);
            }
            catch (Exception e)
            {
                Log.ErrorFormat("Failed to expand zip File: {0} ", e.Message);
                return null;
            }

            return firmwareFolder;
        }


        /// <summary>
        /// Loads the manifest file from a firmware folder
        /// </summary>
        /// <param name="firmwareFolder">the folder containing the firmware files</param>
        /// <returns>a firmware package manifest, if the file was found, descerialized and no exceptions happen.</returns>
        private FirmwarePackageManifest LoadFirmwarePackageManifestFromFolder(string firmwareFolder)
        {
            // The manifest must sit at the folder root; FileMode.Open throws when it is missing,
            // and that exception, like any deserialization error, propagates to the calling
            // upgrade method's catch.
            using var stream = new FileStream(Path.Combine(firmwareFolder, FirmwarePackageManifest.MANIFEST_FILENAME), FileMode.Open);
            var serializer = new XmlSerializer(typeof(FirmwarePackageManifest));

            return (FirmwarePackageManifest)serializer.Deserialize(stream);
        }

        /// <summary>
        /// Returns the full url to the device's WiFi icon
        /// </summary>
        private string GetDeviceIconUrl(string sensorModelName)
        {
            // Builds the icon URL from the resource path, the module icon path and a file name
            // chosen from the sensor model.
            var resourceVirtualPath = _webHostMapper.ResourceVirtualPath;

            // The default icon is used when the model is empty or not found in the module's icon
            // map.
            var iconFileName = "WiFiPAT.png";
            if (!string.IsNullOrEmpty(sensorModelName) &&
                PritenorDeviceModule.IconResourceMap.TryGetValue(sensorModelName, out var fileName))
            {
                iconFileName = fileName;

                // Keep only the last two components of the resource name so the icon is loaded
                // from the plugin's own image resources
                var components = fileName.Split('.'); 
                // Only the last two dot-separated parts are kept; a mapped name
                // "A.B.Images.Icon.png" splits into five parts, the first three are skipped and
                // "Icon.png" remains.
                if (components.Length > 2)
                {
                    iconFileName = String.Join(".",
                        components.SkipWhile((val, index) => index < components.Length - 2));
                }
            }

            // Parts are joined without separators, so the resource path and IconPath have to carry
            // their own slashes.
            return _webHostMapper.MapVirtualToAbsoluteUrl(resourceVirtualPath + PritenorDeviceModule.IconPath + iconFileName);
        }

        /// <summary>
        /// Called when image status changed
        /// </summary>
        private void OnPritenorImageStatusChanged(object sender, PritenorDeviceContracts.StatusChangedEventArgs args)
        {
            // The device's event arguments are ignored; the mapped ImageStatus is re-read and
            // raised with this instance as sender, and the empty default handler makes raising
            // work with no subscribers.
            OnImageStatusChanged(this, new StatusChangedEventArgs(ImageStatus));
        }

        /// <summary>
        /// Gets the Sensor Brand
        /// </summary>
        /// <param name="serialNumber">Sensor serial number</param>
        /// <param name="oemCode">OEM code, if it's 1 device is a OEM device</param>
        /// <returns>Sensor band, null when there's not serialNumber</returns>
        private string GetSensorBrand(string serialNumber, byte oemCode)
        {
            // Checks run in order: empty serial gives null, the Transoral OEM code gives a fixed
            // brand, and everything else is resolved by the converter.
            var oem = (PritenorDeviceContracts.Models.OemCode)oemCode;

            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            if (oem == PritenorDeviceContracts.Models.OemCode.Transoral)
            {
                return "XIOS";
            }
            return _sensorSerializationConverter.GetSensorBrand(serialNumber);
        }

        /// <summary>
        /// Returns the sensor's family
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="sensorType"></param>
        /// <returns></returns>
        private string GetSensorFamily(string serialNumber, PritenorDeviceContracts.Models.SensorTypeCode sensorType)
        {
            // Select and Supreme type codes of either generation fix the family; other codes, such
            // as Gen1Elite or Gen2Mini, fall back to the converter.
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            if (sensorType == PritenorDeviceContracts.Models.SensorTypeCode.Gen1Select ||
                sensorType == PritenorDeviceContracts.Models.SensorTypeCode.Gen2Select)
            {
                return "Select";
            }

            if (sensorType == PritenorDeviceContracts.Models.SensorTypeCode.Gen1Supreme ||
                sensorType == PritenorDeviceContracts.Models.SensorTypeCode.Gen2Supreme)
            {
                return "Supreme";
            }

            return _sensorSerializationConverter.GetSensorFamily(serialNumber);
        }

        /// <summary>
        /// Returns the sensor's model
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <param name="sensorTypeCode"></param>
        /// <param name="oemCode"></param>
        /// <returns></returns>
        private string GetSensorModel(string serialNumber, byte sensorTypeCode, byte oemCode)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            // The brand is resolved through GetSensorBrand, so the OEM code can override the
            // converter's brand before the model is chosen.
            var sensortype = (PritenorDeviceContracts.Models.SensorTypeCode)sensorTypeCode;
            var brand = GetSensorBrand(serialNumber, oemCode);

            // Each of the two known brands maps Select and Supreme type codes to fixed model
            // names; other brand and type combinations fall through to the converter lookup.
            if (brand == "XIOS")
            {
                if (sensortype == PritenorDeviceContracts.Models.SensorTypeCode.Gen1Select ||
                    sensortype == PritenorDeviceContracts.Models.SensorTypeCode.Gen2Select)
                {
                    return "Xios XG Select";
                }

                if (sensortype == PritenorDeviceContracts.Models.SensorTypeCode.Gen1Supreme ||
                    sensortype == PritenorDeviceContracts.Models.SensorTypeCode.Gen2Supreme)
                {
                    return "Xios XG Supreme";
                }
            }
            else if (brand == "Melretra")
            {
                if (sensortype == PritenorDeviceContracts.Models.SensorTypeCode.Gen1Select ||
                    sensortype == PritenorDeviceContracts.Models.SensorTypeCode.Gen2Select)
                {
                    return "Melretra Elite";
                }

                if (sensortype == PritenorDeviceContracts.Models.SensorTypeCode.Gen1Supreme ||
                    sensortype == PritenorDeviceContracts.Models.SensorTypeCode.Gen2Supreme)
                {
                    return "Melretra 33";
                }
            }

            return _sensorSerializationConverter.GetSensorModel(serialNumber);
        }

        /// <summary>
        /// Serial-only lookup of the model through the converter, with the same empty-serial guard.
        /// </summary>
        private string GetSensorModel(string serialNumber)
        {
            if (string.IsNullOrEmpty(serialNumber))
            {
                return null;
            }

            return _sensorSerializationConverter.GetSensorModel(serialNumber);
        }

        /// <summary>
        /// Returns the sensor's size
        /// </summary>
        /// <param name="serialNumber"></param>
        /// <returns></returns>
        private int GetSensorSize(string serialNumber)
        {
            // Empty serial gives size 0, matching the default used when no sensor is connected.
            if (string.IsNullOrEmpty(serialNumber))
            {
                return 0;
            }
            return _sensorSerializationConverter.GetSensorSize(serialNumber);
        }

        /// <summary>
        /// Loads a firmware package manifest given streaming data.
        /// </summary>
        /// <param name="stream">the stream containing the firmware package</param>
        /// <returns>the FirmwarePackageManifest instance</returns>
        private FirmwarePackageManifest LoadFirmwarePackageManifestFromStream(Stream stream)
        {
            // Entry FullName includes folder names, so the case-insensitive match only finds a
            // manifest at the zip root; a missing entry or a deserialization failure returns null.
            using var archive = new ZipArchive(stream, ZipArchiveMode.Read);
            var manifest = archive.Entries.FirstOrDefault(it =>
                it.FullName.Equals(FirmwarePackageManifest.MANIFEST_FILENAME,
                    StringComparison.InvariantCultureIgnoreCase));

            if (manifest == null)
            {
                return null;
            }

            using var manifestStream = manifest.Open();
            try
            {
                var serializer = new XmlSerializer(typeof(FirmwarePackageManifest));
                return (FirmwarePackageManifest)serializer.Deserialize(manifestStream);
            }
            catch (Exception e)
            {
                Log.Error("Cannot load manifest file", e);
            }

            return null;
        }

        /// <summary>
        /// Returns the sensor's generation, null when generation type is invalid
        /// </summary>
        /// <param name="sensorType">Sensor type as a byte</param>
        /// <returns>Gen1, Gen2 or null</returns>
        private String GetSensorGeneration(byte sensorType)
        {
            // Generation comes from the type code alone: Gen1 Select, Supreme and Elite give
            // "Gen1", Gen2 Select, Supreme and Mini give "Gen2", and any other byte gives null.
            switch ((PritenorDeviceContracts.Models.SensorTypeCode)sensorType)
            {
                case PritenorDeviceContracts.Models.SensorTypeCode.Gen1Select:
                case PritenorDeviceContracts.Models.SensorTypeCode.Gen1Supreme:
                case PritenorDeviceContracts.Models.SensorTypeCode.Gen1Elite:
                    return "Gen1";
            }

            switch ((PritenorDeviceContracts.Models.SensorTypeCode)sensorType)
            {
                case PritenorDeviceContracts.Models.SensorTypeCode.Gen2Select:
                case PritenorDeviceContracts.Models.SensorTypeCode.Gen2Supreme:
                case PritenorDeviceContracts.Models.SensorTypeCode.Gen2Mini:
                    return "Gen2";
            }

            return null;
        }

        #endregion

        #region Device Api Proxy Methods

        /// <summary>
        /// Sends one file as a single multipart part and blocks until the response arrives; returns
        /// null when no boundary is found or the request fails, and throws for a non-success
        /// status.
        /// </summary>
        private static HttpResponseMessage PostFileStream(HttpClient client, string url, string filePath, string name)
        {
            var response = new HttpResponseMessage();

            var form = new MultipartFormDataContent();

            using (var fileStream = File.Open(filePath, FileMode.Open))
            using (var streamContent = new StreamContent(fileStream))
            {
                var fileName = Path.GetFileName(filePath);

                // Name and file name are wrapped in quotes explicitly, so the part header carries
                // the quoted field name each endpoint expects.
                streamContent.Headers.ContentDisposition = new ContentDispositionHeaderValue("form-data")
                {
                    Name = "\"" + name + "\"",
                    FileName = "\"" + fileName + "\""
                };

                streamContent.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
                form.Add(streamContent);

                // This line of code fixes a disruption of the message. The boundary is added with quotation.
                var boundary = form.Headers.ContentType.Parameters.FirstOrDefault(p => p.Name == "boundary");
                // Without a boundary parameter nothing is sent and null is returned.
                if (boundary == null)
                {
                    Log.Error("Unable to remove quotes from boundary");
                    return null;
                }
                boundary.Value = boundary.Value.Replace("\"", String.Empty);

                try
                {
                    // The request runs synchronously; an exception from Wait, including a wrapped
                    // network failure, is logged and turned into a null response.
                    var postTask = client.PostAsync(url, form);
                    postTask.Wait();
                    response = postTask.Result;
                }
                catch (Exception e)
                {
                    Log.Error(e);
                    return null;
                }
            }

            // A non-success status throws HttpRequestException here; UpgradePackage catches it and
            // fails that step.
            response.EnsureSuccessStatusCode();

            return response;
        }

        /// <summary>
        /// Utility helper method that waits for the device to complete an upgrade seqeunce.
        /// </summary>
        /// <param name="ipAddress">The IP Address of the Pritenor device/</param>
        /// <returns>true, if the upgrade completed succesfully, false if otherwise</returns>
        private bool? WaitForUpgradeComplete(string ipAddress)
        {
            // Polls the device's result endpoint until it reports success or failure or five
            // minutes pass, and returns true or false; a timeout also returns false.
            bool? upgradeCompleteWithSuccess = null;
            var timeToWait = TimeSpan.FromMinutes(5);

            var endWaitTime = DateTime.Now + timeToWait;
            int status = -1;
            using var httpClient = new HttpClient();

            var url = CreateUrl(ipAddress, PritenorUpgradeResult);
            // With a 1.5 second pause per attempt, five minutes allow at most about 200 polls,
            // fewer when requests are slow.
            while (DateTime.Now < endWaitTime && upgradeCompleteWithSuccess == null)
            {
                try
                {
                    var responseTask = httpClient.GetStringAsync(url);
                    responseTask.Wait();
                    var response = responseTask.Result;

                    if (response != null)
                    {
                        // Newlines are removed so a body such as "0\n" parses as the integer 0.
                        response = response.Replace("\n", "");
                        if (int.TryParse(response, out status))
                        {
                            // 0 ends the wait with success and 1 with failure; 2 (in progress), 3
                            // (done, reboot pending) and any other number keep polling.
                            switch (status)
                            {
                                case 0:
                                    Log.Info("PAT finished an upgrade and is ready for use again");
                                    upgradeCompleteWithSuccess = true;
                                    break;
                                case 1:
                                    Log.Error("An error occurred during the upgrade process.");
                                    upgradeCompleteWithSuccess = false;
                                    break;
                                case 2:
                                    Log.Debug("PAT Upgrade in process...");
                                    break;
                                case 3:
                                    Log.Info("PAT upgrade completed successfully. The device will reboot soon...");
                                    break;
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    // While the device reboots the request fails; the error is logged and polling
                    // continues until the deadline.
                    Log.Error("Could not get upgrade_result, device possibly rebooting: " + e.Message);
                }

                // The pause also runs after the deciding poll, so a finished upgrade returns about
                // 1.5 seconds later.
                Thread.Sleep(1500);
            }

            // Reaching the deadline without a decision counts as failure, so the method never
            // returns null.
            if (!upgradeCompleteWithSuccess.HasValue)
            {
                Log.Warn("Timeout expired while waiting for device after upgrade");
                upgradeCompleteWithSuccess = false;
            }
            Log.Debug($"Finished waiting for device after upgrade with success: {upgradeCompleteWithSuccess} and status: {status}");

            return upgradeCompleteWithSuccess;
        }

        private string CreateUrl(string endPointUrl,
            string apiUrl)
        {
            return string.Format("http://{0}/{1}", endPointUrl, apiUrl);
        }

        /// <summary>
        /// Convert the battery strength percentage to a Battery Level.
        /// </summary>
        private BatteryLevel BatteryLevel
        {
            get
            {
                // The percentage is already clamped to at least 0; for example 70 gives High, 40
                // gives Medium and 10 gives Low, with 66 and 33 as the inclusive lower bounds.
                var batteryStrengthPercentage = BatteryStrengthPercentage;
                if (batteryStrengthPercentage >= 66.0)
                {
                    return BatteryLevel.High;
                }
                if (batteryStrengthPercentage >= 33.0 && batteryStrengthPercentage < 66.0)
                {
                    return BatteryLevel.Medium;
                }

                return BatteryLevel.Low;
            }
        }

        #endregion Device Api Proxy Methods
    }
}
