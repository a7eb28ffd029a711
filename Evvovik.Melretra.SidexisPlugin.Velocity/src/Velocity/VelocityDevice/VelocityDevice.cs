/*
 * Adapts one USB imaging interface and its attached sensor to the plugin's device, diagnostics and
 * upgrade contracts. Attach installs a VelocityUsbDevice and starts PollStatusThread. That thread
 * blocks for status interrupts and feeds each status, in order, into VelocityUsbStatus. The
 * VelocityUsbStatus setter runs UpdateImageStatus, which maps device state to ImageStatus, sets
 * the LED, and builds or clears a cache of device info, sensor info and calibration data.
 * ReadImage and the diagnostic tests depend on that cache. The upgrade methods extract a firmware
 * zip, deserialize its XML manifest and upload each package's files, then clear the cache and wait
 * for the device to re-enumerate. The poll thread, background tasks and API callers all share the
 * status, cache fields and thread fields, and only Attach takes a lock.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Serialization;

using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.Settings;
using Evvovik.Melretra.SidexisPlugin.Contracts.FleetManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.SensorSerialization;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using Evvovik.Melretra.SidexisPlugin.Velocity.Contracts;
using Evvovik.Melretra.SidexisPlugin.Velocity.Contracts.FirmwarePackage;
using Evvovik.Melretra.SidexisPlugin.Velocity.Calibration.Contracts;
using Evvovik.Melretra.SidexisPlugin.Velocity.VelocityHost;
using Evvovik.Melretra.SidexisPlugin.Velocity.VelocityHost.Protocol;
using Evvovik.Melretra.SidexisPlugin.VelocityDevice;

using IDevice = Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement.IDevice;
using IUpgradeDevice = Evvovik.Melretra.SidexisPlugin.Contracts.DeviceUpgrade.IUpgradeDevice;
using DevicePackageInfo = Evvovik.Melretra.SidexisPlugin.Contracts.DeviceUpgrade.DevicePackageInfo;

using BinningMode = Evvovik.Melretra.SidexisPlugin.Types.Acquisition.BinningMode;


#endregion

namespace Evvovik.Melretra.SidexisPlugin.Velocity.VelocityDevice
{
  /// <summary>
  /// Wrapper implementation of the IDevice interface for the Velocity device
  /// </summary>
  public class VelocityDevice : IDevice, IDisposable, IVelocityDiagnostics, IUpgradeDevice
  {
    #region Fields

    private static readonly ILog Log = LogManager.GetLogger(typeof(VelocityDevice));

    /// <summary>
    /// Collaborators supplied by the constructor. None is null-checked here, so each method that
    /// reaches one assumes it was provided.
    /// </summary>
    private readonly ISensorSerializationConverter _sensorSerializationConverter;
    private readonly ISettingsManager _settingsManager;
    private readonly ICalibrationFactory _calibrationFactory;
    private readonly ICalibrator _calibrator;
    private readonly IDeviceManager _deviceManager;
    private readonly IWebHostMapper _webHostMapper;
    private readonly IFleetManager _fleetManager;
    /// <summary>
    /// Backing field for DeviceStatus. Its setter also notifies the device manager, so assign
    /// through the property when the change must be announced.
    /// </summary>
    private DeviceStatus _deviceStatus;
    /// <summary>
    /// Backing field for ImageStatus. Every assignment through the property raises
    /// OnImageStatusChanged, even when the value is unchanged.
    /// </summary>
    private ImageStatus _imageStatus;
    /// <summary>
    /// Serializes Attach and Detach only. Other members read and write _velocityUsbDevice and the
    /// cache fields without taking this lock.
    /// </summary>
    private object _lockAttach = new object();

    /// <summary>
    /// The interface currently attached, or null after Detach. Most members check it for null
    /// before talking to the hardware.
    /// </summary>
    private VelocityUsbDevice _velocityUsbDevice;
    /// <summary>
    /// Last status the device reported. It is written by the poll thread's continuation chain and
    /// by direct reads in Attach, Initialize, VerifyVelocityUsbInitialized and UpgradePackage.
    /// </summary>
    private VelocityDeviceStatus _velocityUsbStatus;

    /// <summary>
    /// Manifest resource name of the embedded firmware zip. GetDevicePackageInfo,
    /// GetSensorPackageInfo and UpgradeDevice each open a fresh stream on it.
    /// </summary>
    private static readonly string FirmwarePackageResourceName = "Evvovik.Melretra.SidexisPlugin.Velocity.VelocityDevice.Resources.Velocity.Firmware.zip";

    /// <summary>
    /// Milliseconds that Initialize, GetDeviceInfo and GetSensorInfo let
    /// VerifyVelocityUsbInitialized wait for the state to rise above Idle.
    /// </summary>
    private const int InitializationTimeout = 15000;
    /// <summary>
    /// Milliseconds ResetDeviceAndWait sleeps after a reset before it starts looking for the
    /// re-enumerated device.
    /// </summary>
    private const int ResetDeviceTimeout = 5000;
    /// <summary>
    /// Cache group: raw device info, raw sensor info, raw calibration bytes and the calibration
    /// built from them. ClearCachedSensorData empties all four together, and IsSensorDataCached
    /// requires all four to be present.
    /// </summary>
    private VelocityDeviceInfo _cachedVelocityDeviceInfo;
    private VelocitySensorInfo _cachedVelocitySensorInfo;
    private byte[] _cachedCalibrationData;
    private ICalibrationInfo _calibrationInfo;
    /// <summary>
    /// Setting key built from the module's device type. Attach reads it with a default of "false"
    /// and enables debug listening only for the exact, case-sensitive value "true".
    /// </summary>
    private readonly string ENABLE_FIRMWARE_LOG_KEY = VelocityDeviceModule.DeviceType + ".EnableFirmwareLog";

    /// <summary>
    /// Poll thread and its cancellation source. PollStatusThread creates a new source each time it
    /// starts, so Cancel only reaches a thread that has already run its first lines.
    /// </summary>
    private Thread _statusThread;
    private CancellationTokenSource _cancellationTokenSource;

    /// <summary>
    /// Set once Dispose(bool) has run, so repeated Dispose calls do nothing.
    /// </summary>
    private bool _disposed;

    /// <summary>
    /// Starts with an empty handler so the ImageStatus setter can raise the event with no
    /// subscribers and no null check.
    /// </summary>
    public event EventHandler<StatusChangedEventArgs> OnImageStatusChanged = (d, e) => { };
    #endregion

    #region Constructor

    /// <summary>
    /// Initializes a new instance of the <see cref="VelocityDevice"/> class.
    /// </summary>
    public VelocityDevice(string devicePath, string id, ISensorSerializationConverter sensorSerializationConverter, ISettingsManager settingsManager, ICalibrationFactory calibrationFactory, ICalibrator calibrator, IDeviceManager deviceManager, IWebHostMapper webHostMapper, IFleetManager fleetManager)
    {
      // Collaborators are stored before Attach runs, because Attach subscribes to _settingsManager
      // and its status updates call _deviceManager and _calibrationFactory.
      _sensorSerializationConverter = sensorSerializationConverter;
      _settingsManager = settingsManager;
      _calibrationFactory = calibrationFactory;
      _calibrator = calibrator;
      _deviceManager = deviceManager;
      _webHostMapper = webHostMapper;
      _fleetManager = fleetManager;

      // DeviceId must be set before Attach, since the DeviceStatus setter sends notifications
      // keyed by this id.
      DeviceId = id;
      // Placeholder name. GetDeviceInfo returns the sensor's model and serial in its Name instead
      // whenever sensor info is available.
      DeviceName = "AE Sensor USB Interface";

      // Create the velocity usb device class
      Attach(VelocityUsbDevice.CreateDevice(devicePath));
    }

    /// <summary>
    /// Replaces the attached interface: it stops polling, tears down any previous device, then
    /// installs the new one and starts polling again. Passing null performs only the teardown,
    /// which is how Detach works.
    /// </summary>
    internal void Attach(VelocityUsbDevice velocityUsbDevice)
    {
      // The lock keeps an external Detach and the poll thread's own Detach, which runs when
      // polling ends unexpectedly, from tearing down the same device twice.
      lock (_lockAttach)
      {
        // Cancel the polling thread 
        if (_statusThread != null)
        {
          // The thread is not waited for here. It ends when WaitForStatus observes the token, and
          // nulling the field lets Initialize start a replacement.
          _cancellationTokenSource.Cancel();
          _statusThread = null;
        }

        // Cleanup any other device that was connected
        if (_velocityUsbDevice != null)
        {
          Log.Info("Removing existing VelocityUsbDevice.");
          // Unsubscribe first, so a later setting change cannot drive the LED on a device that is
          // about to be disposed.
          _settingsManager.OnSettingChanged -= OnSettingChanged;
          // The LED is switched off while the handle is still open, because after Dispose the
          // device can no longer be reached.
          _velocityUsbDevice.SetLedState((int)UsbLedStatus.OffState);
          _velocityUsbDevice.Dispose();
          _velocityUsbDevice = null;
          ClearCachedSensorData();
          _cachedVelocityDeviceInfo = null;

          // These assignments broadcast StatusChanged and raise OnImageStatusChanged, so listeners
          // see the unplug before any new device is attached.
          DeviceStatus = DeviceStatus.NotPlugged;
          ImageStatus = ImageStatus.NoHardware;
        }

        // Attach the new device
        if (velocityUsbDevice != null)
        {
          // DevicePath is read here and again by PollStatusThread, which opens its own handle on
          // the same path.
          Log.Info("Attaching VelocityUsbDevice with path: " + velocityUsbDevice.DevicePath);

          // Attach the new device and start polling for status updates
          _velocityUsbDevice = velocityUsbDevice;
          // Every setting change calls UpdateConnectivityLed, so the LED follows changes such as
          // the server name becoming configured.
          _settingsManager.OnSettingChanged += OnSettingChanged;
          // The thread reads _velocityUsbDevice.DevicePath on start, so the field must already
          // hold the new device. As a background thread it does not keep the process alive.
          _statusThread = new Thread(PollStatusThread) { IsBackground = true };
          _statusThread.Start();

          //Ensure that we are initialized
          _velocityUsbStatus = _velocityUsbDevice.GetStatus();
          // With a sensor already connected, this call can start the asynchronous cache build and
          // the SensorAdded notification.
          UpdateImageStatus(_velocityUsbStatus);
          // With no wait time, this only asks the device to Initialize when its state is below
          // Enabled, and returns at once. Its result is not checked before DeviceStatus becomes
          // Ready.
          VerifyVelocityUsbInitialized();

          string deviceDebugMessages = _settingsManager.GetSetting(ENABLE_FIRMWARE_LOG_KEY, "false");
          if (deviceDebugMessages == "true")
          {
            // Both debug sources are requested together as one combined flag value.
            int debugFlag = (int)(DebugFlags.FirmwareDebugMessages | DebugFlags.ApplicationDebugMessages);
            velocityUsbDevice.ListenForDebugMessages(true, debugFlag);
          }


          DeviceStatus = DeviceStatus.Ready;
        }
      }
    }


    /// <summary>
    /// Equivalent to attaching nothing: polling is cancelled, the device is disposed, the cache is
    /// cleared, and the statuses become NotPlugged and NoHardware.
    /// </summary>
    internal void Detach()
    {
      Attach(null);
    }


    #endregion Constructor

    #region IDisposable Implementation

    /// <summary>
    /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
    /// </summary>
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Releases unmanaged and - optionally - managed resources.
    /// </summary>
    /// <param name="disposing">
    /// 	<c>true</c> to release both managed and unmanaged resources; <c>false</c> to release only unmanaged resources.
    /// </param>
    private void Dispose(bool disposing)
    {
      if (!_disposed)
      {
        if (disposing)
        {
          // Cancel the polling thread
          if (_statusThread != null)
          {
            // Because _statusThread is nulled here, the Detach below skips its own cancel step and
            // only tears down the device and the statuses.
            _cancellationTokenSource.Cancel();
            _statusThread = null;
          }

          ClearCachedSensorData();
        }

        // Detach runs whether or not disposing is true. It disposes the USB device and sends
        // notifications through _deviceManager.
        Detach();
        _disposed = true;
      }
    }

    #endregion IDisposable Implementation

    #region IDevice implementation

    /// <summary>
    /// Gets the device id.  Device id is expected to remain with a physical device connection.
    /// </summary>
    /// <value>The device id.</value>
    public string DeviceId { get; private set; }

    /// <summary>
    /// Gets the device type.
    /// </summary>
    /// <value>The type of the device.</value>
    public string DeviceType
    {
      get { return VelocityDeviceModule.DeviceType; }
    }

    /// <summary>
    /// Gets the device name.  There may be multiple instances of each device type.  The device name
    /// will be assigned during a discovery operation.  If the device doesn't have a unique name,
    /// the device type may be used.
    /// </summary>
    /// <value>The name of the device.</value>
    public string DeviceName { get; private set; }

    /// <summary>
    /// Gets the overall status of the device that best describes whether an operator should
    /// move forward and use the device.
    /// </summary>
    public DeviceStatus DeviceStatus
    {
      get
      {
        return _deviceStatus;
      }
      set
      {
        _deviceStatus = value;
        Log.Info(string.Format("Device status changed to {0}", _deviceStatus));
        // Every assignment sends a notification, even when the value did not change, so callers
        // should avoid redundant sets.
        _deviceManager.SendDeviceChangedNotification(this.DeviceId, DeviceModification.StatusChanged);
      }
    }

    /// <summary>
    /// Determines the image aquisition status of this device.
    /// </summary>
    public ImageStatus ImageStatus
    {
      get { return _imageStatus; }
      internal set
      {
        _imageStatus = value;
        // Raised on whichever thread assigns the status: API callers, the poll continuation chain
        // or the cache-building task. Handlers must cope with any of them.
        OnImageStatusChanged(this, new StatusChangedEventArgs(_imageStatus));
      }
    }

    /// <summary>
    /// Indicates whether the sensor is ready to take an image or not.
    /// </summary>
    public bool ExposureReadiness
    {
      get
      {
        // True only while the last known state equals Running. A null status compares unequal, so
        // the result is false.
        return VelocityUsbStatus?.State == (byte)VelocityState.Running;
      }
      set
      {
        if (value)
        {
          // Enabling without calibration would produce uncalibrated readiness, so the request is
          // dropped with a warning and the device is not touched.
          if (_calibrationInfo == null)
          {
            Log.Warn("Attempted to enabled exposure without Calibration data");
            return;
          }
          // Event detection is switched on only from Enabled, and switched off only from Running.
          // Requests in any other state are silently ignored.
          if (VelocityUsbStatus?.State == (byte)VelocityState.Enabled)
          {
            _velocityUsbDevice?.SetEventDetection(true);
          }
        }
        else if (VelocityUsbStatus?.State == (byte)VelocityState.Running)
        {
          _velocityUsbDevice?.SetEventDetection(false);
        }
      }
    }

    /// <summary>
    /// The binning mode of the device.
    /// </summary>
    /// <remarks>
    /// This property can't be written.
    /// </remarks>
    public BinningMode? Binning
    {
      get
      {
        // Returns null unless a device, a status and cached sensor info are all present. A Binning
        // value of 0 maps to Unbinned and any other value to Binned.
        if (_velocityUsbDevice != null && _velocityUsbStatus?.Binning != null
          && _cachedVelocitySensorInfo != null)
        {
          return (_velocityUsbStatus.Binning == 0) ? BinningMode.Unbinned : BinningMode.Binned;
        }
        return null;
      }
    }

    /// <summary>
    /// Chooses the binning the sensor family should use, and changes the device only when that
    /// differs from the current status. "Supreme" follows the requested mode, "Select" is always
    /// binned, and every other family ends up unbinned. For example, a Supreme sensor asked for
    /// Binned while the status reports Binning 0 gives binning=true and isCurrentlyBinned=false.
    /// The cache is then rebuilt around SetBinning(true).
    /// </summary>
    public bool TryUpdateSensorBinning(BinningMode newBinningMode)
    {
      var binning = false;
      // GetSensorInfo fills the sensor cache if needed and returns null when no device or sensor
      // is present.
      var sensorInfo = GetSensorInfo();
      if (sensorInfo == null)
      {
        Log.Error("TryUpdateSensorBinning - Unable to retrieve sensor info (no sensor attached?)");
        return false;
      }
      if (string.IsNullOrEmpty(sensorInfo.Family))
      {
        Log.Error("Unable to determine sensor family");
        return false;
      }

      Log.Debug("TryUpdateSensorBinning - Sensor family: " + sensorInfo.Family);

      if (sensorInfo.Family == "Supreme")
      {
        Log.Debug($"TryUpdateSensorBinning - Supreme preference binning mode: {newBinningMode}");
        binning = newBinningMode == BinningMode.Binned;
      }
      else if (sensorInfo.Family == "Select")
      {
        Log.Debug($"TryUpdateSensorBinning - SelectFamily uses binning mode");
        binning = true;
      }

      // Only a Binning value of exactly 1 counts as currently binned in this comparison.
      Log.Debug($"TryUpdateSensorBinning - Should use binning: {binning}, Current Binned Mode: {VelocityUsbStatus.Binning}");
      // Don't overwrite the binning state if we don't have to
      bool isCurrentlyBinned = VelocityUsbStatus.Binning == 1;
      if (binning != isCurrentlyBinned)
      {
        // Calibration info depends on binning, so the cache is dropped before the mode changes and
        // cannot be paired with the wrong mode.
        ClearCachedSensorData();
        // With no device, the null-conditional yields null rather than false, so the method
        // continues and CreateCachedSensorData then does nothing.
        if (_velocityUsbDevice?.SetBinning(binning) == false)
        {
          return false;
        }
        // The rebuild calls GetDeviceInfo and GetSensorInfo with empty caches, which read a fresh
        // status, so calibration is built for the binning the device now reports.
        CreateCachedSensorData();
      }

      return true;
    }

    /// <summary>
    /// Initializes the device.  This can be used to add resources or startup the device if it is shut down.
    /// </summary>
    /// <returns>
    /// 	<c>true</c> if successfully initialized; otherwise, <c>false</c>.
    /// </returns>
    public bool? Initialize()
    {
      // Initialize returns only true or false. Null is never returned from this body even though
      // the type allows it.
      if (_velocityUsbDevice == null)
      {
        return false;  // Device isn't plugged in
      }

      // re-init polling thread if required
      if (_statusThread == null)
      {
        // Restarts polling when the thread has ended, for example after WaitForStatus returned
        // null or after a firmware upgrade path cleared the field.
        _statusThread = new Thread(PollStatusThread) { IsBackground = true };
        _statusThread.Start();
      }

      // A null status keeps the previous one, so the state checks below may use a stale value.
      VelocityDeviceStatus status = _velocityUsbDevice?.GetStatus();
      if (status != null)
      {
        VelocityUsbStatus = status;
      }

      if (VelocityUsbStatus?.State == (int)VelocityState.ExposureError ||
          VelocityUsbStatus?.State == (int)VelocityState.Busy)
      {
        // Error and busy states get an FPGA reset with a 3000 ms settle delay. The return value
        // then treats the device as initialized when verification passes with a 15 s wait, or when
        // the last known state is above 0.
        ResetFpgaAndWait(3000);
      }
      
      // Wait for init to complete or time out
      return VerifyVelocityUsbInitialized(InitializationTimeout) || VelocityUsbStatus?.State > 0;
    }

    /// <summary>
    /// Uninitializes the device.  This can be used to release resources, and set the device
    /// to a low-power state for reactivation.
    /// </summary>
    /// <returns>
    /// 	<c>false</c> if an error occurred while shutting down, otherwise <c>true</c>
    /// </returns>
    public bool Uninitialize()
    {
      // Only turns event detection off, and only if the state is Running. Nothing is released and
      // the result is always true.
      ExposureReadiness = false;
      return true;
    }

    /// <summary>
    /// Gets the device info.
    /// </summary>
    /// <returns></returns>
    public DeviceInfo GetDeviceInfo()
    {
      // Builds a DeviceInfo from cached raw device info and from GetSensorInfo. Any exception is
      // logged and yields null.
      try
      {

        // The raw device info is read from hardware once. It is read again only after
        // ClearCachedSensorData empties the cache.
        if (_cachedVelocityDeviceInfo == null && _velocityUsbDevice != null)
        {
          Log.Debug("Velocity Device Info cache empty, getting data now");
          // If initialization does not finish, the cache stays empty and the info below is still
          // returned, but with an empty version string.
          if (VerifyVelocityUsbInitialized(InitializationTimeout))
          {
            _cachedVelocityDeviceInfo = _velocityUsbDevice?.GetDeviceInfo();
            if (_cachedVelocityDeviceInfo == null)
            {
              Log.Error("Error - unable to retrieve device info");
              return null;
            }
          }
        }

        string firmwareVersionString = string.Empty;
        if (_cachedVelocityDeviceInfo != null)
        {
          // Velocity ReadDeviceInfo returns Major.Minor.Build in three different bytes.
          int majorVersion = (_cachedVelocityDeviceInfo.FirmwareVersion >> 8) & 0xFF;
          // The firmware version is packed with major in the high byte and minor in the low byte.
          // For example, FirmwareVersion 0x0203 with build 45 gives major 2, minor 3 and the
          // string "2.3.45".
          int minorVersion = (_cachedVelocityDeviceInfo.FirmwareVersion) & 0xFF;
          uint buildVersion = _cachedVelocityDeviceInfo.FirmwareBuildVersion;
          firmwareVersionString = $"{majorVersion}.{minorVersion}.{buildVersion}";
        }

        Log.Info($"Device Info for {DeviceId} - Name: {DeviceName}, Version: {firmwareVersionString}");

        // Sensor info is fetched separately, so a device with no sensor still returns DeviceInfo,
        // with HasSensor false.
        var sensorInfo = GetSensorInfo();
        DateTime? prodDate = null;
        if (_cachedVelocityDeviceInfo?.ProductionDate != null)
        {
          // An all-zero date field means no date was programmed, so parsing is skipped and
          // ProductionDate stays null.
          if (_cachedVelocityDeviceInfo.ProductionDate.Any(singleByte => singleByte != 0))
          {
            try
            {
              String dateString = System.Text.Encoding.ASCII.GetString(_cachedVelocityDeviceInfo.ProductionDate);

              Log.Debug($"Device Production Date string to parse {dateString}");
              // The ASCII text must be exactly eight digits in year-month-day order. Any other
              // content throws FormatException, which is logged and leaves the date null.
              prodDate = DateTime.ParseExact(dateString, "yyyyMMdd", CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
              Log.Error("Exception encountered parsing Production Date", e);
            }
          }
        }

        // IconUrl is chosen from the sensor model name, and HasSensor requires a non-empty sensor
        // serial number.
        var deviceInfo = new DeviceInfo()
        {
          DeviceId = DeviceId,
          Name = DeviceName,
          IconUrl = GetDeviceIconUrl(sensorInfo?.ModelName),
          HasSensor = !string.IsNullOrEmpty(sensorInfo?.SerialNumber),
          Status = DeviceStatus,
          InterfaceType = "usb",
          ModelName = "AE USB Interface",
          SerialNumber = _velocityUsbDevice?.SerialNumber,
          Version = firmwareVersionString,
          BatteryInfo = null,
          ProductionDate = prodDate
        };
        if (sensorInfo != null)
        {
          // Empty parts are dropped before joining. Model "M" with serial "S" gives "M: S", and
          // model "M" with no serial gives just "M".
          IEnumerable<string> dataPoints = new string[] { sensorInfo.ModelName, sensorInfo.SerialNumber }.Where(s => !string.IsNullOrEmpty(s));
          deviceInfo.Name = string.Join(": ", dataPoints);
        }
        return deviceInfo;
      }
      catch (Exception ex)
      {
        Log.Error("Exception encountered retrieving DeviceInfo", ex);
      }
      return null;
    }

    /// <summary>
    /// Gets the sensor info.
    /// </summary>
    /// <returns></returns>
    public SensorInfo GetSensorInfo()
    {
      // Returns a new SensorInfo built from the cached raw sensor info. It returns null with no
      // device, with IsSensorConnected equal to 0, on failed initialization or read, or on any
      // exception. A null status makes the connection check null rather than 0, so reading
      // proceeds.
      try
      {
        if (_velocityUsbDevice == null)
        {
          Log.Warn($"GetSensorInfo called, but no underlying USB device is connected.");
          return null;
        }

        if (VelocityUsbStatus?.IsSensorConnected == 0)
        {
          Log.Info($"GetSensorInfo called with no sensor connected.");
          return null;
        }

        // Only read the sensor info from the device once. Disconnection will clear cache.
        if (_cachedVelocitySensorInfo == null)
        {
          Log.Debug("Velocity Sensor Info cache empty, getting data now");
          if (VerifyVelocityUsbInitialized(InitializationTimeout))
          {
            _cachedVelocitySensorInfo = _velocityUsbDevice?.GetSensorInfo();

            if (_cachedVelocitySensorInfo == null)
            {
              Log.Error("Error - unable to retrieve sensor info");
              return null;
            }
          }
          else
          {
            Log.Error("Velocity USB device did not finish initialization, cannot get SensorInfo");
            return null;
          }
        }

        // Velocity ReadSensorInfo returns Major.Minor in two different bytes.
        int majorVersion = (_cachedVelocitySensorInfo.FirmwareVersion >> 8) & 0xFF;
        // Same byte packing as the device firmware but without a build part. For example, 0x0105
        // becomes "1.5".
        int minorVersion = (_cachedVelocitySensorInfo.FirmwareVersion) & 0xFF;
        string firmwareVersionString = $@"{majorVersion}.{minorVersion}";
        // The family is computed once and reused for Family and SupportsBinning, so only "Supreme"
        // sensors report binning support.
        string sensorFamily = GetSensorFamily(_cachedVelocitySensorInfo.Serial, _cachedVelocitySensorInfo.Type);

        DateTime? prodDate = null;
        if (_cachedVelocitySensorInfo?.ProductionDate != null)
        {
          if (_cachedVelocitySensorInfo.ProductionDate.Any(singleByte => singleByte != 0))
          {
            try
            {
              String dateString = System.Text.Encoding.ASCII.GetString(_cachedVelocitySensorInfo.ProductionDate);

              Log.Debug($"Sensor Production Date string to parse {dateString}");
              prodDate = DateTime.ParseExact(dateString, "yyyyMMdd", CultureInfo.InvariantCulture);
            }
            catch (Exception e)
            {
              Log.Error("Exception encountered parsing Production Date", e);
            }
          }
        }

        // A new object is created on each call, so changes made by callers do not reach the cache.
        // ReadImage appending " Uncalibrated" to ModelName is one such change.
        var sensorInfo = new SensorInfo
        {
          SerialNumber = _cachedVelocitySensorInfo.Serial,
          Width = (int)_cachedVelocitySensorInfo.Width,
          Height = (int)_cachedVelocitySensorInfo.Height,
          Size = (int)_cachedVelocitySensorInfo.Size,
          Brand = GetSensorBrand(_cachedVelocitySensorInfo.Serial, _cachedVelocitySensorInfo.Oem),
          Family = sensorFamily,
          ModelName = GetSensorModel(_cachedVelocitySensorInfo.Serial, _cachedVelocitySensorInfo.Type, _cachedVelocitySensorInfo.Oem),
          Version = firmwareVersionString,
          SupportsBinning = sensorFamily == "Supreme",
          ProductionDate = prodDate
        };

        return sensorInfo;
      }
      catch (Exception ex)
      {
        Log.Error("Exception encountered retrieving SensorInfo", ex);
      }

      return null;
    }

    /// <summary>
    /// Reads the image.
    /// </summary>
    /// <returns></returns>
    public ReadImageResult ReadImage()
    {
      // Reads one exposure and returns a rendered, calibrated bitmap with sensor info and register
      // metadata. When the normal read returns nothing, it falls back to frames stored in
      // HyperRam. It returns null when there is no sensor, no image data, or an exception.
      Log.Info($"ReadImage called - Velocity State: {VelocityUsbStatus?.State}");
      try
      {

        var sensorInfo = GetSensorInfo();
        // Both checks are needed because the generation below comes from the raw Type byte, which
        // only the cache holds.
        if (sensorInfo != null && _cachedVelocitySensorInfo != null)
        {
          // _velocityUsbDevice is used without a null check here. A missing device ends in the
          // outer catch, which returns null.
          byte[] imageData = _velocityUsbDevice.ReadImage();
          if (imageData == null)
          {
            Log.Error("Error reading image data, no image returned from USB device!");
            Log.Warn("Attempting to recover image directly from HyperRam");
            // The fallback rebuilds an image by subtracting one stored frame from another. It is
            // used only when the normal read returns null.
            imageData = ReadImageFromHyperRam();
            if (imageData == null)
            {
              Log.Error("Error reading image data from HyperRam, no image returned from USB device!");
              Log.Error("This will result in missing image data!");
              return null;
            }

          }
          Log.Debug($@"Received image data from device with {imageData.Length} bytes and Binning mode {VelocityUsbStatus.Binning}");

          string sensorGen = GetSensorGeneration(sensorInfo.SerialNumber, _cachedVelocitySensorInfo.Type);
          // Only a Binning value of 1 means binned here. The Binning property, by contrast, treats
          // any nonzero value as binned.
          bool isBinned = VelocityUsbStatus.Binning == 1;
          // Binning halves each dimension with a right shift, rounding down. For example, a width
          // of 1500 becomes 750, and 1501 also becomes 750.
          int imageWidth = isBinned ? sensorInfo.Width >> 1 : sensorInfo.Width;
          int imageHeight = isBinned ? sensorInfo.Height >> 1 : sensorInfo.Height;
          // Stride is 2 bytes per Gray16 pixel, so a 750-pixel row takes 1500 bytes.
          // BitmapSource.Create throws into the outer catch if imageData is shorter than stride
          // times height.
          int stride = imageWidth * 2; // Rows are always aligned on 4 byte intervals, and our data is 16 bit per pixel.
          // 25.4 mm per inch divided by the pixel pitch in mm. That is about 1693.3 DPI unbinned
          // at 0.015 mm, and about 846.7 DPI binned at 0.03 mm.
          double resolution = 25.4 / (isBinned ? .03 : .015); // DPI
          var rawSource = BitmapSource.Create(imageWidth, imageHeight, resolution, resolution, PixelFormats.Gray16, null, imageData, stride);

          // pull out Status.Binning, rotate calibration data according to binning value as it comes back from the device

          if (_calibrationInfo == null || _calibrationInfo.IsBinned != isBinned)
          {
            // cache the calibration data
            if (_cachedCalibrationData == null)
            {
              // The raw calibration bytes are read from the sensor once per cache lifetime. When
              // only the binning changes, the same bytes are reused and the calibration info is
              // rebuilt below.
              Log.Info("Reading calibration data from sensor now...");
              _cachedCalibrationData = _velocityUsbDevice.ReadCalibrationData();
              Log.Info($"Retrieved {_cachedCalibrationData?.Length} bytes of calibration data.");
            }

            if (_cachedCalibrationData != null)
            {
              Log.Debug($"Preparing CalibrationInfo data for sensor {sensorInfo.SerialNumber} with binning {isBinned}...");
              // This replaces any calibration built for the other binning mode, so
              // _calibrationInfo.IsBinned now matches this image.
              _calibrationInfo = _calibrationFactory.CreateCalibrationInfo(_cachedCalibrationData, isBinned, sensorInfo);
            }
          }

          // Null here means the sensor returned no calibration bytes. The image is then delivered
          // uncalibrated and labelled as such.
          if (_calibrationInfo != null)
          {
            try
            {
              Log.Info($"Calibrating image {imageWidth}x{imageHeight} with binning mode {isBinned}...");

              // Gen1 turns +90 degrees and Gen2 turns -90 degrees. Every other generation,
              // including Gen3 and a null result, is not rotated.
              double rotationDegrees = 0;
              if (sensorGen == "Gen1")
              {
                // Per legacy gen1 sensors need to be rotated to the right before calibration is applied.
                rotationDegrees = 90;
              }
              else if (sensorGen == "Gen2")
              {
                // Per legacy gen2 sensors need to be rotated to the left before calibration is applied.
                rotationDegrees = -90;
              }

              Log.Debug($"Sensor Generation determined as: {sensorGen}");
              Log.Debug($"Rotating image by {rotationDegrees} degrees to match calibration data");
              // A ±90 degree turn swaps the dimensions, for example 750x1000 becomes 1000x750. The
              // pixel buffer and RawImage below therefore use rawSource's new PixelWidth and
              // PixelHeight.
              rawSource = RotateBitmap(rawSource, rotationDegrees);

              var rawPixels = new ushort[rawSource.PixelWidth * rawSource.PixelHeight];
              // Copies 16-bit pixels row by row, with a stride of 2 bytes times the rotated width.
              rawSource.CopyPixels(rawPixels, rawSource.PixelWidth * 2, 0);

              // Depth 12 is the bit depth declared to the calibrator. Stride and Pixels describe
              // the rotated buffer.
              var rawImage = new RawImage()
              {
                Depth = 12,
                Width = rawSource.PixelWidth,
                Height = rawSource.PixelHeight,
                Stride = rawSource.PixelWidth * 2,
                Pixels = rawPixels,
              };

              Log.Debug($"Applying gain factor correction...");
              // The bitmap below is rebuilt from rawPixels, the same array passed here as Pixels.
              // Only changes the calibrator makes to that array reach the output.
              _calibrator.ApplyGainCorrection(rawImage, _calibrationInfo);

              Log.Debug($"Applying bad pixel correction");
              _calibrator.ApplyPixelCorrection(rawImage, _calibrationInfo);

              Log.Debug($"Applying spot remover");
              // The spot remover runs last, after gain and bad-pixel correction, and uses a fixed
              // parameter of 0.05.
              _calibrator.ApplySpotRemover(rawImage, 0.05f);

              // Write out the pixel data to our original BitmapSource which already has information
              // about output resolution in DPI.
              rawSource = BitmapSource.Create(rawImage.Width, rawImage.Height, resolution, resolution, PixelFormats.Gray16, null, rawPixels, rawImage.Stride);

              Log.Debug($"Rotating image back to original orientation ({-rotationDegrees} deg)");
              // Rotating back restores the sensor-native orientation, so the flip and rotation
              // below apply the same way whether or not calibration ran.
              rawSource = RotateBitmap(rawSource, -rotationDegrees);
              Log.Info($"Finished calibrating image");
            }
            catch (Exception e)
            {
              // A calibration failure is logged and the image is still returned.
              Log.Error("Exception encountered while calibrating image", e);
            }
          }
          else
          {
            Log.Warn("Calibration data is not available for this sensor. The image was not calibrated!");
            // The suffix changes only the SensorInfo copy returned to this caller, because
            // GetSensorInfo builds a new object each time.
            sensorInfo.ModelName += " Uncalibrated";
          }

          var group = new TransformGroup();
          // Every image is mirrored vertically.
          group.Children.Add(new ScaleTransform(1, -1));  // must flip Y

          //"Gen2" IPS Sensors are like gen1. But Hss Gen2 and Gen3 sensors are the same in output image
          if (sensorGen == "Gen2" || sensorGen == "Gen3")
          {
            Log.Debug($"{sensorGen} sensor detected, adjusting image orientation...");
            // A 180 degree rotation combined with the vertical flip gives a net horizontal mirror
            // for Gen2 and Gen3. Other generations keep only the vertical flip.
            group.Children.Add(new RotateTransform(180));  // flip X because our gen2 sensor is reversed
          }


          // Source and Transform must be set between BeginInit and EndInit for a
          // TransformedBitmap.
          var transformedBitmap = new TransformedBitmap();
          transformedBitmap.BeginInit();
          transformedBitmap.Source = rawSource;
          transformedBitmap.Transform = group;
          transformedBitmap.EndInit();

          Log.Info("ReadImage completed successfully");
          // Stays null unless the device reports a nonzero state and returns its FPGA registers
          // within the time window.
          Dictionary<string, string> metadata = null;

          // Get FPGA register data for image metadata
          double timeoutMS = 1000;
          // Polls for up to 1000 ms at 200 ms intervals, which is at most about five status reads.
          DateTime end = DateTime.Now + TimeSpan.FromMilliseconds(timeoutMS);
          while (DateTime.Now < end)
          {
            // A missing device or status counts as state 0, so the loop just sleeps and tries
            // again.
            byte state = _velocityUsbDevice?.GetStatus()?.State ?? 0;
            // only read the fpga registers if the device is in the process of reading an image
            if (state > 0)
            {
              // If the registers cannot be read, the loop stops and metadata stays null.
              var regEnhanced = _velocityUsbDevice?.GetFpgaRegistersEnhanced();
              if (regEnhanced == null)
              {
                break;
              }

              // The values are stored as decimal strings from string interpolation. The debug log
              // below parses them back with Convert.ToInt32.
              metadata = new Dictionary<string, string>()
              {
                { "Detect Control", $"{regEnhanced.SensorDetectControl}" },
                { "Detect Status", $"{regEnhanced.SensorDetectStatus}" },
                { "Sensor Control", $"{regEnhanced.SensorControl}" },
                { "Sensor Status", $"{regEnhanced.SensorStatus}" },
                { "Received Rows Count", $"{regEnhanced.ReceivedRowCount}" },
                { "Pages Left Count", $"{regEnhanced.PagesLeftCount}" },
                { "CRC8 Error Count", $"{regEnhanced.CRC8ErrorCount}" },
                { "CRC16 Error Count", $"{regEnhanced.CRC16ErrorCount}" },
                { "GTP Error Count", $"{regEnhanced.GTPErrorCount}" },
                {"HLS Status", $"{regEnhanced.HlsStatus}" },
                { "Memory Control", $"{regEnhanced.MemoryControl}" }
              };

              // we are done reading the image when one of the following registers hit these values
              if (regEnhanced.PagesLeftCount == 0 &&
                  regEnhanced.CRC8ErrorCount == 0 &&
                  regEnhanced.CRC16ErrorCount == 0 &&
                  regEnhanced.GTPErrorCount == 0 &&
                  regEnhanced.HlsStatus == 0xEA &&
                  regEnhanced.ReceivedRowCount == imageHeight)
              {
                // A fully received image leaves the loop without logging. Any other register set
                // is logged and the loop still ends, so at most one register read is kept.
                break;
              }
              Log.Debug("Device FPGA Registers: ");

              foreach (KeyValuePair<string, string> pair in metadata)
              {
                // Each decimal value is logged in hexadecimal. For example, "234" is printed as
                // 0xEA.
                Log.Debug($"{pair.Key} = 0x{Convert.ToInt32(pair.Value):X}");
              }
              break;
            }
            Thread.Sleep(200);
          }


          // BinningMode reports the binning actually used to size the image, not the one currently
          // requested.
          return new ReadImageResult()
          {
            ImageBitmapSource = transformedBitmap,
            SensorInfo = sensorInfo,
            BinningMode = isBinned ? BinningMode.Binned : BinningMode.Unbinned,
            DeviceMetadata = metadata
          };
        }
      }
      catch (Exception ex)
      {
        Log.Error("Exception caught while reading and processing image data from USB device", ex);
      }

      Log.Error("ReadImage failed - returning null");
      return null;
    }

    /// <summary>
    /// Gets a test image from the sensor.  The sensor will return a predertermined image that
    /// can be used to verify it is operating.
    /// </summary>
    /// <returns></returns>
    public bool TestSensor()
    {
      // Forces unbinned mode, then reads up to five test patterns and checks each against the
      // layout expected for the sensor's generation. It also checks that calibration data can be
      // read and turned into calibration info. It returns true only when the last pattern checked
      // and the calibration both succeed. The original binning is restored in every case.
      Log.Info($"TestSensor called - Velocity State: {VelocityUsbStatus.State} and Binning: {VelocityUsbStatus.Binning}");
      var originalBinned = VelocityUsbStatus.Binning == 1;
      bool imageSucceeded = false;
      bool calibrationSucceeded = false;

      try
      {

        var sensorInfo = GetSensorInfo();
        // Generation and pattern size come from the raw cache, so the cached sensor info must
        // exist as well as the SensorInfo.
        if (sensorInfo == null || _cachedVelocitySensorInfo == null)
        {
          Log.Error("TestSensor called without a sensor connected.");
          return false;
        }

        VelocityFpgaRegistersEnhanced regEnhanced = _velocityUsbDevice?.GetFpgaRegistersEnhanced();
        if (regEnhanced != null)
        {
          Log.Info($"FPGA Registers. " +
                   $"SensorDetectControl: 0x{regEnhanced.SensorDetectControl:X} " +
                   $"SensorDetectStatus: 0x{regEnhanced.SensorDetectStatus:X} " +
                   $"SensorControl: 0x{regEnhanced.SensorControl:X} " +
                   $"SensorStatus: 0x{regEnhanced.SensorStatus:X} " +
                   $"ReceivedRowCount: {regEnhanced.ReceivedRowCount} " +
                   $"PagesLeftCount: {regEnhanced.PagesLeftCount} " +
                   $"CRC8ErrorCount: {regEnhanced.CRC8ErrorCount} " +
                   $"CRC16ErrorCount: {regEnhanced.CRC16ErrorCount} " +
                   $"GTPErrorCount: {regEnhanced.GTPErrorCount} " +
                   $"HlsStatus: 0x{regEnhanced.HlsStatus:X} " +
                   $"MemoryControl: 0x{regEnhanced.MemoryControl:X} ");
        }

        // Force unbinned mode to catch sensor issues
        Log.Info("Forcing unbinned mode for sensor.");
        // Unbinned mode makes the pattern fill the full Width and Height that the verifiers below
        // expect.
        _velocityUsbDevice.SetBinning(false);

        // Run the sensor test 5 times, if it ever fails don't bother running more as it is a definitive fail
        var testsToRun = 5;
        var currentTest = 0;
        do
        {
          Log.Debug($"Requesting Sensor Pattern {currentTest + 1} of {testsToRun} from device");
          // On each pass the pattern is read again and the generation is recomputed.
          byte[] imageData = _velocityUsbDevice?.ReadPattern();
          if (imageData == null)
          {
            Log.Error("Error reading image data, no pattern returned from TestSensor!");
            // A missing pattern resets the device before returning. The finally block below still
            // restores the binning.
            _velocityUsbDevice?.ResetDevice();
            return false;
          }
          Log.Debug($@"Received TestSensor data from device with {imageData.Length} bytes");

          // "Gen2" IPS Sensors are like gen1. But Hss Gen2 and Gen3 sensors are the same in output image
          string sensorGen = GetSensorGeneration(_cachedVelocitySensorInfo.Serial, _cachedVelocitySensorInfo.Type);
          var width = _cachedVelocitySensorInfo.Width;
          var height = _cachedVelocitySensorInfo.Height;
          // Gen1 and Gen2 share one verifier and Gen3 uses the other. Any other generation leaves
          // imageSucceeded unchanged, which is false on the first pass, so the loop ends.
          if (sensorGen == "Gen1" || sensorGen == "Gen2")
          {
            imageSucceeded = VerifySensorPatternGen1Gen2(width, height, imageData);
          }
          else if (sensorGen == "Gen3")
          {
            imageSucceeded = VerifySensorPatternHss(width, height, imageData);
          }

          regEnhanced = _velocityUsbDevice?.GetFpgaRegistersEnhanced();
          if (regEnhanced != null)
          {
            Log.Info($"FPGA Registers. " +
                      $"SensorDetectControl: 0x{regEnhanced.SensorDetectControl:X} " +
                      $"SensorDetectStatus: 0x{regEnhanced.SensorDetectStatus:X} " +
                      $"SensorControl: 0x{regEnhanced.SensorControl:X} " +
                      $"SensorStatus: 0x{regEnhanced.SensorStatus:X} " +
                      $"ReceivedRowCount: {regEnhanced.ReceivedRowCount} " +
                      $"PagesLeftCount: {regEnhanced.PagesLeftCount} " +
                      $"CRC8ErrorCount: {regEnhanced.CRC8ErrorCount} " +
                      $"CRC16ErrorCount: {regEnhanced.CRC16ErrorCount} " +
                      $"GTPErrorCount: {regEnhanced.GTPErrorCount} " +
                      $"HlsStatus: 0x{regEnhanced.HlsStatus:X} " +
                      $"MemoryControl: 0x{regEnhanced.MemoryControl:X} ");
          }

          // If it failed, don't run the test again
          if (!imageSucceeded)
          {
            break;
          }
        }
        while (++currentTest < testsToRun);

        Log.Info("Reading calibration data from sensor now...");
        // Calibration is read even after a pattern failure, since the break only leaves the
        // pattern loop.
        byte[] calibrationData = _velocityUsbDevice.ReadCalibrationData();
        Log.Info($"Retrieved {calibrationData?.Length} bytes of calibration data.");

        if (calibrationData != null)
        {
          Log.Debug("Preparing CalibrationInfo data for sensor");
          // Built unbinned and without sensor info, only to prove the factory can turn the bytes
          // into calibration info. The result is not cached.
          var calibrationInfo = _calibrationFactory.CreateCalibrationInfo(calibrationData, false, null);
          if (calibrationInfo != null)
          {
            calibrationSucceeded = true;
            Log.Info("Sensor diagnostic: cal retrieval successful.");
          }
        }
      }
      catch (Exception ex)
      {
        Log.Error("Exception caught while reading and processing image or calibration data from TestSensor", ex);
      }
      finally
      {
        // Reset binning state if it was changed
        Log.Info($"Restoring binned mode to Binned: {originalBinned}");
        // Runs on every path, including the early returns, so the caller's binning mode is kept.
        _velocityUsbDevice.SetBinning(originalBinned);
      }


      //Both succeeded and failures above will end here
      if (imageSucceeded && calibrationSucceeded)
      {
        return true;
      }

      Log.Error("TestSensor failed - returning false");
      return false;
    }

    /// <summary>
    /// Gets a test image from the sensor.  The sensor will return a predertermined image that
    /// can be used to verify it is operating.
    /// </summary>
    /// <returns></returns>
    public bool TestUsbInterface()
    {
      // Reads a USB test pattern up to 20 times and checks each byte. For every pass, the device
      // reports a block size in outputBufferSize, and the data must hold 255 such blocks. Every
      // byte in block n must equal n. For example, with outputBufferSize 2 the 510 bytes must read
      // 0,0,1,1,…,254,254.
      Log.Info($"TestUsbInterface called - Velocity State: {VelocityUsbStatus.State}");

      bool usbTestSuccess = true;

      // Run the sensor test 20 times, if it ever fails don't bother running more as it is a definitive fail
      // This seems to occur rarely and is likely a PC issue rather than a device issue per-se, that could be
      // solved with more PC hardware speed.
      // To avoid this seemingly rare issue being mistaken for a hardware problem, we will run this test multiple times.
      var testsToRun = 20;
      var currentTest = 0;
      try
      {
        do
        {
          int outputBufferSize = 0;
          // Passed to ReadUsbPattern as the number of blocks, and used below to compute the
          // expected total length.
          byte bufferSize = 255;
          Log.Debug($"Requesting USB Pattern {currentTest + 1} of {testsToRun} from device");
          byte[] imageData = _velocityUsbDevice?.ReadUsbPattern(bufferSize, ref outputBufferSize);
          if (imageData == null)
          {
            Log.Error("Error reading image data, no image returned from TestUsbInterface!");
            // A null read marks failure. The check after the if/else then stops further passes.
            usbTestSuccess = false;

          }
          else
          {
            Log.Debug($"Received pattern data from TestUsbInterface with {imageData.Length} bytes");

            // Make sure we received the correct size of buffer
            if (imageData.Length != outputBufferSize * bufferSize)
            {
              // A wrong length marks failure, but the byte-by-byte check below still runs over
              // whatever was received.
              Log.Error($"TestUsbInterface - unexpected data length returned. Received: {imageData.Length} Expected: {outputBufferSize * bufferSize}");
              usbTestSuccess = false;
            }

            // Starts at 255 so the first increment, at index 0, wraps the byte to 0 for the first
            // block.
            byte startingValidationByte = 255;

            // Verify the image received by predicting what the sensor would have sent
            for (int i = 0; i < imageData.Length; i++)
            {
              // See if we wrapped around our outputBufferLengh
              if (i % outputBufferSize == 0)
              {
                // Byte arithmetic is unchecked by default in C#, so 255 wraps to 0. If
                // outputBufferSize were left at 0, the modulo would throw DivideByZeroException,
                // and the catch below would turn that into false.
                startingValidationByte++;
              }

              // Verify the actual pixel value received against what the sensor would have sent
              if (imageData[i] != startingValidationByte)
              {
                // Scanning continues after a mismatch, but the result is already false.
                usbTestSuccess = false;
              }
            }
          }

          // If it failed, don't run the test again
          if (!usbTestSuccess)
          {
            break;
          }
        }
        while (++currentTest < testsToRun);
        // Returns the outcome of the last pass run. The code after the catch is reached only when
        // an exception was thrown.
        return usbTestSuccess;
      }
      catch (Exception ex)
      {
        Log.Error("Exception caught while reading and processing TestUsbInterface data", ex);
      }

      Log.Error($"TestUsbInterface failed - returning false");
      return false;
    }

    /// <summary>
    /// Reports the version of the interface package in the embedded firmware manifest. If the
    /// cached FPGA version differs from the one the manifest lists for the connected sensor's
    /// generation, that version is appended to the reported package version.
    /// </summary>
    public DevicePackageInfo GetDevicePackageInfo()
    {
      Log.DebugFormat($"Extracting {FirmwarePackageManifest.DEVICE_PACKAGE_ID_VELOCITY_INTERFACE} from resource {FirmwarePackageResourceName}");

      using (var packageStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(FirmwarePackageResourceName))
      {
        // Opening the zip consumes the resource stream. Each call reopens the resource, so the
        // manifest is never cached.
        var manifest = LoadFirmwarePackageManifestFromStream(packageStream);
        FirmwarePackageManifest.DevicePackage interfacePackage =
          manifest.DevicePackages.FirstOrDefault(p => p.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_VELOCITY_INTERFACE);
        DevicePackageInfo firmwarePackage =
          new DevicePackageInfo()
          {
            Id = interfacePackage.Id,
            Version = interfacePackage.Version
          };

        // Try and find an FPGA version in the sensor and return it
        try
        {
          // Only cached data is used here and no hardware is read. With a cold cache or no sensor,
          // the manifest version is returned unchanged.
          if (_cachedVelocityDeviceInfo != null && _cachedVelocitySensorInfo != null && _velocityUsbStatus?.IsSensorConnected == 1)
          {
            // The FPGA version is packed like the firmware version. For example, FpgaVersion
            // 0x0102 with build 7 gives "1.2.7".
            string interfaceVersion = $@"{(_cachedVelocityDeviceInfo.FpgaVersion >> 8) & 0xFF}.{(_cachedVelocityDeviceInfo.FpgaVersion) & 0xFF}.{_cachedVelocityDeviceInfo.FpgaBuildVersion}";
            var sensorGen = GetSensorGeneration(_cachedVelocitySensorInfo.Serial, _cachedVelocitySensorInfo.Type);

            Log.Debug($"Comparing FPGA versions for Sensor Gen: {sensorGen}");

            // Takes the version of the first file of the first FPGA device entry and splits it on
            // '-'. Index 1 holds the Gen1 version, index 2 Gen2 and index 3 Gen3. Index 0 is not
            // used.
            var fpgaVersionFromManifest = (interfacePackage.Devices.Where(p => p.Type == FirmwarePackageManifest.DEVICE_TYPE_FPGA))
              .Select(d => d.Files.FirstOrDefault())
              .FirstOrDefault()?.Version
              .Split('-');

            var latestFpgaVersion = String.Empty;
            // A null or unrecognized generation leaves latestFpgaVersion empty, so no suffix is
            // added.
            switch (sensorGen)
            {
              case "Gen1":
                latestFpgaVersion = fpgaVersionFromManifest[1];
                break;
              case "Gen2":
                latestFpgaVersion = fpgaVersionFromManifest[2];
                break;
              case "Gen3":
                latestFpgaVersion = fpgaVersionFromManifest[3];
                break;

            }

            Log.Debug($"Current FPGA Version: {interfaceVersion}, Latest FPGA Version: {latestFpgaVersion}");

            // Compared as exact strings. For example, package version "V" with a current FPGA of
            // "1.2.3" and a manifest value of "1.2.4" is reported as "V.1.2.4".
            if (!String.IsNullOrEmpty(latestFpgaVersion) && interfaceVersion != latestFpgaVersion)
            {
              Log.Warn($"Detected out of date FPGA. Marking FX3 firmware to indicate FPGA needs updating.");

              // Note that this effects the firmware package, not the sensor.
              firmwarePackage.Version = firmwarePackage.Version + $".{latestFpgaVersion}";
            }
          }
        }
        catch (Exception ex)
        {
          // Errors such as a version with fewer than four '-' parts are logged here. The version
          // suffix is applied only after the lookup succeeds, so the package version stays
          // unchanged.
          Log.Error("Exception encountered while parsing FPGA versions", ex);
        }

        return firmwarePackage;
      }
    }

    /// <summary>
    /// Reads the sensor straight from the device rather than from the cache. It throws
    /// HttpResponseException with 404 when no sensor answers, so a web API caller receives Not
    /// Found.
    /// </summary>
    public DevicePackageInfo GetSensorPackageInfo()
    {
      VelocitySensorInfo sensorInfo = _velocityUsbDevice?.GetSensorInfo();
      if (sensorInfo == null)
      {
        Log.ErrorFormat($"GetSensorPackageInfo: No sensor connected");
        throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
      }

      // A generation that matches none of the three leaves the id empty. FirstOrDefault below then
      // returns null unless a package has an empty id.
      string sensorPackageId = string.Empty;
      if (GetSensorGeneration(sensorInfo.Serial, sensorInfo.Type) == "Gen1")
      {
        sensorPackageId = FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G1;
      }
      else if (GetSensorGeneration(sensorInfo.Serial, sensorInfo.Type) == "Gen2")
      {
        sensorPackageId = FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G2;
      }
      else if (GetSensorGeneration(sensorInfo.Serial, sensorInfo.Type) == "Gen3")
      {
        sensorPackageId = FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G3;
      }

      Log.DebugFormat($"Extracting sensor id {sensorPackageId} from resource {FirmwarePackageResourceName}");

      using (var packageStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(FirmwarePackageResourceName))
      {
        FirmwarePackageManifest manifest = LoadFirmwarePackageManifestFromStream(packageStream);
        // Null when the manifest has no package for this generation.
        DevicePackageInfo sensorPackage = manifest.DevicePackages.Where(p => p.Id == sensorPackageId)
          .Select(p => new DevicePackageInfo
          {
            Id = p.Id,
            Version = p.Version
          }).FirstOrDefault();
        return sensorPackage;
      }
    }

    /// <summary>
    /// Upgrades from the embedded firmware zip. It extracts the zip to a temporary folder, loads
    /// the manifest and optionally keeps only the package whose Id equals targetId. It then runs
    /// UpgradePackage in manifest order and stops at the first failure. An empty targetId upgrades
    /// every package. If the filter matches nothing, the result is false.
    /// </summary>
    public bool UpgradeDevice(string targetId)
    {
      string firmwareFolder;
      using (var packageStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(FirmwarePackageResourceName))
      {
        // These early returns come before the try, so the folder cleanup and device reset in
        // finally do not run for them.
        if (packageStream == null || !packageStream.CanRead)
        {
          Log.Error("UpgradeDevice called with invalid stream");
          return false;
        }

        // The extracted files live in a new temporary folder, which the finally block below
        // deletes recursively.
        firmwareFolder = ExtractFilesFromZippedPackage(packageStream);
        if (string.IsNullOrEmpty(firmwareFolder))
        {
          Log.Error("Unable to extract firmware files for upgrade.");
          return false;
        }
      }

      Log.InfoFormat("UpgradeDevice called for Velocity with target Id: {0}", targetId);
      bool upgradeSucceeded = false;

      try
      {
        // A missing manifest file throws rather than returning null. The catch below turns that
        // into false, and finally still cleans up.
        FirmwarePackageManifest manifest = LoadFirmwarePackageManifestFromFolder(firmwareFolder);
        if (manifest == null)
        {
          Log.Error("Unable to load manifest file");
          return false;
        }

        var packagesToUpdate = manifest.DevicePackages;
        if (!String.IsNullOrEmpty(targetId))
        {
          Log.DebugFormat("Filtering firmware packages for target Id: {0}", targetId);
          // FindAll matches Id exactly. An unknown targetId leaves an empty list and a false
          // result.
          packagesToUpdate = packagesToUpdate.FindAll(dp => dp.Id == targetId);
        }

        foreach (var devicePackage in packagesToUpdate)
        {
          upgradeSucceeded = UpgradePackage(devicePackage, firmwareFolder);
          if (!upgradeSucceeded)
          {
            return false;
          }
        }
      }
      catch (Exception ex)
      {
        Log.ErrorFormat("Exception occurred during UpgradeDevice\n{0}", ex);
        return false;
      }
      finally
      {
        Log.InfoFormat("Cleaning up firmware files from {0}", firmwareFolder);
        // Runs after every outcome inside the try, including the early returns.
        Directory.Delete(firmwareFolder, true);

        // The firmware may have changed what the device and sensor report, so the cache is emptied
        // before the reset.
        ClearCachedSensorData();

        //A device reset is required to start the new firmware
        ResetDeviceAndWait(ResetDeviceTimeout);
      }

      return upgradeSucceeded;
    }

    /// <summary>
    /// Like UpgradeDevice, but uses the caller's zip stream and takes no target filter. Sensor
    /// packages are skipped when no sensor is present or the package targets another generation.
    /// Every other package is always attempted. Skipped packages leave the result untouched, so a
    /// zip with only skipped packages returns false.
    /// </summary>
    public bool UpgradeDeviceFromFile(Stream upgradeStream)
    {
      Log.InfoFormat("UpgradeDevice called for Velocity Device");
      if (upgradeStream == null || !upgradeStream.CanRead)
      {
        Log.Error("UpgradeDevice called with invalid stream");
        return false;
      }

      // No finally covers this step, so an extraction failure returns without resetting the
      // device.
      string firmwareFolder = ExtractFilesFromZippedPackage(upgradeStream);
      if (string.IsNullOrEmpty(firmwareFolder))
      {
        Log.Error("Unable to extract firmware files for upgrade.");
        return false;
      }

      bool upgradeSucceeded = false;

      try
      {
        FirmwarePackageManifest manifest = LoadFirmwarePackageManifestFromFolder(firmwareFolder);
        if (manifest == null)
        {
          Log.Error("Unable to load manifest file");
          return false;
        }

        foreach (FirmwarePackageManifest.DevicePackage devicePackage in manifest.DevicePackages)
        {
          if (devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G1 ||
              devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G2 ||
              devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G3)
          {
            // Don't attempt an upgrade of a sensor when one isn't connected, or when the version doesn't match
            DeviceInfo deviceInfo = GetDeviceInfo();
            // Read directly from hardware, unlike GetDeviceInfo, which may serve cached data.
            VelocitySensorInfo sensorInfo = _velocityUsbDevice.GetSensorInfo();
            if (deviceInfo == null || !deviceInfo.HasSensor || sensorInfo == null)
            {
              continue;
            }

            // Check for sensor packages that aren't for this sensor type
            var sensorGen = GetSensorGeneration(sensorInfo.Serial, sensorInfo.Type);
            Log.Debug($"Currently connected sensor generation: {sensorGen}");
            // Each sensor package id may be used only with its own generation. Mismatches are
            // skipped here, whereas UpgradePackage would report them as failures.
            if ((devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G1 && sensorGen != "Gen1") ||
                (devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G2 && sensorGen != "Gen2") ||
                (devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G3 && sensorGen != "Gen3"))
            {
              continue;
            }
          }

          upgradeSucceeded = UpgradePackage(devicePackage, firmwareFolder);
          if (!upgradeSucceeded)
          {
            return false;
          }
        }
      }
      catch (Exception ex)
      {
        Log.ErrorFormat("Exception occurred during UpgradeDevice\n{0}", ex);
        return false;
      }
      finally
      {
        Log.InfoFormat("Cleaning up firmware files from {0}", firmwareFolder);
        Directory.Delete(firmwareFolder, true);

        ClearCachedSensorData();

        //A device reset is required to start the new firmware
        ResetDeviceAndWait(ResetDeviceTimeout);
      }

      return upgradeSucceeded;
    }
    #endregion

    #region Create Cache Sensor Data
    /// <summary>
    /// Uses "Velocity.png" unless the sensor model appears in IconResourceMap. For a mapped model,
    /// only the last two dot-separated parts of the resource name are kept. For example,
    /// "A.B.Icons.Model.png" becomes "Model.png".
    /// </summary>
    private string GetDeviceIconUrl(string sensorModelName)
    {
      string iconPath = "Velocity.png";
      string iconResource;

      if (!string.IsNullOrEmpty(sensorModelName) && VelocityDeviceModule.IconResourceMap.TryGetValue(sensorModelName, out iconResource))
      {
        iconPath = iconResource;

        string[] components = iconResource.Split('.');
        if (components.Length > 2)
        {
          // SkipWhile drops every part whose index is below Length-2, leaving the final name and
          // its extension.
          iconPath = string.Join(".", components.SkipWhile((val, index) => index < components.Length - 2));
        }
      }

      // The icon file name is appended to the resource and icon virtual paths, and the result is
      // mapped to an absolute URL.
      return _webHostMapper.MapVirtualToAbsoluteUrl(_webHostMapper.ResourceVirtualPath + VelocityDeviceModule.IconPath + iconPath);
    }
    #endregion Create Cache Sensor Data
    #region Diagnostic Interface
    // The PostConnect images are raw verification patterns sent from the sensor, thus we have no calibration data to apply.
    // We have to verify what we receive versus what we expect from the pattern.
    private bool VerifySensorPatternGen1Gen2(int width, int height, byte[] imageByteBuffer)
    {
      // The buffer must hold at least two bytes per pixel. Extra bytes are ignored.
      if (imageByteBuffer.Length < (width * height * 2))
      {
        Log.Error(string.Format("VerifySensorPatternGen1Gen2 - invalid array length supplied Width: {0} Height: {1} Buffer Length: {2}",
          width, height, imageByteBuffer.Length));
        return false;
      }

      // For the gen1 and gen2 sensors, the post-connect image is expected to contain the sequence 0x000, 0x010, 0x020, ..., 0xFF0 for every pixel.
      int imageDataLen = width * height;
      ushort[] imageArray = new ushort[imageDataLen];
      // BlockCopy moves raw bytes, so each ushort is formed from two consecutive bytes in the
      // platform's byte order.
      Buffer.BlockCopy(imageByteBuffer, 0, imageArray, 0, imageDataLen * sizeof(ushort));

      for (int i = 0; i < height; i++)
      {
        // Every pixel in row i must equal (i << 4) % 4096. Row 0 expects 0, row 1 expects 16, row
        // 255 expects 4080, and row 256 wraps back to 0.
        ushort compare = (ushort)((i << 4) % 4096);
        for (int j = 0; j < width; j++)
        {
          if (imageArray[(i * width) + j] != compare)
          {
            return false;
          }
        }
      }

      return true;
    }

    /// <summary>
    /// Each row must count up in powers of two from 1. The sequence restarts at 1 after 2048 and
    /// again at the centre column.
    /// </summary>
    private bool VerifySensorPatternHss(int width, int height, byte[] imageByteBuffer)
    {
      if (imageByteBuffer.Length < (width * height * 2))
      {
        Log.Error(string.Format("VerifySensorPatternHss - invalid array length supplied Width: {0} Height: {1} Buffer Length: {2}",
          width, height, imageByteBuffer.Length));
        return false;
      }

      // For the Hss sensor, the post-connect image is expected to contain the sequence 0x0001, 0x0002, 0x0004, . . ., 0x0800, 0x0
      int imageDataLen = width * height;
      ushort[] imageArray = new ushort[imageDataLen];
      Buffer.BlockCopy(imageByteBuffer, 0, imageArray, 0, imageDataLen * sizeof(ushort));

      int center = width >> 1;
      for (int i = 0; i < height; i++)
      {
        ushort compare = 1;
        for (int j = 0; j < width; j++)
        {
          // For example, with width 30 the centre is 15. Columns 0–11 hold 1…2048, column 12
          // restarts at 1 because 4096 exceeds 2048, column 14 holds 4, and column 15 restarts at
          // 1.
          if (compare > 2048 || j == center)
          {
            compare = 1;
          }

          if (imageArray[(i * width) + j] != compare)
          {
            return false;
          }

          // The shift result is stored back into a ushort. The largest value reached is 4096,
          // which fits, and it is reset on the next column.
          compare <<= 1;
        }
      }

      return true;
    }
    #endregion

    #region VelocityUsbDevice
    /// <summary>
    /// Every assignment, even of the same object, re-runs UpdateImageStatus. It therefore
    /// re-derives ImageStatus, refreshes the LED and can start or clear the sensor cache.
    /// </summary>
    private VelocityDeviceStatus VelocityUsbStatus
    {
      get { return _velocityUsbStatus; }
      set
      {
        _velocityUsbStatus = value;
        UpdateImageStatus(_velocityUsbStatus);
      }
    }

    /// <summary>
    /// Applies rules in order. A null status is ignored. No device means NoHardware. The error code
    /// checked here means InitializationFailure and skips the cache and LED steps. Otherwise the
    /// sensor cache is cleared or started, the state is mapped to ImageStatus, and the LED is set.
    /// </summary>
    private void UpdateImageStatus(VelocityDeviceStatus status)
    {
      if (status == null)
      {
        Log.Warn($"UpdateImageStatus was called with null status.");
        return;
      }

      Log.Info($"Updating ImageStatus using Velocity State: {status.State}, SensorConnected: {status.IsSensorConnected}");

      if (_velocityUsbDevice == null)
      {
        Log.Info("No USB device connected - setting ImageStatus to NoHardware");
        ImageStatus = ImageStatus.NoHardware;
        return;
      }

      if (status.ErrorCode == (int)VelocityInitStatus.Error)
      {
        ImageStatus = ImageStatus.InitializationFailure;
        return;
      }

      // If we are running but disconnected we should be sure to clear cache
      if (status.IsSensorConnected == 0)
      {
        // SensorRemoved is sent only when the cache was complete. IsSensorDataCached is false
        // during a build, so a disconnect during a build sends no removal.
        if (IsSensorDataCached)
        {
          Log.Info("Sensor disconnected - clearing sensor data cache...");
          ClearCachedSensorData();
          var modification = DeviceModification.SensorRemoved;
          _deviceManager.SendDeviceChangedNotification(this.DeviceId, modification);
        }
      }
      else if (!IsSensorDataCached && !IsSensorDataCacheInProcess)
      {
        // The cache is built on a pool thread, so this status update returns without waiting for
        // the hardware reads.
        Log.Info("Sensor connected - creating sensor data cache...");

        // Create cache in a thread so it can report faster to the caller
        Task.Factory.StartNew(() =>
        {
          // CreateCachedSensorData also sets this flag and clears it in its finally block. The
          // flag is therefore already false before the notification below.
          IsSensorDataCacheInProcess = true;
          if (!IsSensorDataCached)
          {
            // Checked again because another path may have filled the cache between scheduling and
            // running.
            CreateCachedSensorData();
          }
          var modification = DeviceModification.SensorAdded;
          // SensorAdded is sent even when the build could not fill every cache field.
          _deviceManager.SendDeviceChangedNotification(this.DeviceId, modification);
          IsSensorDataCacheInProcess = false;
          Log.Info("Sensor connected - sensor cache created and modification event sent.");
        });
      }

      // For example, Running without calibration info maps to ImagerInitializing.
      // CreateCachedSensorData calls UpdateImageStatus again after building calibration, which
      // turns it into Ready.
      switch (status.State)
      {
        case (int)VelocityState.Disabled:
          ImageStatus = ImageStatus.ImagerInitializing;
          break;
        case(int)VelocityState.Idle:
          ImageStatus = ImageStatus.Ok;
          break;
        case (int)VelocityState.Enabled:
          // Enabled with no sensor reports NoSensorAttached. With a sensor, it reports
          // ImagerInitializing.
          ImageStatus = (status.IsSensorConnected == 1) ? ImageStatus.ImagerInitializing : ImageStatus.NoSensorAttached;
          break;
        case (int)VelocityState.Running:
          ImageStatus = (_calibrationInfo == null) ? ImageStatus.ImagerInitializing : ImageStatus.Ready;
          break;
        case (int)VelocityState.ExposureError:
          ImageStatus = ImageStatus.ExposureFailure;
          break;
        case (int)VelocityState.Busy:
          ImageStatus = ImageStatus.Busy;
          break;
        // This state is matched through a protocol constant rather than a VelocityState member.
        case Constants.STATUS_STATE_DATA_READY:
          ImageStatus = ImageStatus.ImageAvailable;
          break;
        default: //Includes Unknown state
          // Any other state value, including an unknown state, is treated as no hardware.
          ImageStatus = ImageStatus.NoHardware;
          break;
      }
      // Runs after every state mapping, so the LED follows ImageStatus.
      UpdateConnectivityLed(ImageStatus);
    }

    /// <summary>
    /// Refreshes the status and returns whether the state is above Idle. When the state is below
    /// Enabled, it asks the device to Initialize. If that call succeeds and waitTimeMs is positive,
    /// it re-checks every 200 ms until the state rises above Idle or time runs out. For example,
    /// 15000 ms allows about 75 checks. Zero or a negative value never waits.
    /// </summary>
    private bool VerifyVelocityUsbInitialized(int waitTimeMs = 0)
    {
      if (_velocityUsbDevice == null)
      {
        Log.Warn("VerifyVelocityUsbInitialized called but no underlying USB device is connected.");
        return false;
      }

      var status = _velocityUsbDevice.GetStatus();
      if (status != null)
      {
        VelocityUsbStatus = status;
        Log.Debug($"VerifyVelocityUsbInitialized - starting state: {VelocityUsbStatus?.State}");
      }

      // A null status makes this lifted comparison false, so nothing is initialized and the method
      // returns false.
      if (VelocityUsbStatus?.State < (int) VelocityState.Enabled)
      {
        // Initialize the device - note VelocityState should change to running at some point
        // To avoid deadlocks in the device module where this function is called, we use a
        // small timeout to wait for the device to finish initialization before returning.
        if (_velocityUsbDevice.Initialize() && waitTimeMs > 0)
        {
          Log.Info($"VerifyVelocityUsbInitialized - Waiting up to {waitTimeMs} ms for initialization to complete...");
          DateTime end = DateTime.Now + TimeSpan.FromMilliseconds(waitTimeMs);
          while (DateTime.Now < end)
          {
            // read the status manually for now if polling thread is terminating
            if (_statusThread == null)
            {
              var retryStatus = _velocityUsbDevice.GetStatus();
              if (retryStatus != null)
              {
                VelocityUsbStatus = retryStatus;
              }
            }

            Log.Debug($"VerifyVelocityUsbInitialized - Current state: {VelocityUsbStatus?.State}");
            if (VelocityUsbStatus?.State > (int) VelocityState.Idle)
            {
              break;
            }

            Thread.Sleep(200);
          }
        }
      }

      Log.Debug($"VerifyVelocityUsbInitialized - Finished with state {VelocityUsbStatus?.State}");
      return VelocityUsbStatus?.State > (int) VelocityState.Idle;
    }

    /// <summary>
    /// Counts as cached only with all four fields filled and no build in progress, so a cache under
    /// construction reads as not cached.
    /// </summary>
    private bool IsSensorDataCached
    {
      get
      {
        return _calibrationInfo != null &&
          _cachedCalibrationData != null &&
          _cachedVelocitySensorInfo != null &&
          _cachedVelocityDeviceInfo != null && false == IsSensorDataCacheInProcess;
      }
    }

    /// <summary>
    /// Plain auto-property shared by the status path and the background build without locking.
    /// </summary>
    private bool IsSensorDataCacheInProcess
    {
      get;
      set;
    }

    /// <summary>
    /// ImageStatus and notifications are not touched here. Callers that need them must update them.
    /// </summary>
    private void ClearCachedSensorData()
    {
      _calibrationInfo = null;
      _cachedCalibrationData = null;
      _cachedVelocitySensorInfo = null;
      _cachedVelocityDeviceInfo = null;
    }

    /// <summary>
    /// Rebuilds the whole cache with the build flag set. It clears the cache, then GetDeviceInfo
    /// and GetSensorInfo refill the raw info. It then reads the calibration bytes and builds
    /// calibration info for the binning in the current status. If sensor info comes back null,
    /// calibration is not read and ImageStatus is not refreshed.
    /// </summary>
    private void CreateCachedSensorData()
    {

      if (_velocityUsbDevice != null)
      {
        // Create a scoped flag to track if we're creating cache
        try
        {
          // While this is true, UpdateImageStatus will not schedule another build. That includes
          // the call this method makes at its end.
          IsSensorDataCacheInProcess = true;

          // Clear out any cached data before starting, and stop
          // if the user has already disconnected the device.
          ClearCachedSensorData();

          // With an empty cache, GetDeviceInfo reads the device info and waits up to 15 s for
          // initialization.
          var deviceInfo = GetDeviceInfo();
          if (deviceInfo != null)
          {
            Log.Info($"Finished creating cache for DeviceInfo - Name: {deviceInfo.Name}, Id: {deviceInfo.DeviceId}");
          }

          var sensorInfo = GetSensorInfo();
          if (sensorInfo != null)
          {
            // The generation is computed only for the log line below.
            string sensorGen = GetSensorGeneration(sensorInfo.SerialNumber, _cachedVelocitySensorInfo.Type);
            Log.Info($"Finished creating cache for SensorInfo - Model: {sensorInfo.ModelName}, Serial: {sensorInfo.SerialNumber}, " +
              $"Size: {sensorInfo.Size}, Generation: {sensorGen}, Family: {sensorInfo.Family}, Brand: {sensorInfo.Brand}");

            // Get calibration data for the image (we do not have backup logic, if this fails we will not cache any data)
            Log.Info("Reading calibration data from sensor now...");
            // A null result leaves both calibration fields empty, so IsSensorDataCached stays
            // false and ReadImage will try to read calibration again.
            _cachedCalibrationData = _velocityUsbDevice.ReadCalibrationData();
            if (_cachedCalibrationData != null)
            {
              Log.Info($"Retrieved {_cachedCalibrationData.Length} bytes of calibration data.");

              //choosing one of three, raw in binned, raw in unbinned, or raw in raw.
              _calibrationInfo = _calibrationFactory.CreateCalibrationInfo(_cachedCalibrationData, (VelocityUsbStatus?.Binning == 1), sensorInfo);
              // The binning comes from the status that GetSensorInfo just refreshed.
              Log.Info($"Finished creating calibration info for sensor {_calibrationInfo?.SerialNumber} with IsBinned: {_calibrationInfo?.IsBinned}");
            }

            // Need to have calibration info before updating Image status
            UpdateImageStatus(VelocityUsbStatus);
          }
        }
        finally
        {
          // Cleared even when a read throws. The exception itself still propagates to the caller,
          // which may be the Task started in UpdateImageStatus.
          IsSensorDataCacheInProcess = false;
        }
      }
    }

    /// <summary>
    /// Rebuilds an image from two frames kept in device HyperRam. Frame 0 is unpacked into
    /// imageData and frame 1 into blackData. The result is blackData with each pixel reduced by the
    /// matching imageData pixel.
    /// </summary>
    private byte[] ReadImageFromHyperRam()
    {
      if (_velocityUsbDevice ==null) {
        Log.Warn("Attempt to read HyperRam with null or missing Velocity Usb Device");
        return null;
      }

      // Frame 0 is requested first. Any missing frame or a size mismatch ends the recovery with
      // null.
      byte[] darkFrame = _velocityUsbDevice.ReadHyperRamFrame(0);
      if (darkFrame == null)
      {
        Log.Error("Error reading dark frame from Hyperram");
        return null;
      }

      byte[] lightFrame = _velocityUsbDevice.ReadHyperRamFrame(1);
      if (lightFrame == null)
      {
        Log.Error("Error reading light frame from Hyperram");
        return null;
      }

      if (lightFrame.Length != darkFrame.Length)
      {
        Log.Error($@"Unexpected error, dark and light frames differ. Dark Packed Length: {darkFrame.Length}, Light Packed Length: {lightFrame.Length}");
        return null;
      }

      Log.Debug("Unpacking frames from HyperRam");

      // Use TERM36 encoding to unpack the hyperram data, see Velocity_NP_and_USB_Protocol_V3.1.pdf Appendix for
      // additional information on TERM36 format.
      int packedLength = lightFrame.Length;
      // Every 3 packed bytes become 4 output bytes, two little-endian 16-bit values. For example,
      // 6 packed bytes unpack to 8.
      int unpackedLength = packedLength * 4 / 3;
      byte[] imageData = new byte[unpackedLength];
      byte[] blackData = new byte[unpackedLength];
      int j = 0;
      int k = 0;
      for (int i = 0; i < (packedLength - 2); i += 3)
      {
        imageData[j++] = darkFrame[i];
        imageData[j++] = (byte)(darkFrame[i + 1] & 0xf);
        // The first value of each group is byte 0 plus the low nibble of byte 1 as its high byte.
        // The second value is built from the nibbles of bytes 1 and 2 as written.
        imageData[j++] = (byte)((((darkFrame[i + 1] >> 4) & 0xf) + ((darkFrame[i + 2] & 0xf) << 4)) & 0xf0); //only 12bits
        imageData[j++] = (byte)((darkFrame[i + 2] >> 4) & 0xf);
        blackData[k++] = lightFrame[i];
        blackData[k++] = (byte)(lightFrame[i + 1] & 0xf);
        blackData[k++] = (byte)((((lightFrame[i + 1] >> 4) & 0xf) + ((lightFrame[i + 2] & 0xf) << 4)) & 0xf0); //only 12bits
        blackData[k++] = (byte)((lightFrame[i + 2] >> 4) & 0xf);
      }

      // Subtract the dark frame, we'll assume this logic works for all image types because that's how EndoCaptured works
      Log.Debug($"Subtracting dark frame");
      // Steps 2 bytes at a time, one 16-bit pixel per step.
      for (int i = 0; i < unpackedLength; i += 2)
      {
        // This gets is more clean to represent all the pixels as ushort
        var darkPixel = BitConverter.ToUInt16(imageData, i);
        // The subtraction is done in int and clamped at 0. For example, 100 − 150 = −50 is stored
        // as 0.
        var dataPixel = (ushort)Math.Max((BitConverter.ToUInt16(blackData, i) - darkPixel), 0);
        var dataBytes = (BitConverter.GetBytes(dataPixel));

        //Set our image data to these bytes
        blackData[i] = dataBytes[0];
        blackData[i + 1] = dataBytes[1];

      }
      // blackData was overwritten in place with the differences and is returned as 16-bit pixel
      // bytes.
      return blackData;
    }

    /// <summary>
    /// Runs on the background thread started by Attach, Initialize or UpgradePackage. It blocks for
    /// status interrupts on its own device handle and queues each status for assignment. It ends on
    /// cancellation, a null status or an exception, and detaches the device when it was not
    /// cancelled.
    /// </summary>
    private void PollStatusThread()
    {
      Log.Info("Starting Status thread...");

      VelocityUsbDevice device;

      try
      {
        // Each thread start replaces the source, which is how Attach, Dispose and UpgradePackage
        // can cancel the thread that is running now.
        _cancellationTokenSource = new CancellationTokenSource();
        // A second device instance on the same path handles the blocking waits, separate from the
        // instance used for commands.
        device = VelocityUsbDevice.CreateDevice(_velocityUsbDevice.DevicePath);
        // Assignments are chained with ContinueWith, so they run one after another on pool threads
        // in arrival order. The blocking wait loop never waits for UpdateImageStatus.
        Task updateChain = Task.FromResult(0);
        while (!_cancellationTokenSource.IsCancellationRequested)
        {
          // Cancellation surfaces as OperationCanceledException, which the catch below treats as a
          // normal shutdown.
          var status = device.WaitForStatus(_cancellationTokenSource.Token);
          if (status != null)
          {
            Log.Info($"Status interrupt received from Usb - State: {status.State} ErrorCode: {status.ErrorCode}");
            if (status.ErrorCode != (int)VelocityInitStatus.Ok)
            {
              // Initialization error, report the event
              Task.Factory.StartNew(() =>
              {
                var sensorInfo = device.GetSensorInfo();
                // Runs on a separate task so the fleet report, which reads the sensor, does not
                // delay the next status wait.
                _fleetManager.EventDetected(DeviceId, sensorInfo?.Serial, GetEventDescription(status.ErrorCode), status.ErrorCode);
              });
            }

            // Make sure the GUI can use the updated status without waiting for assignment
            updateChain = updateChain.ContinueWith(t => VelocityUsbStatus = status);
          }
          else
          {
            // A null status ends polling. Because no cancellation was requested, the finally block
            // detaches the device.
            Log.Warn("WaitForStatus returned NULL - terminating status polling thread");
            break;
          }
        }
      }
      catch (OperationCanceledException)
      {
        // Nothing to handle, just means we have been cleaned up via Uninitialized and the device is known to be null
        Log.Info("Polling status thread is terminating due to cancellation request.");
      }
      catch (Exception ex)
      {
        Log.Error("Unexpected exception occurred in polling status thread - polling thread terminated", ex);
      }
      finally
      {
        // Device needs to be reset if we reach the end of this thread unexpectedly
        // We only want to log this error once (not in the case that we've been detached)
        Log.Info("Ending Status thread...");
        // A null source or an uncancelled one both count as unexpected. Detach then takes
        // _lockAttach and tears down the device.
        if (!(_cancellationTokenSource?.IsCancellationRequested == true))
        {
          Log.Warn("Status thread terminated unexpectedly, detaching VelocityUsbDevice now!");
          Detach();
        }
      }
      // Reached after every ending, including a requested cancellation.
      ImageStatus = ImageStatus.NoHardware;
      _statusThread = null;
    }
    #endregion VelocityUsbDevice

    #region Private Methods

    /// <summary>
    /// The rotated bitmap has swapped dimensions for ±90 degrees. ReadImage passes only 0 and ±90.
    /// </summary>
    private BitmapSource RotateBitmap(BitmapSource bitmapSource, double angleDegrees)
    {
      var transformedBitmap = new TransformedBitmap();
      transformedBitmap.BeginInit();
      transformedBitmap.Source = bitmapSource;
      transformedBitmap.Transform = new RotateTransform(angleDegrees);
      transformedBitmap.EndInit();
      return transformedBitmap;
    }

    /// <summary>
    /// Maps the error codes reported by the poll thread to the text sent to the fleet manager.
    /// Unlisted codes become "Unknown Event".
    /// </summary>
    private string GetEventDescription(int deviceCode)
    {
      switch (deviceCode)
      {
        case (int)VelocityInitStatus.Ok:
          return "No Events Detected";
        case (int)VelocityInitStatus.CypressFailed:
          return "Cypress Failed Initialization";
        case (int)VelocityInitStatus.UsbFailed:
          return "USB Failed Initialization";
        case (int)VelocityInitStatus.SensorFailed:
          return "Sensor Failed Initialization";
        case (int)VelocityInitStatus.IrqError:
          return "IRQ Operation Failure";
        case (int)VelocityInitStatus.UsbError:
          return "USB Operation Failure";
        case (int)VelocityInitStatus.AcquisitionTimeout:
          return "Acquisition Timeout";
        case (int)VelocityInitStatus.SensorNotSupported:
          return "Sensor Not Supported";
        case (int)VelocityInitStatus.IncompleteReadout:
          return "Incomplete Sensor Readout";
        case (int)VelocityInitStatus.FpgaReset:
          return "Device FPGA Reset";
        case (int)VelocityInitStatus.FluorescenceReset:
          return "Device GPIF Reset";
        default:
          return "Unknown Event";
      }
    }

    /// <summary>
    /// Returns null for an empty serial. Sensors whose OEM byte equals SensorBrand.Xios get the
    /// fixed string that GetSensorModel compares against. All others are resolved from the serial
    /// by the converter.
    /// </summary>
    private string GetSensorBrand(string serialNumber, byte oem)
    {
      if (string.IsNullOrEmpty(serialNumber))
      {
        return null;
      }

      if (oem == (byte)SensorBrand.Xios)
      {
        return "XIOS";
      }
      return _sensorSerializationConverter.GetSensorBrand(serialNumber);
    }

    /// <summary>
    /// Known type bytes map straight to "Select", "Supreme" or "Velocity". Only unknown types fall
    /// back to the serial-based converter, and an empty serial gives null.
    /// </summary>
    private string GetSensorFamily(string serialNumber, byte sensorType)
    {
      if (string.IsNullOrEmpty(serialNumber))
      {
        return null;
      }

      if ((sensorType == (byte)SensorFamily.Gen1) || (sensorType == (byte)SensorFamily.Gen2))
      {
        return "Select";
      }
      else if ((sensorType == (byte)SensorFamily.Gen3a) || (sensorType == (byte)SensorFamily.Gen3b))  
      {
        return "Supreme";
      }
      else if (sensorType == (byte)SensorFamily.Gen4)
      {
         return "Velocity";
      }
      return _sensorSerializationConverter.GetSensorFamily(serialNumber);
    }

    /// <summary>
    /// Picks one of two model names per type group, depending on the brand. Types outside the three
    /// groups fall back to the serial-based converter.
    /// </summary>
    private string GetSensorModel(string serialNumber, byte sensorType, byte oem)
    {
      if (string.IsNullOrEmpty(serialNumber))
      {
        return null;
      }

      var brand = GetSensorBrand(serialNumber, oem);

      switch (sensorType)
      {
        case (byte)SensorFamily.Gen1:
        case (byte)SensorFamily.Gen2:
          return brand == "XIOS" ? "Xios XG Select" : "Melretra Elite";
        case (byte)SensorFamily.Gen3a:
        case (byte)SensorFamily.Gen3b:
          return brand == "XIOS" ? "Xios XG Supreme" : "Melretra 33";
        case (byte)SensorFamily.Gen4:
          return brand == "XIOS" ? "Xios AE" : "Melretra AE";
      }
      return _sensorSerializationConverter.GetSensorModel(serialNumber);
    }

    /// <summary>
    /// Returns null for an empty serial. The tests run in order against the numeric enum values, so
    /// a type inside both ranges reports "Gen1". The Gen4 type reports "Gen3", and anything else is
    /// resolved from the serial.
    /// </summary>
    private string GetSensorGeneration(string serialNumber, byte sensorType)
    {
      if (string.IsNullOrEmpty(serialNumber))
      {
        return null;
      }

      // The first sensor type range reports as generation one, the second range as generation two
      if (sensorType >= (byte)SensorFamily.Gen1 && sensorType <= (byte)SensorFamily.Gen3a)
      {
        return "Gen1";
      }
      if (sensorType >= (byte)SensorFamily.Gen2 && sensorType <= (byte)SensorFamily.Gen2 + 3)
      {
        return "Gen2";
      }
      if (sensorType == (byte)SensorFamily.Gen4)
      {
        return "Gen3";
      }
      return _sensorSerializationConverter.GetSensorGeneration(serialNumber);
    }

    /// <summary>
    /// Finds the manifest entry by a case-insensitive full path match and deserializes it as XML. A
    /// missing entry or a deserialization error yields null.
    /// </summary>
    private FirmwarePackageManifest LoadFirmwarePackageManifestFromStream(Stream stream)
    {
      // Disposing the ZipArchive closes the caller's stream, and the callers' using blocks then
      // dispose it again.
      using (var zip = new ZipArchive(stream, ZipArchiveMode.Read))
      {
        var manifestEntry =
          zip.Entries.FirstOrDefault(it => it.FullName.Equals(FirmwarePackageManifest.MANIFEST_FILENAME, StringComparison.InvariantCultureIgnoreCase));
        if (manifestEntry != null)
        {
          using (var s = manifestEntry.Open())
          {
            try
            {
              XmlSerializer xmlSerializer = new XmlSerializer(typeof(FirmwarePackageManifest));
              return (FirmwarePackageManifest)xmlSerializer.Deserialize(s);
            }
            catch (Exception ex)
            {
              Log.ErrorFormat("Cannot load manifest file\n{0}", ex);
            }
          }
        }
      }
      return null;
    }

    /// <summary>
    /// Extracts into a new, randomly named folder under the user's temporary path and returns that
    /// path. Any extraction error is logged and gives null.
    /// </summary>
    private string ExtractFilesFromZippedPackage(Stream zipStream)
    {
      // Extract zip of files to %TEMP%/randomFile/
      var tempDirectory = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
      try
      {
        using (ZipArchive zip = new ZipArchive(zipStream, ZipArchiveMode.Read))
        {
          zip.ExtractToDirectory(tempDirectory);
        }
      }
      catch (Exception e)
      {
        Log.ErrorFormat($@"Failed to expand zip File: {e.Message} ");
        return null;
      }

      return tempDirectory;
    }

    /// <summary>
    /// A missing manifest throws FileNotFoundException. Both upgrade methods call this inside a try
    /// that catches it.
    /// </summary>
    private FirmwarePackageManifest LoadFirmwarePackageManifestFromFolder(string firmwareFolder)
    {
      using (var manifest = new FileStream(Path.Combine(firmwareFolder, FirmwarePackageManifest.MANIFEST_FILENAME), FileMode.Open))
      {
        XmlSerializer xmlSerializer = new XmlSerializer(typeof(FirmwarePackageManifest));
        return (FirmwarePackageManifest)xmlSerializer.Deserialize(manifest);
      }
    }

    /// <summary>
    /// Puts the device in upgrade mode, uploads the file and starts the upgrade at offset 0 with
    /// the file's length. It then polls every 5 s until the status is Success or the timeout
    /// passes. For example, a 2-minute timeout allows about 24 polls. Upgrade mode is left on every
    /// path after it was entered.
    /// </summary>
    private bool UploadFileAndWaitForUpgradeCompletion(string filePath, ushort targetId, TimeSpan timeout)
    {
      bool success = false;

      if (_velocityUsbDevice == null)
      {
        Log.Warn("UploadFileAndWaitForUpgradeCompletion called without underlying USB device connected.");
        return false;
      }

      Log.Info($@"Upgrading Target ID: {targetId} and waiting up to {timeout.TotalSeconds} seconds for completion...");

      // If upgrade mode cannot be entered, nothing is uploaded and the method returns false at
      // once.
      if (_velocityUsbDevice.SetUpgradeMode(true))
      {
        Log.Info($"Uploading file {filePath} now...");
        if (!_velocityUsbDevice.UploadFile(filePath, true))
        {
          Log.Error("Error uploading upgrade file to memory");
          success = false;
        }
        else
        {
          var fileLen = new FileInfo(filePath).Length;
          Log.Info($"Starting upgrade for target {targetId} with file length: {fileLen}");

          if (!_velocityUsbDevice.StartUpgrade(targetId, (ushort)0, fileLen))
          {
            Log.Error("Error starting upgrade.");
            success = false;
          }
          else
          {
            Log.Info($"Waiting for upgrade to complete - Timeout: {timeout.TotalSeconds} seconds");
            DateTime end = DateTime.Now + timeout;
            // Keeps the value 0xFF only if the loop never read a status. A timeout that read some
            // other status still returns false, because success was never set.
            byte upgradingStatus = 0xFF;

            while (DateTime.Now < end)
            {
              upgradingStatus = _velocityUsbDevice.GetUpgradeStatus(targetId);
              Log.Debug($@"Upgrade Status: {upgradingStatus}");

              if (upgradingStatus == (byte)UpgradeState.Success)
              {
                Log.Info("Upgrade completed successfully");
                success = true;
                break;
              }
              Thread.Sleep(TimeSpan.FromSeconds(5));
            }


            if (upgradingStatus == 0xFF)
            {
              // We timed out or fell-through in a busy state without termination
              Log.Error("Error encountered during upgrade");
              success = false;
            }
          }
        }

        // Remove upgrade mode and allow the targetId to boot into normal mode
        _velocityUsbDevice.SetUpgradeMode(false);
      }
      else
      {
        Log.Error("Could not start upgrade mode");
        return false;
      }
      return success;
    }

    /// <summary>
    /// Upgrades one manifest package. For the interface package, the FPGA files are flashed first
    /// and the DEVICE_TYPE_CYPRESS files only if the FPGA step succeeded or had no entry. Any other
    /// id is treated as a sensor package and flashed only when it matches the connected sensor's
    /// generation. Each file's result overwrites success, so the last file decides. Exceptions,
    /// including the 404 thrown below, are caught and return false.
    /// </summary>
    private bool UpgradePackage(FirmwarePackageManifest.DevicePackage devicePackage, string firmwareFolder)
    {
      bool success = false;

      try
      {
        Log.InfoFormat("Performing upgrade for target device: {0} to version: {1}", devicePackage.Id, devicePackage.Version);

        if (devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_VELOCITY_INTERFACE)
        {
          //This is the Velocity USB interface itself
          Log.Debug("Upgrading Velocity Interface...");
          // SingleOrDefault throws when the package lists more than one FPGA device. The catch
          // below turns that into false.
          FirmwarePackageManifest.Device fpgaPackage = devicePackage.Devices.SingleOrDefault(d => d.Type == FirmwarePackageManifest.DEVICE_TYPE_FPGA);
          if (fpgaPackage != null)
          {
            foreach (FirmwarePackageManifest.File fileDetails in fpgaPackage.Files)
            {
              string filePath = Path.Combine(firmwareFolder, fileDetails.Path);
              Log.Info("Upgrading velocity FPGA to version " + fileDetails.Version + " using " + filePath);

              // Each FPGA file gets up to 5 minutes. Later files still run after an earlier
              // failure, and only the last result is kept.
              success = UploadFileAndWaitForUpgradeCompletion(filePath, (ushort) UpgradeTarget.Fpga, TimeSpan.FromMinutes(5));
              if (success)
              {
                Log.Info("Successfully upgraded FPGA to version: " + fileDetails.Version);
              }
              else {
                Log.Error("FPGA upgrade failed.");
              }
            }
          }

          // Only update FX3 core if FPGA went well, or was not supported.
          if (fpgaPackage == null || success)
          {
            FirmwarePackageManifest.Device cypressPackage =
              devicePackage.Devices.SingleOrDefault(d => d.Type == FirmwarePackageManifest.DEVICE_TYPE_CYPRESS);
            if (cypressPackage != null)
            {
              foreach (FirmwarePackageManifest.File fileDetails in cypressPackage.Files)
              {
                string filePath = Path.Combine(firmwareFolder, fileDetails.Path);
                Log.Info("Upgrading velocity firmware to version " + fileDetails.Version + " using " + filePath);

                // Just in case, stop the polling thread before performing an upgrade
                Uninitialize();
                // Polling is stopped so its status waits do not overlap the flash. It is restarted
                // after the attempts below, once for each file.
                _cancellationTokenSource.Cancel();
                _statusThread = null;

                // Tests the bit at position (int)UpgradeTarget.Fx3 in the device's
                // supported-target mask to choose between the upgrade-target path and the direct
                // UpgradeFirmware path.
                var upgradeFx3TargetSupported = (_velocityUsbDevice.GetUpgradeTargets() & (1 << (int)UpgradeTarget.Fx3)) != 0;

                // Try the process multiple times if needed, future upgrade/downgrade/...
                int currentTest = 0;
                int numberOfAttempts = 5;
                // Up to 5 attempts, repeated only while the upload or its read-back verification
                // fails.
                do
                {
                  currentTest++;
                  Log.Debug($@"Velocity firmware upgrade attempt {currentTest}");
                  if (upgradeFx3TargetSupported)
                  {
                    Log.Info($"New Cypress upgrade method is supported");
                    success = UploadFileAndWaitForUpgradeCompletion(filePath, (ushort) UpgradeTarget.Fx3,
                      TimeSpan.FromMinutes(2));
                    if (success)
                    {
                      Log.Info("Successfully upgraded Cypress firmware to version: " + fileDetails.Version);

                      // Now that firmware has been updated, we can checksum it to see if it is working
                      // if it isn't working, we will want to increment our currentTest and try again.
                      Log.Info($"Reading velocity firmware back from device.");
                      // Verification reads back exactly as many flash bytes as the local file
                      // holds. It passes only when the lengths and every byte match.
                      var localFirmware = File.ReadAllBytes(filePath);
                      var hardwareFirmware = _velocityUsbDevice.DownloadFlash(localFirmware.Length);

                      Log.Info($@"Verifying velocity firmware upgrade.");
                      success = (hardwareFirmware?.Length == localFirmware.Length) && localFirmware.SequenceEqual(hardwareFirmware);
                      if (!success)
                      {
                        Log.Error($@"Firmware verification failed on attempt {currentTest} of {numberOfAttempts}");
                      }
                    }
                    else
                    {
                      Log.Error("Cypress firmware upgrade failed.");
                    }
                  }
                  else
                  {
                    Log.Info($"New Cypress upgrade method is not supported");
                    // Used when the target bit is absent. Its result is verified by the same
                    // read-back comparison.
                    success = _velocityUsbDevice.UpgradeFirmware(filePath);
                    if (success)
                    {
                      Log.Info($"Reading velocity firmware back from device.");
                      var localFirmware = File.ReadAllBytes(filePath);
                      var hardwareFirmware = _velocityUsbDevice.DownloadFlash(localFirmware.Length);

                      Log.Info($@"Verifying velocity firmware upgrade.");
                      success = (hardwareFirmware?.Length == localFirmware.Length) && localFirmware.SequenceEqual(hardwareFirmware);
                      if (!success)
                      {
                        Log.Error($@"Firmware verification failed on attempt {currentTest} of {numberOfAttempts}");
                      }
                    }
                  }
                }
                while (!success && (currentTest < numberOfAttempts));

                // Initialize polling once firmware upload is done and the device boots normally
                // Try and get the status, we still won't be initialized but we want our polling thread fired back up.
                _statusThread = new Thread(PollStatusThread) { IsBackground = true };
                // Polling restarts whatever the outcome, then the status is re-read and the image
                // status refreshed.
                _statusThread.Start();
                _velocityUsbStatus = _velocityUsbDevice.GetStatus();
                UpdateImageStatus(_velocityUsbStatus);
                // Called without a wait time, so this only asks the device to initialize and does
                // not wait for it.
                VerifyVelocityUsbInitialized();

                if (success)
                {
                  Log.Info("Velocity Firmware Upgrade successful.");
                }
                else
                {
                  Log.Error("An error occurred while upgrading velocity firmware.");
                }
              }
            }
          }

        }
        else
        {
          // Read directly from hardware. A missing sensor throws 404, which this method's own
          // catch turns into false.
          VelocitySensorInfo sensorInfo = _velocityUsbDevice.GetSensorInfo();
          if (sensorInfo == null)
          {
            Log.Error($"Attempt to upgrade sensor but no sensor detected.");
            throw new HttpResponseException(System.Net.HttpStatusCode.NotFound);
          }

          // Check for sensor packages that aren't for this sensor type
          var sensorGen = GetSensorGeneration(sensorInfo.Serial, sensorInfo.Type);
          Log.Debug($"Currently connected sensor generation: {sensorGen}");
          // The package id must name the generation of the connected sensor. Otherwise the package
          // fails rather than being skipped.
          if ((devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G1 && sensorGen == "Gen1") ||
              (devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G2 && sensorGen == "Gen2") ||
              (devicePackage.Id == FirmwarePackageManifest.DEVICE_PACKAGE_ID_SENSOR_G3 && sensorGen == "Gen3"))
          {
            FirmwarePackageManifest.Device sensorPackage =
              devicePackage.Devices.SingleOrDefault(d => d.Type == FirmwarePackageManifest.DEVICE_TYPE_SENSOR);
            if (sensorPackage != null)
            {
              Log.DebugFormat("Found device package for sensor id: {0} with version: {1}", devicePackage.Id, devicePackage.Version);

              FirmwarePackageManifest.File sensorUpgradeFile =
                sensorPackage.Files.SingleOrDefault(f => f.Type == FirmwarePackageManifest.FILE_TYPE_UPGRADE);
              if (sensorUpgradeFile != null)
              {
                string filePath = Path.Combine(firmwareFolder, sensorUpgradeFile.Path);
                Log.Info("Upgrading sensor upgrade firmware to version " + sensorUpgradeFile.Version + " using " + filePath);

                // The upgrade file goes first. If an operational file exists too, its result
                // replaces this one. If neither file exists, success stays false.
                success = UploadFileAndWaitForUpgradeCompletion(filePath, (ushort) UpgradeTarget.SensorUpgrade, TimeSpan.FromMinutes(2));
                if (success)
                {
                  Log.Info("Successfully upgraded sensor upgrade firmware to version: " + sensorUpgradeFile.Version);
                }
                else
                {
                  Log.Error("Failed to upgrade the Sensor upgrade firmware.");
                }
              }

              FirmwarePackageManifest.File sensorOperationalFile =
                sensorPackage.Files.SingleOrDefault(f => f.Type == FirmwarePackageManifest.FILE_TYPE_OPERATIONAL);
              if (sensorOperationalFile != null)
              {
                string filePath = Path.Combine(firmwareFolder, sensorOperationalFile.Path);
                Log.Info("Upgrading sensor operational firmware to version " + sensorOperationalFile.Version + " using " + filePath);

                success = UploadFileAndWaitForUpgradeCompletion(filePath, (ushort) UpgradeTarget.SensorOperational, TimeSpan.FromMinutes(2));
                if (success)
                {
                  Log.Info("Successfully upgraded sensor operational firmware to version: " + sensorOperationalFile.Version);
                }
                else
                {
                  Log.Error("Failed to upgrade the Sensor operational firmware.");
                }
              }

            }
          }
          else
          {
            Log.DebugFormat("Currently connected sensor does not support this device pacakge");
            success = false;
          }
        }
      }
      catch (Exception ex)
      {
        Log.ErrorFormat("Exception occurred during UpgradePackage\n{0}", ex);
        success = false;
      }

      return success;
    }

    /// <summary>
    /// Any setting change re-evaluates the LED, so a newly configured server name switches it from
    /// internal-off to software control.
    /// </summary>
    private void OnSettingChanged(object sender, SettingChangedEventArgs args)
    {
      UpdateConnectivityLed(ImageStatus);
    }

    /// <summary>
    /// With no server name configured, the LED goes to the internal off state unless DeviceStatus
    /// is Warning. Otherwise it is on only when ImageStatus is Ready and off under software control
    /// in every other status.
    /// </summary>
    private void UpdateConnectivityLed(ImageStatus currentStatus)
    {
      if (_velocityUsbDevice != null)
      {
        Log.Info("Updating Connectivity LED");

        if (DeviceStatus != DeviceStatus.Warning && string.IsNullOrEmpty(_settingsManager.SidexisServerName))
        {
          Log.Info("Host not configured yet");
          _velocityUsbDevice.SetLedState((int)UsbLedStatus.OffInternal);
        }
        else
        {
          Log.Info($"Host configured, ImageStatus = {currentStatus}");
          _velocityUsbDevice.SetLedState((currentStatus == ImageStatus.Ready) ? (byte)UsbLedStatus.OnSoftwareControlled : (byte)UsbLedStatus.OffSoftwareControlled);
        }

      }
    }

    /// <summary>
    /// Resets the device, sleeps timeOut ms while it re-enumerates, then checks every 300 ms for up
    /// to 25 s. Each check looks for the device in the device manager and verifies initialization
    /// with the time that remains. A timeout is only logged, and the method always returns
    /// normally.
    /// </summary>
    private void ResetDeviceAndWait(int timeOut)
    {
      Log.Info("Resetting Velocity device...");
      _velocityUsbDevice?.ResetDevice();

      // Now wait the time for device to enumerate during reset
      Thread.Sleep(timeOut);

      // Now attempt to continue polling for 25s from now.
      DateTime end = DateTime.Now + TimeSpan.FromSeconds(25);
      bool initialized = false;
      do
      {
        // Wait 300ms before retrying
        Thread.Sleep(300);

        // See if our device is in the list of devices yet - if so VID/PID matches and it is online, see if init completes
        if (_deviceManager.GetDevice(DeviceId) != null)
        {
          Log.Info("Velocity device has been found again. Now waiting for initialization...");

          // The remaining budget shrinks on each pass. For example, after 10 s of polling about
          // 15000 ms is left. A budget at or below zero checks the state without waiting.
          if (VerifyVelocityUsbInitialized((int)(end - DateTime.Now).TotalMilliseconds))
          {
            Log.Info("Initialization finished.");
            initialized = true;
            break;
          }
        }
      } while (DateTime.Now <= end);
      if (!initialized)
      {
        Log.Warn("We timed out waiting for the device to reset.");
      }
      Log.Info("Reset device is finished");
    }

    /// <summary>
    /// Same wait loop as ResetDeviceAndWait, but after an FPGA-only reset. Initialize calls it with
    /// a 3000 ms settle time.
    /// </summary>
    private void ResetFpgaAndWait(int timeOut)
    {
      Log.Info("Resetting Velocity FPGA...");
      _velocityUsbDevice?.ResetDeviceFpga();

      // Now wait the time for device to enumerate during reset
      Thread.Sleep(timeOut);

      // Now attempt to continue polling for 25s from now.
      DateTime end = DateTime.Now + TimeSpan.FromSeconds(25);
      bool initialized = false;
      do
      {
        // Wait 300ms before retrying
        Thread.Sleep(300);

        // See if our device is in the list of devices yet - if so VID/PID matches and it is online, see if init completes
        if (_deviceManager.GetDevice(DeviceId) != null)
        {
          Log.Info("Velocity device has been found again. Now waiting for FPGA initialization...");

          // VerifyVelocityUsbInitialized re-reads the status, so a successful check here also
          // refreshes ImageStatus and the LED.
          if (VerifyVelocityUsbInitialized((int)(end - DateTime.Now).TotalMilliseconds))
          {
            Log.Info("FPGA Initialization finished.");
            initialized = true;
            break;
          }
        }
      } while (DateTime.Now <= end);
      if (!initialized)
      {
        Log.Warn("We timed out waiting for the device FPGA to reset.");
      }
      Log.Info("Reset device FPGA is finished");
    }

    #endregion Private Methods
  }
}
