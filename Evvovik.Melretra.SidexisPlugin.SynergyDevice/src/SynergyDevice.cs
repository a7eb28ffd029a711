/*
 * Drives one USB imaging sensor through an ISynergyUsbDevice handle: it sends USB_REQUEST headers,
 * sometimes followed by marshalled structs, and reads replies back into structs such as
 * USB_STATUS, USB_PARAMS and the sensor ID blocks. A cached USB_STATUS is filled both by
 * RequestStatus and by a background thread that waits on a second handle, and is translated into
 * the public ImageStatus and its change event. The constructor starts a status read that also
 * caches version and sensor ID data, and Initialize checks the system type and starts the status
 * thread. Request/response exchanges hold a static device lock, and ReadImage marks the cached
 * status stale so later guarded calls wait for a fresh one.
 */
using log4net;
using Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts;
using Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.Dto;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Melretra.SidexisPlugin.USBHost.Contracts;
using Evvovik.Melretra.SidexisPlugin.USBHost.Melretra;
using static Evvovik.Melretra.SidexisPlugin.USBHost.Melretra.MelretraTypes;
using System.Configuration;

namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice
{
    /// <summary>
    /// The same _synergyUsbDevice handle serves both the acquisition calls and the upgrade calls;
    /// only PollStatusThread opens a second handle on the same path.
    /// </summary>
    public class SynergyDevice : ISynergyDevice, ISynergyDeviceUpgrade, IDisposable
    {
        /// <summary>
        /// Handle used by every request/response exchange; each public call reopens it through
        /// Open(DevicePath) before use, and it is closed only by a failed system-type check in
        /// Initialize, by SendReset and by Dispose.
        /// </summary>
        private ISynergyUsbDevice _synergyUsbDevice;
        /// <summary>
        /// Background poller started by Initialize when none exists; cleared by Uninitialize after
        /// joining and by the thread itself when its loop ends, so a later Initialize can start a
        /// new one.
        /// </summary>
        private Thread _statusThread;
        private ImageStatus _imageStatus;
        /// <summary>
        /// Created by the status thread after it opens its own handle; setting it cancels that
        /// handle's pending I/O through a thread-pool wait, which is how Uninitialize unblocks the
        /// infinite WaitForStatus.
        /// </summary>
        private ManualResetEvent _statusCancelEvent;
        private bool _disposed;

        /// <summary>
        /// Last status read from the device. A State and Flag of 255 mark it as stale (set in the
        /// constructor and after ReadImage), which IsStatusCurrent checks; writes from the status
        /// paths go under _lockStatus.
        /// </summary>
        private USB_STATUS _status;
        /// <summary>
        /// Caches filled by CreateCachedData after a successful status read; the sensor entries are
        /// null when the status reports SensorTech 0, and the Get*Info methods return them as they
        /// are.
        /// </summary>
        private IdDataDto _sensorInfo;
        private SensorVersionDto _sensorVersionInfo;
        private VersionDto _deviceVersionInfo;

        /// <summary>
        /// Local copies of the sensor parameters, dark-frame type and processing control.
        /// SetSensorParams replaces all three, SendLocalParams and SetExposureReadiness send them,
        /// and GetSensorParams refreshes only _localParams from the device.
        /// </summary>
        private USB_PARAMS _localParams;
        private int _localDarkFrameType;
        private USB_PROCESSING_CTRL _localProcessing;

        /// <summary>
        /// appSettings key read and written by the UsbReadImageTimeout property.
        /// </summary>
        private const string UsbReadImageTimeoutKey = "USBDevice.ReadImageTimeoutMs";

        /// <summary>
        /// Starts with an empty handler so the ImageStatus setter can invoke it without a null
        /// check.
        /// </summary>
        public event EventHandler<StatusChangedEventArgs> OnImageStatusChanged = (d, e) => { };

        /// <summary>
        ///   Initializes a new instance of the <see cref="T:SynergyDevice" /> class. </summary>
        /// <param name="devicePath">The device path.</param>
        public SynergyDevice(string devicePath)
        {
            // Only constructs the wrapper; the device is opened later by each method's
            // Open(DevicePath) call.
            _synergyUsbDevice = new SynergyUsbDevice(devicePath);

            // Default request timeouts, in the milliseconds that RequestStatus logs;
            // UpdateInitialStatus raises WriteTimeout to 10000 for the duration of its status
            // reads.
            WriteTimeout = 200;
            ReadTimeout = 3000;
            _localDarkFrameType = 0;
            // Defaults used until SetSensorParams or GetSensorParams replaces them. With
            // BinnedMode 0xe1 the Binning property reports Unbinned, since only 0xF0 maps to
            // Binned.
            _localParams = new USB_PARAMS()
            {
                BinnedMode = 0xe1,
                TrigMode = 0xf0,
                IntegrationTime = 400,
                ResetTime = 400
            };
            // ProcessingFlags 263 is 0x107, so the 0x100 bit that SetExposureReadiness forces on
            // is already set in this default.
            _localProcessing = new USB_PROCESSING_CTRL()
            {
                ProcessingFlags = 263,
                SpotRemoverThreshold = 5,
                Acquire12Bit = 1,
                AcquisitionFrameScheme = 0
            };

            // Set to a invalid state so it is updated on first access
            ImageStatus = (ImageStatus)(-1);

            // Set status to invalid state so that UpdateInitialStatus evaluates correctly
            _status.State = 255;
            _status.Flag = 255;
            // Asynchronously pull initial status to populate cache dtos
            Task.Factory.StartNew(UpdateInitialStatus).ContinueWith(task =>
            {
                // The continuation runs whether the status task succeeds or throws; an exception
                // from UpdateInitialStatus, such as one thrown while reading sensor ID data, is
                // only logged, so construction does not fail because of the device.
                if (task.IsFaulted)
                {
                    Log.Error("UpdateInitialStatus (ctor) resulted in an exception", task.Exception?.InnerException);
                }
                else
                {
                    Log.Info($"UpdateInitialStatus (ctor) task completed with status: {task.Status}");
                }
            });
        }

        /// <summary>
        /// Runs only if Dispose was not called, because Dispose suppresses finalization;
        /// Uninitialize returns at once when the device was never initialized.
        /// </summary>
        ~SynergyDevice()
        {
            Uninitialize();
            _synergyUsbDevice = null;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Guarded by _disposed, so a second Dispose does nothing. The status thread and exposure
        /// mode are shut down only when disposing an initialized device, and the USB wrapper is
        /// disposed only if its concrete type implements IDisposable.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (_disposed)
                return;

            if (disposing && IsInitialized)
            {
                Uninitialize();
            }

            (_synergyUsbDevice as IDisposable)?.Dispose();

            _disposed = true;
        }

        private static readonly log4net.ILog Log = LogManager.GetLogger(typeof(SynergyDevice));

        /// <summary>
        /// Both locks are static, so every SynergyDevice in the process shares them and exchanges
        /// on different devices are serialized too. _lockDevice keeps each request and its reply
        /// together; _lockStatus guards the cached _status, and where both are held _lockDevice is
        /// taken first.
        /// </summary>
        private static readonly object _lockDevice = new object();
        private static readonly object _lockStatus = new object();
        public int WriteTimeout { set; get; }
        public int ReadTimeout { set; get; }
        public string DevicePath => _synergyUsbDevice.DevicePath;

        /// <summary>
        /// Performs a full status round trip on every read instead of using the cache, so it takes
        /// _lockDevice and can block for the write and read timeouts.
        /// </summary>
        public bool IsAvailable => GetUsbStatus() != null;

        public bool IsInitialized { get; private set; }

        public bool IsReady { get; private set; }


        /// <summary>
        /// Raises OnImageStatusChanged only when the value changes; handlers run on the setting
        /// thread, which may be a status-chain task or a caller holding _lockDevice.
        /// </summary>
        public ImageStatus ImageStatus
        {
            get => _imageStatus;
            private set
            {
                if (_imageStatus != value)
                {
                    _imageStatus = value;
                    OnImageStatusChanged(this, new StatusChangedEventArgs(_imageStatus));
                }
            }
        }

        /// <summary>
        /// Null until initialized and sensor ID data is cached; otherwise derived from the local
        /// parameter copy, not read from the device, so it reflects the last SetSensorParams or
        /// GetSensorParams.
        /// </summary>
        public BinningMode? Binning
        {
            get
            {
                if (!IsInitialized || _sensorInfo == null)
                {
                    return null;
                }
                var binningMode = _localParams.BinnedMode == 0xF0 ? BinningMode.Binned : BinningMode.Unbinned;
                return binningMode;
            }
        }

        /// <summary>
        /// Read from the application config on every access: a missing, empty or non-numeric value
        /// gives 30000. The setter writes the exe config file and refreshes the section, so the
        /// next get returns the new value.
        /// </summary>
        public int UsbReadImageTimeout
        {
            get
            {
                var timeoutMs = 30000;
                var timeoutString = ConfigurationManager.AppSettings[UsbReadImageTimeoutKey];
                if (!string.IsNullOrEmpty(timeoutString))
                {
                    int parsedTimeout;
                    if (int.TryParse(timeoutString, out parsedTimeout)) timeoutMs = parsedTimeout;
                }
                return timeoutMs;
            }
            set => AddOrUpdateSetting(UsbReadImageTimeoutKey, value.ToString());
        }

        /// <summary>
        /// Sets Initializing, refreshes the status if it is stale, opens the device and checks its
        /// system type before starting the status thread. A second call returns true without
        /// repeating any of this.
        /// </summary>
        public bool Initialize()
        {
            if (IsInitialized)
            {
                Log.Warn($"SynergyDevice is already initialized.");
                return true;
            }

            IsInitialized = false;

            ImageStatus = ImageStatus.Initializing;

            // Covers the case where the constructor's background status read has not finished or
            // failed; it runs on the caller's thread, can block for the raised write timeout, and
            // exceptions from the cache reads propagate out of Initialize.
            if (!IsStatusCurrent())
            {
                UpdateInitialStatus();
            }

            // If opening fails the method returns false and ImageStatus stays Initializing.
            if (!_synergyUsbDevice.Open(DevicePath)) return IsInitialized;

            var request = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_REQUEST_DATA, STARTBLOCKS.REQUEST_GET_SYSTEM_TYPE, 0);

            lock (_lockDevice)
            {
                if (_synergyUsbDevice.WriteRequest(request, WriteTimeout))
                {
                    var systemTypeData = new byte[4];
                    // Read Response
                    var bytesRead = _synergyUsbDevice.ReadPipe(ref systemTypeData, ReadTimeout);

                    // Byte 1 of this reply is the byte ReadDeviceVersionInfo reports as the
                    // firmware major number, so a reply shorter than 4 bytes or a major number
                    // below 2 is rejected and the handle closed.
                    if (bytesRead < 4 || systemTypeData[1] < 2)
                    {
                        ImageStatus = ImageStatus.UnknownError;
                        _synergyUsbDevice.Close();
                        return false;
                    }

                    // Reached only when the system-type request was written; this handle's bulk
                    // transfer size becomes 0x10000 (64 KiB), while the status thread's handle
                    // uses 4096.
                    _synergyUsbDevice.SetMaximumBulkTransferSize(0x10000);
                }
            }

            // The thread is a background thread, so it does not keep the process alive, and runs
            // at highest priority to react quickly to status interrupts.
            if (_statusThread == null)
            {
                _statusThread = new Thread(PollStatusThread)
                {
                    IsBackground = true,
                    Priority = ThreadPriority.Highest
                };
                _statusThread.Start();
            }

            IsInitialized = true;

            return IsInitialized;
        }

        /// <summary>
        /// Signals the cancel event first so the status thread's blocking wait is cancelled, then
        /// gives the thread one second to exit before aborting it, and finally leaves exposure
        /// readiness and resets the state flags.
        /// </summary>
        public bool Uninitialize()
        {
            if (!IsInitialized)
            {
                Log.Warn($"SynergyDevice is already uninitialized.");
                return true;
            }

            Log.Info($"Uninitializing SynergyDevice...");

            // The event exists only once the status thread has opened its own handle, hence the
            // null-conditional.
            _statusCancelEvent?.Set();

            var statusThread = _statusThread;
            if (statusThread != null)
            {
                if (!statusThread.Join(1000))
                    statusThread.Abort();

                _statusThread = null;
            }

            try
            {
                // A failure here is logged and does not stop the state reset below, so the flags
                // are still cleared and the method returns true.
                SetExposureReadiness(false);
            }
            catch (Exception e)
            {
                Log.Error("Exception encountered disabling Exposure readiness", e);
            }

            IsInitialized = false;
            IsReady = false;

            ImageStatus = ImageStatus.Idle;
            return true;
        }


        /// <summary>
        /// These three getters return the caches built by CreateCachedData without contacting the
        /// device; they are null until a status read succeeded, and the sensor ones are null when
        /// no sensor is attached.
        /// </summary>
        public VersionDto GetVersionInfo()
        {
            return _deviceVersionInfo;
        }

        public SensorVersionDto GetSensorVersionInfo()
        {
            return _sensorVersionInfo;
        }

        public IdDataDto GetSensorInfo()
        {
            return _sensorInfo;
        }

        /// <summary>
        /// Does nothing, and leaves IsReady unchanged, if the device cannot be opened. Passing true
        /// stops the ready and exposure modes, prepares the device for parameter writes and sends
        /// the current processing control; passing false ends that and re-enables the modes. Either
        /// way the cached status is refreshed afterwards.
        /// </summary>
        public void SetExposureReadiness(bool bReady)
        {
            if (_synergyUsbDevice.Open(DevicePath))
            {
                USB_REQUEST req;
                if (bReady)
                {
                    lock (_lockDevice)
                    {
                        // Turn off Ready pin to allow for parameter changes
                        req = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_STOP, 0u, 0u);
                        _synergyUsbDevice.WriteRequest(req, WriteTimeout);

                        // Turn off Exposure Mode
                        req = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_STOP, 6u, 0u);
                        _synergyUsbDevice.WriteRequest(req, WriteTimeout);

                        // Send start command to allow writes
                        req = new USB_REQUEST(
                            USB_COMMANDS.USB_COMMAND_REQUEST_DATA, STARTBLOCKS.REQUEST_PREPARE_EXPOSURE, 0);
                        _synergyUsbDevice.WriteRequest(req, WriteTimeout);

                        // Old App does this check, keeping for safety
                        if ((_localProcessing.ProcessingFlags & 0x100) == 0)
                        {
                            _localProcessing.ProcessingFlags |= 0x100;
                        }

                        // Write the Processing Flags
                        req = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_REQUEST_DATA,
                            STARTBLOCKS.USB_PRM_START_PROCESSING_CONTROL, (uint)USB_PROCESSING_CTRL.Size);
                        // The processing control goes in two steps: a REQUEST_DATA header naming
                        // the start block and the struct size, then the struct bytes on the bulk
                        // pipe.
                        _synergyUsbDevice.WriteRequest(req, WriteTimeout);
                        var dataSize = USB_PROCESSING_CTRL.Size;
                        var data = new byte[dataSize];
                        // The struct is marshalled into unmanaged memory and copied back into a
                        // byte array of USB_PROCESSING_CTRL.Size bytes, giving its marshalled
                        // layout for the pipe; the block is freed right after.
                        var BufferPtr = Marshal.AllocHGlobal(dataSize);
                        Marshal.StructureToPtr(_localProcessing, BufferPtr, true);
                        Marshal.Copy(BufferPtr, data, 0, dataSize);
                        Marshal.FreeHGlobal(BufferPtr);
                        _synergyUsbDevice.WritePipe(data, WriteTimeout);
                    }
                }
                else
                {
                    lock (_lockDevice)
                    {
                        // Send End Exposure (sets READY pin TRUE)
                        req = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_REQUEST_DATA, STARTBLOCKS.REQUEST_END_EXPOSURE, 0);
                        _synergyUsbDevice.WriteRequest(req, WriteTimeout);

                        // Turn on PHOTO MODE (Top Level) which sets the EXPOSURE pin TRUE
                        req = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_SET_MODE, 6u, 0u);
                        _synergyUsbDevice.WriteRequest(req, WriteTimeout);

                        // Turn on EXPOSURE MODE 
                        req = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_SET_MODE, 0u, 0u);
                        _synergyUsbDevice.WriteRequest(req, WriteTimeout);
                    }
                }

                // IsReady is set before the status request, so SetSensorParams will not enter
                // parameter mode again even if RequestStatus fails.
                IsReady = bReady;
                // this should cause a futher method to get triggred when the device reports that an
                // image type as changed.

                RequestStatus();
            }
        }

        /// <summary>
        /// Requires a current status and no pending image data. Reads USB_PARAMS from the device
        /// into _localParams; the dark-frame type and processing values in the result come from the
        /// local copies because they are not read back. Returns null if the device cannot be opened
        /// and throws on a failed write or empty read.
        /// </summary>
        public SensorParamsDto GetSensorParams()
        {
            if (!IsStatusCurrent())
                throw new Exception($"Initialization not finished");
            if (IsDataReady())
                throw new Exception($"Data Ready Flag is set");

            SensorParamsDto sensorParmsDto = null;
            if (_synergyUsbDevice.Open(DevicePath))
            {
                var request = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_REQUEST_DATA, STARTBLOCKS.REQUEST_GET_PARAMS, (uint)USB_PARAMS.Size);

                lock (_lockDevice)
                {
                    if (!_synergyUsbDevice.WriteRequest(request, WriteTimeout))
                    {
                        throw new Exception($"GetSensorParams - WriteRequest Failed with Timeout: {WriteTimeout} Error: {_synergyUsbDevice.GetLastErrorMessage()}");
                    }

                    var sensorParamsData = new byte[USB_PARAMS.Size];
                    int bytesRead;
                    if ((bytesRead = _synergyUsbDevice.ReadPipe(ref sensorParamsData, ReadTimeout)) <= 0)
                    {
                        throw new Exception($"GetSensorParams - ReadPipe Failed with BytesRead: {bytesRead} Timeout: {ReadTimeout} Error: {_synergyUsbDevice.GetLastErrorMessage()}");
                    }
                    // The buffer is pinned so PtrToStructure can read the struct in place; the
                    // handle is freed right after the copy.
                    var gcHandle = GCHandle.Alloc(sensorParamsData, GCHandleType.Pinned);
                    _localParams = (USB_PARAMS)Marshal.PtrToStructure(
                        gcHandle.AddrOfPinnedObject(), typeof(USB_PARAMS));
                    gcHandle.Free();
                }

                sensorParmsDto = new SensorParamsDto
                {
                    UsbParams = new UsbParamsDto(_localParams),
                    DarkFrameType = _localDarkFrameType,
                    Processing = new ProcessingDto(_localProcessing)

                };

            }

            return sensorParmsDto;
        }

        /// <summary>
        /// Stores the new values first because both later steps send from the local copies: the
        /// first call enters parameter mode through SetExposureReadiness(true), which already
        /// writes the processing control, and SendLocalParams then writes dark type, processing and
        /// parameters. A null argument or nested DTO throws before anything is sent.
        /// </summary>
        public void SetSensorParams(SensorParamsDto sensorParams)
        {
            _localParams = sensorParams.UsbParams.Base;
            _localDarkFrameType = sensorParams.DarkFrameType;
            _localProcessing = sensorParams.Processing.Base;

            if (!IsReady)
            {
                SetExposureReadiness(true);
            }

            SendLocalParams();
        }

        /// <summary>
        /// The pattern type travels as the request's third value with no payload; nothing is read
        /// back and no result is returned.
        /// </summary>
        public void RequestPattern(uint patternType)
        {
            if (IsDataReady())
                throw new Exception("Data Ready Flag is set - must read data first");

            if (_synergyUsbDevice.Open(DevicePath))
            {
                var request = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_REQUEST_DATA, STARTBLOCKS.REQUEST_TEST_PATTERN,
                    patternType);

                lock (_lockDevice)
                {
                    _synergyUsbDevice.WriteRequest(request, WriteTimeout);
                }
            }
        }

        /// <summary>
        /// Same exchange as RequestStatus, but the result is only returned and the cache and
        /// ImageStatus stay unchanged. A failed write is logged and the read is still attempted;
        /// null means the open failed or no bytes came back.
        /// </summary>
        public USB_STATUS? GetUsbStatus()
        {
            Log.Info("Requesting USB Status");
            if (_synergyUsbDevice.Open(DevicePath))
            {
                var request = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_REQUEST_DATA, STARTBLOCKS.STATUS,
                    (uint)USB_STATUS.Size);
                lock (_lockDevice)
                {
                    if (!_synergyUsbDevice.WriteRequest(request, WriteTimeout))
                    {
                        Log.Error("Failed to write request for GetStatus.");
                    }

                    var responseData = new byte[USB_STATUS.Size];
                    if (_synergyUsbDevice.ReadPipe(ref responseData, ReadTimeout) > 0)
                    {
                        var gcHandle = GCHandle.Alloc(responseData, GCHandleType.Pinned);
                        var status = (USB_STATUS)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(USB_STATUS));
                        gcHandle.Free();
                        return status;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns true only when a status was read; it then replaces the cache under _lockStatus
        /// and maps it to ImageStatus while still holding _lockDevice, so change handlers run
        /// inside the device lock.
        /// </summary>
        public bool RequestStatus()
        {
            Log.Debug($"RequestStatus called with WriteTimeout: {WriteTimeout}ms and ReadTimeout: {ReadTimeout}ms");
            if (_synergyUsbDevice.Open(DevicePath))
            {
                var request = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_REQUEST_DATA, STARTBLOCKS.STATUS,
                    (uint)USB_STATUS.Size);
                // Try to avoid collisions on the device
                lock (_lockDevice)
                {
                    if (!_synergyUsbDevice.WriteRequest(request, WriteTimeout))
                    {
                        Log.Error("Failed to write GetStatus request.");
                        return false;
                    }

                    var responseData = new byte[USB_STATUS.Size];
                    if (_synergyUsbDevice.ReadPipe(ref responseData, ReadTimeout) > 0)
                    {
                        var gcHandle = GCHandle.Alloc(responseData, GCHandleType.Pinned);
                        var status = (USB_STATUS)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(USB_STATUS));
                        gcHandle.Free();
                        Log.Info($"RequestStatus - new status retrieved with State: {status.State}, Flag: {status.Flag}, sensorTech: {status.SensorTech}");
                        // Cache the result
                        lock (_lockStatus)
                        {
                            _status = status;
                        }

                        UpdateImageStatusFromUsbStatus(status);
                        return true;
                    }
                    else
                    {
                        Log.Error("Failed to read Status.");
                    }
                }
            }
            else
            {
                Log.Error($"Unable to access device {DevicePath}");
            }

            return false;
        }

        /// <summary>
        /// Writes the executable's own config file (ConfigurationUserLevel.None), so the process
        /// needs write access to it; RefreshSection makes ConfigurationManager.AppSettings return
        /// the new value instead of the cached one.
        /// </summary>
        private void AddOrUpdateSetting(string key, string value)
        {
            var config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            var settings = config.AppSettings.Settings;
            if (settings[key] == null)
            {
                settings.Add(key, value);
            }
            else
            {
                settings[key].Value = value;
            }
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection(config.AppSettings.SectionInformation.Name);
        }

        /// <summary>
        /// Gets a status with a 10-second write timeout and one retry, then restores the previous
        /// timeout. On success it rebuilds the version and sensor caches; after two failures it
        /// sends the reset request. Called from the constructor task, Initialize and
        /// SendLocalParams.
        /// </summary>
        private void UpdateInitialStatus()
        {
            Log.Info($"UpdateInitialStatus called to retrieve initial status.");
            // WriteTimeout is an instance property, so any other request made on this instance
            // during this window also uses the 10000 value.
            var tempWriteTimeout = WriteTimeout;
            WriteTimeout = 10000;

            var initialStatusUpdated = RequestStatus();

            if (!initialStatusUpdated)
            {
                Log.Warn($"Unable to retrieve status. Trying again...");
                initialStatusUpdated = RequestStatus();
            }

            WriteTimeout = tempWriteTimeout;

            if (initialStatusUpdated)
            {
                Log.Info($"Initial status obtained successfully.");
                CreateCachedData(_status);
            }
            else
            {
                Log.Error($"Unable to retrieve initial status. Resetting device now...");
                SendReset();
            }

        }

        /// <summary>
        /// Rereads the device version on every call; the sensor caches are cleared when SensorTech
        /// is 0 and reread otherwise. Sensor ID data must be read before the sensor version,
        /// because ReadSensorVersionInfo picks its decoding from the cached _sensorInfo and returns
        /// null when it is missing.
        /// </summary>
        private void CreateCachedData(USB_STATUS status)
        {
            Log.Debug($"CreateCachedData called with status State: {status.State}, Flag: {status.Flag} and SensorTech: {status.SensorTech}");
            _deviceVersionInfo = ReadDeviceVersionInfo();
            if (status.SensorTech == 0)
            {
                Log.Info($"CreateCachedData - no sensor attached, invalidating sensor caches");
                _sensorInfo = null;
                _sensorVersionInfo = null;
            }
            else
            {
                Log.Info($"CreateCachedData - Sensor with tech {status.SensorTech} is attached. Reading sensor data now.");
                _sensorInfo = ReadSensorInfo();
                _sensorVersionInfo = ReadSensorVersionInfo();
                Log.Info($"CreateCachedData - SensorInfo updated Serial: {_sensorInfo?.Permanent?.SerialNumber}, Primary Version: {_sensorVersionInfo?.Primary}");
            }
        }

        /// <summary>
        /// Sends the same system-type request as Initialize and decodes its 4 bytes. For a reply of
        /// 05 02 07 31 hex, Firmware is "2.5", Fpga splits byte 3 into nibbles as "3.1", and AppId
        /// is "7". Any other reply length leaves the result null.
        /// </summary>
        private VersionDto ReadDeviceVersionInfo()
        {
            VersionDto versionDto = null;
            if (!IsStatusCurrent())
                throw new Exception($"Initialization not finished");
            if (IsDataReady())
                throw new Exception($"Data Ready Flag is set");

            Log.Info($"Reading DeviceVersionInfo");
            if (_synergyUsbDevice.Open(DevicePath))
            {
                byte[] versionInfoData = new byte[0x04];

                var request = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_REQUEST_DATA, STARTBLOCKS.REQUEST_GET_SYSTEM_TYPE, 0);

                int bytesRead = 0;
                lock (_lockDevice)
                {
                    if (_synergyUsbDevice.WriteRequest(request, WriteTimeout))
                    {
                        // Read Response
                        bytesRead = _synergyUsbDevice.ReadPipe(ref versionInfoData, ReadTimeout);
                    }
                }

                if (bytesRead == 4)
                {
                    versionDto = new VersionDto
                    {
                        Firmware = $"{versionInfoData[1]}.{versionInfoData[0]}",
                        Fpga = $"{(versionInfoData[3] >> 4)}.{(versionInfoData[3] & 0x0F)}",
                        AppId = $"{versionInfoData[2]}"
                    };
                    // Set Primary Version
                    versionDto.Primary = versionDto.Firmware;
                    Log.Debug($"Finished retrieving DeviceVersionInfo - Primary Version: {versionDto.Primary}");
                }
            }

            return versionDto;
        }

        /// <summary>
        /// Reads 16 version bytes and decodes them by sensor generation. For Synergy45 the first
        /// four fields each come from one byte split into nibbles (0x23 gives "2.3"); otherwise
        /// each uses two bytes with the higher index first (byte 1 = 2, byte 0 = 3 gives "2.3").
        /// The last four fields use the two-byte form for every generation.
        /// </summary>
        private SensorVersionDto ReadSensorVersionInfo()
        {
            SensorVersionDto sensorVersion = null;
            if (!IsStatusCurrent())
                throw new Exception($"Initialization not finished");
            if (IsDataReady())
                throw new Exception($"Data Ready Flag is set");

            // Returns null without any device exchange when no ID data is cached, so
            // CreateCachedData must fill _sensorInfo first.
            var sensorInfo = GetSensorInfo();
            if (sensorInfo == null)
            {
                return null;
            }

            var sensorType = sensorInfo.Permanent.SensorGeneration;
            Log.Info($"Reading SensorVersionInfo for sensor {sensorType}");
            if (_synergyUsbDevice.Open(DevicePath))
            {
                var request = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_REQUEST_DATA,
                    STARTBLOCKS.REQUEST_GET_VERSIONS, 0x10);

                var versionInfoData = new byte[0x10];

                int bytesRead;
                lock (_lockDevice)
                {
                    if (!_synergyUsbDevice.WriteRequest(request, WriteTimeout))
                    {
                        throw new Exception($"ReadSensorVersionInfo - WriteRequest Failed with Timeout: {WriteTimeout} Error: {_synergyUsbDevice.GetLastErrorMessage()}");
                    }

                    bytesRead = _synergyUsbDevice.ReadPipe(ref versionInfoData, ReadTimeout);
                    // Only a negative count throws here; a shorter non-negative read leaves the
                    // result null below.
                    if (bytesRead < 0)
                    {
                        throw new Exception($"ReadSensorVersionInfo - ReadPipe Failed with BytesRead: {bytesRead} Timeout: {ReadTimeout} Error: {_synergyUsbDevice.GetLastErrorMessage()}");
                    }
                }

                if (bytesRead == 0x10)
                {
                    sensorVersion = new SensorVersionDto();

                    if (sensorType == SensorGeneration.Synergy45)
                    {
                        sensorVersion.Hardware = $"{versionInfoData[0] / 0x10}.{versionInfoData[0] % 0x10}";
                        sensorVersion.Startup = $"{versionInfoData[4] / 0x10}.{versionInfoData[4] % 0x10}";
                        sensorVersion.Operational = $"{versionInfoData[6] / 0x10}.{versionInfoData[6] % 0x10}";
                        sensorVersion.Upgrade = $"{versionInfoData[10] / 0x10}.{versionInfoData[10] % 0x10}";
                    }
                    else
                    {
                        sensorVersion.Hardware = $"{versionInfoData[1]}.{versionInfoData[0]}";
                        sensorVersion.Startup = $"{versionInfoData[5]}.{versionInfoData[4]}";
                        sensorVersion.Operational = $"{versionInfoData[7]}.{versionInfoData[6]}";
                        sensorVersion.Upgrade = $"{versionInfoData[11]}.{versionInfoData[10]}";
                    }

                    sensorVersion.Cpld = $"{versionInfoData[3]}.{versionInfoData[2]}";
                    sensorVersion.SensorProtocol = $"{versionInfoData[9]}.{versionInfoData[8]}";
                    sensorVersion.Configuration = $"{versionInfoData[13]}.{versionInfoData[12]}";
                    sensorVersion.CoreProtocol = $"{versionInfoData[15]}.{versionInfoData[14]}";

                    // Set Primary Version
                    sensorVersion.Primary = sensorVersion.Operational;
                    Log.Debug($"Finished retrieving SensorVersionInfo - Primary Version: {sensorVersion.Primary}");
                }
            }

            return sensorVersion;
        }

        /// <summary>
        /// Two exchanges: a zero-length REQUEST_READ_ID returns a SENSOR_ID_SIZES block with the
        /// sizes of the permanent, variable and configuration sections, then a request for their
        /// total returns all three back to back. A read of the wrong length throws, and a total of
        /// zero logs an error and returns null.
        /// </summary>
        private IdDataDto ReadSensorInfo()
        {
            IdDataDto idData = null;
            if (!IsStatusCurrent())
                throw new Exception($"Initialization not finished");
            if (IsDataReady())
                throw new Exception($"Data Ready Flag is set");

            Log.Info("Requesting ID data from sensor...");
            if (_synergyUsbDevice.Open(DevicePath))
            {
                var request = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_REQUEST_DATA, STARTBLOCKS.REQUEST_READ_ID, 0);
                var bufferSize = SENSOR_ID_SIZES.Size;
                var responseDataArr = new byte[bufferSize];

                int bytesRead;
                lock (_lockDevice)
                {
                    // Request an ID read to obtain the permanent, variable and config buffer sizes
                    if (!_synergyUsbDevice.WriteRequest(request, WriteTimeout))
                    {
                        throw new Exception($"ReadSensorInfo - WriteRequest Sizes Failed with Timeout: {WriteTimeout} Error: {_synergyUsbDevice.GetLastErrorMessage()}");
                    }

                    if ((bytesRead = _synergyUsbDevice.ReadPipe(ref responseDataArr, ReadTimeout)) != bufferSize)
                    {
                        throw new Exception($"ReadSensorInfo - ReadPipe Sizes Failed with BytesRead: {bytesRead} Timeout: {ReadTimeout} Error: {_synergyUsbDevice.GetLastErrorMessage()}");
                    }
                }

                var gcHandle = GCHandle.Alloc(responseDataArr, GCHandleType.Pinned);
                var dataSizes = (SENSOR_ID_SIZES)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(SENSOR_ID_SIZES));
                gcHandle.Free();

                Log.Debug($"Received ID data sizes (Permanent: {dataSizes.Permanent}, Variable: {dataSizes.Variable}, Configuration: {dataSizes.Configuration})");

                // Example: sizes 64, 32 and 16 request 112 bytes; the permanent section is copied
                // from offset 0, the variable one from offset 64 and the configuration one from
                // offset 96.
                bufferSize = dataSizes.Permanent + dataSizes.Variable + dataSizes.Configuration;

                if (bufferSize > 0)
                {
                    // Make a second request for the id data - variable and configuration
                    lock (_lockDevice)
                    {
                        request = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_REQUEST_DATA, STARTBLOCKS.REQUEST_READ_ID,
                            (uint)bufferSize);

                        if (!_synergyUsbDevice.WriteRequest(request, WriteTimeout))
                        {
                            throw new Exception($"ReadSensorInfo - WriteRequest ReadId Failed with Timeout: {WriteTimeout} Error: {_synergyUsbDevice.GetLastErrorMessage()}");
                        }

                        responseDataArr = new byte[bufferSize];
                        if ((bytesRead = _synergyUsbDevice.ReadPipe(ref responseDataArr, ReadTimeout)) != bufferSize)
                        {
                            throw new Exception($"ReadSensorInfo - ReadPipe ReadId Failed with BytesRead: {bytesRead} Timeout: {ReadTimeout} Error: {_synergyUsbDevice.GetLastErrorMessage()}");
                        }
                    }
                    Log.Debug($"Received new ID data");

                    // Grab the arrays for each ID info section
                    var permanentDataAr = new byte[dataSizes.Permanent];
                    var variableDataAr = new byte[dataSizes.Variable];
                    var configDataAr = new byte[dataSizes.Configuration];
                    Buffer.BlockCopy(responseDataArr, 0, permanentDataAr, 0, (int)dataSizes.Permanent);
                    Buffer.BlockCopy(responseDataArr, (int)dataSizes.Permanent, variableDataAr, 0, (int)dataSizes.Variable);
                    Buffer.BlockCopy(responseDataArr, (int)(dataSizes.Permanent + dataSizes.Variable), configDataAr, 0,
                        (int)dataSizes.Configuration);

                    // marshal the custom objects that have member names to interpret array data based on documentation
                    // then assign to the idData (mapping the meaning of the data to member types and names)
                    gcHandle = GCHandle.Alloc(permanentDataAr, GCHandleType.Pinned);
                    // Each section is pinned and marshalled into its own struct, and the three are
                    // then combined into one ID_DATA_SYNERGY for the DTO.
                    var permanentDataId =
                        (ID_DATA_SYNERGY_PERMANENT)Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(),
                            typeof(ID_DATA_SYNERGY_PERMANENT));
                    gcHandle.Free();

                    gcHandle = GCHandle.Alloc(variableDataAr, GCHandleType.Pinned);
                    var variableDataId = (ID_DATA_SYNERGY_VARIABLE)Marshal.PtrToStructure(
                        gcHandle.AddrOfPinnedObject(), typeof(ID_DATA_SYNERGY_VARIABLE));
                    gcHandle.Free();

                    gcHandle = GCHandle.Alloc(configDataAr, GCHandleType.Pinned);
                    var configDataId = (ID_DATA_SYNERGY_CONFIGURATION)Marshal.PtrToStructure(
                        gcHandle.AddrOfPinnedObject(), typeof(ID_DATA_SYNERGY_CONFIGURATION));
                    gcHandle.Free();

                    idData = new IdDataDto(new ID_DATA_SYNERGY()
                    {
                        Permanent = permanentDataId,
                        Variable = variableDataId,
                        Configuration = configDataId
                    });
                }
                else
                {
                    Log.Error("ReadSensorInfo - failed to retrieve valid buffer size information.");
                }

            }

            return idData;
        }

        /// <summary>
        /// Writes dark-frame type, processing control and parameters in that order under one device
        /// lock, with ImageStatus set to Busy so status updates arriving meanwhile are ignored. It
        /// then sets Idle and reruns UpdateInitialStatus to fetch the post-write status and rebuild
        /// the caches.
        /// </summary>
        private void SendLocalParams()
        {
            if (IsDataReady())
                throw new Exception("Data Ready Flag is set - must read data first");

            if (_synergyUsbDevice.Open(DevicePath))
            {
                Log.Info($"Sending sensor params to device. Changing ImageStatus from {ImageStatus} to {ImageStatus.Busy}");
                ImageStatus = ImageStatus.Busy;

                USB_REQUEST request;
                lock (_lockDevice)
                {
                    // Dark Frame Type - Part 1 (Blocks)
                    request = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_REQUEST_DATA, STARTBLOCKS.DARK_MODE, (uint)_localDarkFrameType);
                    // The dark-frame type is carried in the request's third value; no payload
                    // follows it.
                    _synergyUsbDevice.WriteRequest(request, WriteTimeout);

                    // Write the Processing Flags
                    request = new USB_REQUEST(
                        USB_COMMANDS.USB_COMMAND_REQUEST_DATA, STARTBLOCKS.USB_PRM_START_PROCESSING_CONTROL, (uint)USB_PROCESSING_CTRL.Size);

                    // Each payload is sent only if its header was accepted, keeping header and
                    // payload paired; a rejected header skips that block, but the next block is
                    // still attempted.
                    if (_synergyUsbDevice.WriteRequest(request, WriteTimeout))
                    {
                        var dataSize = USB_PROCESSING_CTRL.Size;
                        var data = new byte[dataSize];
                        var BufferPtr = Marshal.AllocHGlobal(dataSize);
                        Marshal.StructureToPtr(_localProcessing, BufferPtr, true);
                        Marshal.Copy(BufferPtr, data, 0, dataSize);
                        Marshal.FreeHGlobal(BufferPtr);
                        _synergyUsbDevice.WritePipe(data, WriteTimeout);
                    }

                    request = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_REQUEST_DATA,
                        STARTBLOCKS.USB_PRM_START_PARAMS, (uint)USB_PARAMS.Size);

                    if (_synergyUsbDevice.WriteRequest(request, WriteTimeout))
                    {
                        var dataSize = USB_PARAMS.Size;
                        var data = new byte[dataSize];
                        var BufferPtr = Marshal.AllocHGlobal(dataSize);
                        Marshal.StructureToPtr(_localParams, BufferPtr, true);
                        Marshal.Copy(BufferPtr, data, 0, dataSize);
                        Marshal.FreeHGlobal(BufferPtr);
                        _synergyUsbDevice.WritePipe(data, WriteTimeout);
                    }
                }

                // Idle is set before the status read so the Busy guard in
                // UpdateImageStatusFromUsbStatus no longer drops the fresh status.
                ImageStatus = ImageStatus.Idle;

                Log.Info($"Waiting for status after sending sensor params...");
                UpdateInitialStatus();

                Log.InfoFormat($"Status received ({_status.State}:{_status.Flag}) after sending sensor params.");
            }
        }


        /// <summary>
        /// Returns whether current status flag signifies that data is available to be read using ReadImage.
        /// </summary>
        /// <returns></returns>
        private bool IsDataReady()
        {
            // The four flags listed mean an image is waiting; GetSensorParams, RequestPattern,
            // SendLocalParams and the cache reads throw while one of them is cached, until
            // ReadImage marks the status stale.
            var status = (USB_STATUS_FLAGS)_status.Flag;
            return status == USB_STATUS_FLAGS.SuccessGain ||
                   status == USB_STATUS_FLAGS.Underexposed ||
                   status == USB_STATUS_FLAGS.Overexposed ||
                   status == USB_STATUS_FLAGS.CorrectionFail;
        }

        /// <summary>
        /// False while State or Flag still holds the 255 marker set by the constructor or
        /// ReadImage; the next successful status read or status-thread update replaces it.
        /// </summary>
        private bool IsStatusCurrent()
        {
            return _status.State != 255 && _status.Flag != 255;
        }

        /// <summary>
        /// Uses its own SynergyUsbDevice handle on the same path, so waiting here never takes
        /// _lockDevice or ties up the request handle. Each status returned by WaitForStatus is
        /// queued on a task chain that applies updates one at a time, in arrival order, off this
        /// thread. The loop ends on a wait error, an exception, or cancellation through the cancel
        /// event.
        /// </summary>
        private void PollStatusThread()
        {
            Log.Info($"Starting Status thread...");
            var synergyUsbDevice = new SynergyUsbDevice();
            if (synergyUsbDevice.Open(DevicePath))
            {
                synergyUsbDevice.SetMaximumBulkTransferSize(4096);

                // The registration fires once (executeOnlyOnce is true) when the event is set,
                // cancelling the pending WaitForStatus on this handle so the loop can exit.
                _statusCancelEvent = new ManualResetEvent(false);
                var capturedDevice = synergyUsbDevice;
                ThreadPool.RegisterWaitForSingleObject(_statusCancelEvent, (d, e) => capturedDevice.CancelIO(), null, Timeout.Infinite, true);

                var status = default(USB_STATUS);
                Task updateChain = Task.FromResult(0);
                while (true)
                {
                    // it would be nice to do an interruptable read here.
                    try
                    {
                        // latched changes status value until ReadStatus has been called
                        if (!synergyUsbDevice.WaitForStatus(ref status, Timeout.Infinite))
                        {
                            var windowsError = synergyUsbDevice.GetLastError(); // must be called immediately. GetStatus will overwrite this value
                            Log.ErrorFormat($"WaitForStatus returned an error({windowsError}). Stopping status thread.");
                            break;
                        }

                        // USB_STATUS is a struct, so this copy keeps the value for the queued
                        // continuation even though the next WaitForStatus overwrites status.
                        var newStatus = status;
                        updateChain = updateChain.ContinueWith(t =>
                        {
                            // Check for a Status change and update cache if needed
                            bool changed;
                            lock (_lockStatus)
                            {
                                // Compares with the cache using struct equality; only a real
                                // change updates the cache and ImageStatus, so repeated identical
                                // interrupts raise no event.
                                changed = !_status.Equals(newStatus);
                                if (changed)
                                {
                                    _status = newStatus;
                                }
                            }

                            if (changed)
                            {
                                // Note, a change to sensor or state will always trigger an update in status
                                UpdateImageStatusFromUsbStatus(newStatus);
                            }
                        });

                    }
                    catch (Exception e)
                    {
                        // likely Device was unplugged
                        Log.Error(e);
                        break;
                    }
                }

                // device would have been unplugged
                ImageStatus = ImageStatus.Off;

                // Closes the poller's handle; setting the event here also covers the case where
                // the loop ended by itself, so the registered wait completes.
                synergyUsbDevice.Close();

                _statusCancelEvent?.Set();
            }

            // Clearing the field lets a later Initialize start a new thread.
            _statusThread = null;
            Log.Info($"Ended Status thread");
        }

        /// <summary>
        /// A non-zero Error maps to Off before anything else, even while Busy; otherwise a Busy
        /// status drops the update. State then picks the value: for Complete the Flag decides, so
        /// Success gives Successful, Underexposed or Overexposed gives ExposuresError and any other
        /// flag gives Idle. Unknown states map to Off.
        /// </summary>
        private void UpdateImageStatusFromUsbStatus(USB_STATUS usbStatus)
        {
            Log.Info($"UpdateImageStatusFromUsbStatus - State: {usbStatus.State}, Flag: {usbStatus.Flag}, Current ImageStatus: {ImageStatus}");
            if (usbStatus.Error != 0)
            {
                ImageStatus = ImageStatus.Off;
                Log.InfoFormat("Image Status = {0}", ImageStatus);
                return;
            }

            // While parameters are being sent to the device, status updates are ignored
            if (ImageStatus == ImageStatus.Busy)
            {
                Log.Warn($"Device is updating parameters");
                return;
            }

            if (usbStatus.Flag == 1) // New Calibration ID Data Available
            {
                Log.Debug($"New ID data available. Reading ID data has been moved to initialization");
            }

            switch ((USB_STATUS_STATES) usbStatus.State)
            {
                case USB_STATUS_STATES.Idle:
                    ImageStatus = ImageStatus.Ready;
                    break;
                case USB_STATUS_STATES.Exposure:
                    ImageStatus = ImageStatus.Idle;
                    break;
                case USB_STATUS_STATES.Downloading:
                    ImageStatus = ImageStatus.Download;
                    break;
                case USB_STATUS_STATES.Correcting:
                    ImageStatus = ImageStatus.Correction;
                    break;
                case USB_STATUS_STATES.Complete:
                    // Sent when image capture completes
                    switch ((USB_STATUS_FLAGS)usbStatus.Flag)
                    {
                        case USB_STATUS_FLAGS.Success:
                            ImageStatus = ImageStatus.Successful;
                            break;
                        case USB_STATUS_FLAGS.SuccessGain:
                            ImageStatus = ImageStatus.Idle;
                            break;
                        case USB_STATUS_FLAGS.Underexposed:
                            ImageStatus = ImageStatus.ExposuresError;
                            break;
                        case USB_STATUS_FLAGS.Overexposed:
                            ImageStatus = ImageStatus.ExposuresError;
                            break;
                        default:
                            ImageStatus = ImageStatus.Idle;
                            break;
                    }
                    break;
                // In the Fail state only Flag 3 reports ExposuresError; every other flag is
                // reported as Successful.
                case USB_STATUS_STATES.Fail:
                    if (usbStatus.Flag == 3) ImageStatus = ImageStatus.ExposuresError;
                    else ImageStatus = ImageStatus.Successful;
                    break;

                default:
                    ImageStatus = ImageStatus.Off;
                    break;
            }

            Log.InfoFormat("Image Status = {0}", ImageStatus);
        }

        /// <summary>
        /// Sends UPGRADE_FIND and decodes the reply; after a failed open, write or read it returns
        /// a zeroed UPGRADE_RESPONSE, for which GetDeviceSize yields 0.
        /// </summary>
        private UPGRADE_RESPONSE GetUpgradeResponse()
        {
            var upgradeResponse = new UPGRADE_RESPONSE();
            if (_synergyUsbDevice.Open(DevicePath))
            {
                var request = new USB_REQUEST(UPGRADE_COMMANDS.UPGRADE_FIND, 0, 0);
                lock (_lockDevice)
                {
                    if (_synergyUsbDevice.WriteRequest(request, WriteTimeout))
                    {
                        var responseData = new byte[UPGRADE_RESPONSE.Size];
                        if (_synergyUsbDevice.ReadPipe(ref responseData, ReadTimeout) > 0)
                        {
                            var gcHandle = GCHandle.Alloc(responseData, GCHandleType.Pinned);
                            upgradeResponse =
                                (UPGRADE_RESPONSE) Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(),
                                    typeof(UPGRADE_RESPONSE));
                            gcHandle.Free();
                        }
                        else
                        {
                            Log.Error("Failed to read pipe");
                        }
                    }
                }
            }

            return upgradeResponse;
        }

        /// <summary>
        /// The five table entries are 2^16 to 2^20, so the result is 2^size for size 16 to 20 and 0
        /// otherwise. Example: density 0x13 with type 0x20 gives size 19 and 0x80000; the same
        /// density with another type becomes 20 and 0x100000; 0x15 with type 0x20 gives 21, past
        /// the table, so 0.
        /// </summary>
        private uint GetDeviceSize(UPGRADE_RESPONSE response)
        {
            uint deviceSize = 0;
            uint[] valid_sizes = { 0x10000, 0x20000, 0x40000, 0x80000, 0x100000 };

            var size = response.memoryDensity & 0x1f;
            if ((response.memoryType != 0x20) && (response.memoryType != 0x25)
            ) // ST 29W X16 Parts are 0x20, ST 29W X8 Parts are 0x25
            {
                size += 1; // Sizes need to be increment by 1 for X8 parts
            }

            if (size >= 16)
            {
                var idx = size - 16;
                if (idx < valid_sizes.Length)
                {
                    deviceSize = valid_sizes[idx];
                }
            }

            return deviceSize;
        }

        /// <summary>
        /// Stops the device with value 1, checks the file's header against the flash size, erases,
        /// programs in 256-byte writes and checks the final response, then sends SET_MODE 1 after
        /// the try block.
        /// </summary>
        public bool UpgradeRemoteCPU(string filename)
        {
            bool success = false;
            Log.InfoFormat("Upgrading USB Remote CPU with file: {0}", filename);

            if (_synergyUsbDevice.Open(DevicePath))
            {
                var crequest = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_STOP, 1u, 0u);
                var response = new byte[UPGRADE_RESPONSE.Size];
                lock (_lockDevice)
                {
                    if (!_synergyUsbDevice.WriteRequest(crequest, WriteTimeout))
                    {
                        Log.Error("Failed to write request");
                        return false;
                    }
                }

                try
                {
                    using (var fileStream = File.Open(filename, FileMode.Open, FileAccess.Read))
                    {
                        // The header is read from the start of the file and the stream is rewound
                        // before programming, so the bytes sent include the header itself.
                        var sldrHeadBuffer = new byte[SLDR_HEADER.Size];
                        fileStream.Read(sldrHeadBuffer, 0, SLDR_HEADER.Size);
                        var gcHandle = GCHandle.Alloc(sldrHeadBuffer, GCHandleType.Pinned);
                        var sldrHeader =
                            (SLDR_HEADER) Marshal.PtrToStructure(gcHandle.AddrOfPinnedObject(), typeof(SLDR_HEADER));
                        gcHandle.Free();

                        // interfaces defined in UsbDeviceUpgradeDlgProc.cpp
                        var responseCommandInfo = GetUpgradeResponse();

                        var deviceSize = GetDeviceSize(responseCommandInfo);

                        // The image plus 0x20000 must fit the flash, and the file length must
                        // equal the header's length. Example: a 0x40000 image needs a device size
                        // of at least 0x60000, so 0x80000 passes; when the check fails nothing is
                        // erased and the method returns false.
                        if ((sldrHeader.Length + 0x20000 <= deviceSize) && (fileStream.Length == sldrHeader.Length))
                        {
                            //
                            // Now Erase the Flash
                            //
                            var cerequest = new USB_REQUEST(UPGRADE_COMMANDS.UPGRADE_ERASE, 1,
                                sldrHeader.Length);

                            // Erasing is a two-step exchange, first value 1 with the length and
                            // then value 2 with the header CRC, and each accepted request must be
                            // answered by a non-empty reply.
                            lock (_lockDevice)
                            {
                                if (_synergyUsbDevice.WriteRequest(cerequest, WriteTimeout))
                                {
                                    if (_synergyUsbDevice.ReadPipe(ref response, ReadTimeout) <= 0)
                                    {
                                        Log.Error("Failed to read response");
                                        fileStream.Close();
                                        return false;
                                    }
                                }

                                var cvrequest = new USB_REQUEST(UPGRADE_COMMANDS.UPGRADE_ERASE, 2,
                                    sldrHeader.CRC);

                                if (_synergyUsbDevice.WriteRequest(cvrequest, WriteTimeout))
                                {
                                    if (_synergyUsbDevice.ReadPipe(ref response, ReadTimeout) <= 0)
                                    {
                                        Log.Error("Failed to read response");
                                        fileStream.Close();
                                        return false;
                                    }
                                }
                            }
                            //
                            // Now Write the Actual Data
                            //

                            lock (_lockDevice)
                            {
                                var pwrequest = new USB_REQUEST(UPGRADE_COMMANDS.UPGRADE_PROGRAM, 0, 0);

                                if (!_synergyUsbDevice.WriteRequest(pwrequest, WriteTimeout))
                                {
                                    Log.Error("Failed to write request");
                                    fileStream.Close();
                                    return false;
                                }

                                // Wait until the device acknowledges the program request
                                var programAttempts = 5;
                                // Waits for the program acknowledgement with up to five reads of
                                // 30 seconds each, sleeping one second after each failed one.
                                while (true)
                                {
                                    var programTimeout = 30000;
                                    if (_synergyUsbDevice.ReadPipe(ref response, programTimeout) > 0)
                                    {
                                        break;
                                    }
                                    if (--programAttempts <= 0)
                                    {
                                        Log.Error("Device did not acknowledge the program request");
                                        fileStream.Close();
                                        return false;
                                    }
                                    System.Threading.Thread.Sleep(1000);
                                }

                                ulong totalBytes = 0;
                                fileStream.Seek(0, SeekOrigin.Begin);
                                // Sends the image in 256-byte writes with a shorter final one: a
                                // 0x250-byte image goes as 0x100, 0x100 and 0x50.
                                while (totalBytes < sldrHeader.Length)
                                {
                                    if (sldrHeader.Length - totalBytes >= 0x100)
                                    {
                                        // Write Data
                                        var dataReadBuffer = new byte[0x100];
                                        fileStream.Read(dataReadBuffer, 0, 0x100);
                                        _synergyUsbDevice.WritePipe(dataReadBuffer, WriteTimeout);
                                        totalBytes += 0x100;
                                    }
                                    else
                                    {
                                        var dataReadBuffer = new byte[sldrHeader.Length - totalBytes];
                                        fileStream.Read(dataReadBuffer, 0,
                                            (int)(sldrHeader.Length - totalBytes));
                                        _synergyUsbDevice.WritePipe(dataReadBuffer, WriteTimeout);
                                        totalBytes = sldrHeader.Length;
                                    }
                                }

                                fileStream.Close();

                                /////////////////////////////////////////////////////////
                                //
                                // Read the Flash Write Response
                                //
                                /////////////////////////////////////////////////////////
                                if (_synergyUsbDevice.ReadPipe(ref response, ReadTimeout) > 0)
                                {
                                    var gcResponse = GCHandle.Alloc(response, GCHandleType.Pinned);
                                    responseCommandInfo =
                                        (UPGRADE_RESPONSE) Marshal.PtrToStructure(gcResponse.AddrOfPinnedObject(),
                                            typeof(UPGRADE_RESPONSE));
                                    gcResponse.Free();
                                }
                                else
                                {
                                    Log.Error("Failed to read pipe");
                                    return false;
                                }
                                    
                                //If the operation was unsuccessful, return letting app know update was not completed.
                                if (responseCommandInfo.Error != 0)
                                {
                                    Log.ErrorFormat("Failed to read pipe after programming Error: {0}",
                                        responseCommandInfo.Error);
                                    return false;
                                }
                            }
                            

                            success = true;
                        }
                    }
                }
                catch (FileNotFoundException e)
                {
                    Log.ErrorFormat("Exception thrown during upgrade\n{0}", e);
                }

                // Sent after the try block, also when the header check failed or the file was not
                // found; it uses SET_MODE with the same value 1 as the opening STOP request.
                var endrequest = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_SET_MODE, 1u, 0u);

                lock (_lockDevice)
                {
                    _synergyUsbDevice.WriteRequest(endrequest, WriteTimeout);
                }
            }

            return success;
        }

        /// <summary>
        /// Follows the CPU upgrade with value 2 but without a header or size check: the erase
        /// covers the whole file length, and the file is streamed in 256-byte writes after an
        /// UPGRADE_PROGRAM_FPGA request carrying that length. Two responses must arrive without
        /// error, one right after the data and one after programming finishes.
        /// </summary>
        public bool UpgradeRemoteFPGA(string filename)
        {
            bool success = false;
            Log.InfoFormat("Upgrading USB Remote FPGA with file: {0}", filename);

            if (_synergyUsbDevice.Open(DevicePath))
            {
                var crequest = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_STOP, 2u, 0u);
                var response = new byte[UPGRADE_RESPONSE.Size];
                lock (_lockDevice)
                {
                    // The stop request gets four times the normal write timeout, 800 ms with the
                    // default 200.
                    if (!_synergyUsbDevice.WriteRequest(crequest, WriteTimeout * 4))
                    {
                        Log.Error("Failed to write request");
                        return false;
                    }
                }

                try
                {
                    using (var fileStream = File.Open(filename, FileMode.Open, FileAccess.Read))
                    {
                        var cerequest = new USB_REQUEST(UPGRADE_COMMANDS.UPGRADE_ERASE, 1,
                            (uint)fileStream.Length);

                        lock (_lockDevice)
                        {
                            if (_synergyUsbDevice.WriteRequest(cerequest, WriteTimeout))
                            {
                                if (_synergyUsbDevice.ReadPipe(ref response, ReadTimeout) <= 0)
                                {
                                    Log.Error("Failed to read response");
                                    fileStream.Close();
                                    return false;
                                }
                            }
                        }

                        lock (_lockDevice)
                        {
                            var pwrequest = new USB_REQUEST(UPGRADE_COMMANDS.UPGRADE_PROGRAM_FPGA, 5, (uint)fileStream.Length);

                            if (!_synergyUsbDevice.WriteRequest(pwrequest, WriteTimeout))
                            {
                                Log.Error("Failed to write request");
                                fileStream.Close();
                                return false;
                            }

                            long totalBytes = 0;
                            fileStream.Seek(0, SeekOrigin.Begin);
                            while (totalBytes < fileStream.Length)
                            {
                                if (fileStream.Length - totalBytes >= 0x100)
                                {
                                    // Write Data
                                    var dataReadBuffer = new byte[0x100];
                                    fileStream.Read(dataReadBuffer, 0, 0x100);
                                    _synergyUsbDevice.WritePipe(dataReadBuffer, WriteTimeout);
                                    totalBytes += 0x100;
                                }
                                else
                                {
                                    // Write Data
                                    var dataReadBuffer = new byte[fileStream.Length - totalBytes];
                                    fileStream.Read(dataReadBuffer, 0,
                                        (int)(fileStream.Length - totalBytes));
                                    _synergyUsbDevice.WritePipe(dataReadBuffer, WriteTimeout);
                                    totalBytes = fileStream.Length;
                                }
                            }

                            fileStream.Close();

                            /////////////////////////////////////////////////////////
                            //
                            // Read the Flash Write Response
                            //
                            /////////////////////////////////////////////////////////

                            var responseCommandInfo = new UPGRADE_RESPONSE();
                            if (_synergyUsbDevice.ReadPipe(ref response, ReadTimeout) > 0)
                            {
                                var gcResponse = GCHandle.Alloc(response, GCHandleType.Pinned);
                                responseCommandInfo =
                                    (UPGRADE_RESPONSE) Marshal.PtrToStructure(gcResponse.AddrOfPinnedObject(),
                                        typeof(UPGRADE_RESPONSE));
                                gcResponse.Free();
                            }
                            else
                            {
                                Log.Error("Failed to read pipe");
                                return false;
                            }

                            //If the operation was unsuccessful, return letting app know update was not completed.
                            if (responseCommandInfo.Error != 0)
                            {
                                Log.ErrorFormat("Failed to read pipe after programming Error: {0}",
                                    responseCommandInfo.Error);
                                return false;
                            }


                            var timeout = 30000;
                            var readAttempts = 5;
                            var tries = 0;
                            // Up to five 30-second reads: tries ends between 1 and 5 after a
                            // successful read and at 6 when all five fail, which the check below
                            // uses to tell the cases apart.
                            while (tries++ < readAttempts)
                            {
                                if (_synergyUsbDevice.ReadPipe(ref response, timeout) > 0)
                                {
                                    break;
                                }
                            }

                            if (tries <= readAttempts)
                            {
                                var gcResponse = GCHandle.Alloc(response, GCHandleType.Pinned);
                                responseCommandInfo =
                                    (UPGRADE_RESPONSE) Marshal.PtrToStructure(gcResponse.AddrOfPinnedObject(),
                                        typeof(UPGRADE_RESPONSE));
                                gcResponse.Free();
                            }
                            else
                            {
                                Log.Error("Failed to read pipe within defined timeout");
                                return false;
                            }

                            //If the operation was unsuccessful, return letting app know update was not
                            //completed.
                            if (responseCommandInfo.Error != 0)
                            {
                                Log.ErrorFormat("After programming response reported error: {0}",
                                    responseCommandInfo.Error);
                                return false;
                            }
                        }
                        success = true;

                    }
                }
                catch (FileNotFoundException e)
                {
                    Log.ErrorFormat("Exception thrown during upgrade\n{0}", e);
                }

                // Sent after the try block like the CPU path, using SET_MODE with the same value 2
                // as the opening STOP request.
                var endrequest = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_SET_MODE, 2u, 0u);

                lock (_lockDevice)
                {
                    _synergyUsbDevice.WriteRequest(endrequest, WriteTimeout);
                }
            }

            return success;
        }

        /// <summary>
        /// Maps the target to a start parameter (IR_CPLD to DOWNLOAD_UPGRADE, IR_CPU to
        /// DOWNLOAD_IR, anything else to DOWNLOAD_TABLES), sends it with the file length in a STOP
        /// request, streams the file, then checks the write response and waits for a status that
        /// reports success.
        /// </summary>
        public bool UpgradeSensor(string filename, UPGRADE_TARGET upgrade_type)
        {
            bool success = false;
            Log.InfoFormat("Upgrading Sensor with file: {0} and target: {1}", filename, upgrade_type);

            UPGRADE_START_PARAMS requestTarget;

            switch (upgrade_type)
            {
                case UPGRADE_TARGET.IR_CPLD:
                    requestTarget = UPGRADE_START_PARAMS.DOWNLOAD_UPGRADE;
                    break;
                case UPGRADE_TARGET.IR_CPU:
                    requestTarget = UPGRADE_START_PARAMS.DOWNLOAD_IR;
                    break;
                default:
                    requestTarget = UPGRADE_START_PARAMS.DOWNLOAD_TABLES;
                    break;
            }

            if (_synergyUsbDevice.Open(DevicePath))
            {

                try
                {
                    using (var fileStream = File.Open(filename, FileMode.Open, FileAccess.Read))
                    {

                        var ceerequest = new USB_REQUEST(USB_COMMANDS.USB_COMMAND_STOP, (uint)requestTarget, (uint)fileStream.Length);

                        var response = new byte[UPGRADE_RESPONSE.Size];

                        lock (_lockDevice)
                        {
                            // The two-second pause before the start request is taken while holding
                            // _lockDevice, so other device calls wait for it too.
                            System.Threading.Thread.Sleep(2000);
                            if (!_synergyUsbDevice.WriteRequest(ceerequest, WriteTimeout))
                            {
                                Log.Error("Failed to write request");
                                fileStream.Close();
                                return false;
                            }
                        }

                        lock (_lockDevice)
                        {
                            /////////////////////////////////////////////////////////
                            //
                            // Now Write the Actual Data
                            //
                            /////////////////////////////////////////////////////////
                            long totalBytes = 0;
                            fileStream.Seek(0, SeekOrigin.Begin);
                            while (totalBytes < fileStream.Length)
                            {
                                if (fileStream.Length - totalBytes >= 0x100)
                                {
                                    // Write Data
                                    var dataReadBuffer = new byte[0x100];
                                    fileStream.Read(dataReadBuffer, 0, 0x100);
                                    _synergyUsbDevice.WritePipe(dataReadBuffer, WriteTimeout);
                                    totalBytes += 0x100;
                                }
                                else
                                {
                                    // Write Data
                                    var dataReadBuffer = new byte[fileStream.Length - totalBytes];
                                    fileStream.Read(dataReadBuffer, 0,
                                        (int)(fileStream.Length - totalBytes));
                                    _synergyUsbDevice.WritePipe(dataReadBuffer, WriteTimeout);
                                    totalBytes = fileStream.Length;
                                }
                            }

                            fileStream.Close();
                            // Pauses one second after the last block before reading the write
                            // response.
                            System.Threading.Thread.Sleep(1000);
                            /////////////////////////////////////////////////////////
                            //
                            // Read the Flash Write Response
                            //
                            /////////////////////////////////////////////////////////

                            UPGRADE_RESPONSE responseCommandInfo;

                            if (_synergyUsbDevice.ReadPipe(ref response, ReadTimeout) > 0)
                            {
                                var gcResponse = GCHandle.Alloc(response, GCHandleType.Pinned);
                                responseCommandInfo =
                                    (UPGRADE_RESPONSE) Marshal.PtrToStructure(gcResponse.AddrOfPinnedObject(),
                                        typeof(UPGRADE_RESPONSE));
                                gcResponse.Free();
                            }
                            else
                            {
                                Log.Error("Failed to read pipe");
                                return false;
                            }

                            //If the operation was unsuccessful, return letting app know update was not completed.
                            if (responseCommandInfo.Error != 0)
                            {
                                Log.ErrorFormat("Failed to read pipe after programming Error: {0}",
                                    responseCommandInfo.Error);
                                return false;
                            }

                            //
                            // Get the REQUEST STATUS
                            //
                            var status = default(USB_STATUS);
                            // Up to 50 status waits of ReadTimeout each on the request handle: a
                            // non-zero Error fails at once, Flag 7 or Flag 1 counts as success,
                            // and any other flag is logged and waited on again. A failed wait also
                            // uses up an attempt.
                            var attempt = 50;
                            while (attempt-- != 0)
                            {
                                if (_synergyUsbDevice.WaitForStatus(ref status, ReadTimeout))
                                {
                                    if (status.Error != 0)
                                    {
                                        // UPGRADE FAILED
                                        Log.ErrorFormat("Failed to get successful status Error={0}", status.Error);
                                        return false;
                                    }

                                    if (status.Flag == 7) //UPGRADE SUCESSFUL
                                    {
                                        success = true;
                                        break;
                                    }

                                    if (status.Flag == 1) //Valid CALIBRATION ID FOUND
                                    {
                                        success = true;
                                        break;
                                    }

                                    // WAIT FOR UPGRADE TO FINISH
                                    Log.ErrorFormat("Failed to get successful status Flag={0}", status.Flag);
                                }
                            }

                            if (attempt <= 0)
                            {
                                Log.ErrorFormat("Timed out trying to get successful status");
                            }
                        }
                    }
                }
                catch (FileNotFoundException e)
                {
                    Log.ErrorFormat("Exception thrown during upgrade\n{0}", e);
                }
            }

            return success;
        }

        /// <summary>
        /// Sends REQUEST_DATA with block 9 and a fixed value under a 20-second write timeout, then
        /// closes the handle so the next call reopens it. UpdateInitialStatus calls it after two
        /// failed status reads.
        /// </summary>
        public void SendReset()
        {
            var request = new USB_REQUEST(
                USB_COMMANDS.USB_COMMAND_REQUEST_DATA, 9u, 0x2148FE01u);

            lock (_lockDevice)
            {
                _synergyUsbDevice.Open(DevicePath);
                var timeout = 20000;
                if (!_synergyUsbDevice.WriteRequest(request, timeout))
                {
                    Log.ErrorFormat("Failed to write request to reset device");
                    return;
                }
                _synergyUsbDevice.Close();
            }
        }

        /// <summary>
        /// With a positive totalBytes it reads straight into an array of that size; with zero or
        /// less it reads 1048576-byte chunks and appends them until a short read. Example: chunks
        /// of 1048576 and 200000 bytes give a 1248576-byte image. A result with no bytes is
        /// returned as null.
        /// </summary>
        public byte[] ReadImage(int totalBytes)
        {
            Log.InfoFormat("Reading image with {0} bytes using timeout {1}...", totalBytes, ReadTimeout);
            byte[] imageData = null;

            var totalBytesRead = 0;
            if (_synergyUsbDevice.Open(DevicePath))
            {
                byte[] readBuffer = null;
                var readSize = totalBytes;
                if (totalBytes > 0)
                {
                    imageData = new byte[totalBytes];
                    readBuffer = imageData;
                }
                else
                {
                    readSize = 1048576;
                    readBuffer = new byte[readSize];
                }

                // The device lock is taken per read, so other requests can interleave between
                // chunks. In the sized mode the loop ends after one read: a full read reaches
                // totalBytes, and a short one is logged and breaks.
                while (true)
                {
                    lock (_lockDevice)
                    {
                        var bytesRead = _synergyUsbDevice.ReadPipe(ref readBuffer, ReadTimeout);
                        Log.DebugFormat("ReadPipe returned {0} bytes read.", bytesRead);

                        if (bytesRead > 0)
                        {
                            if (totalBytes <= 0)
                            {
                                // Grows the result by copying the earlier bytes and the new chunk
                                // into a fresh array, since every read reuses readBuffer.
                                var temp = new byte[totalBytesRead + bytesRead];
                                if (totalBytesRead > 0)
                                {
                                    Buffer.BlockCopy(imageData, 0, temp, 0, totalBytesRead);
                                }

                                Buffer.BlockCopy(readBuffer, 0, temp, totalBytesRead, bytesRead);
                                imageData = temp;
                            }

                            totalBytesRead += bytesRead;
                        }

                        if (bytesRead < readSize)
                        {
                            // Only a negative totalBytes treats the short read as the normal end;
                            // with zero it is logged as an error, though the loop ends the same
                            // way.
                            if (totalBytes < 0)
                            {
                                // reading chunked data failed - expects to "fail" when empty data pack is read
                                Log.DebugFormat("Finished reading chunked image data.");
                                break;
                            }
                            Log.ErrorFormat(
                                "Error while reading image, we expected {0} bytes and received {1}.",
                                readSize, bytesRead);
                            break;
                        }

                        if (totalBytes > 0 && totalBytesRead >= totalBytes)
                            break;
                    }
                }

                Log.DebugFormat("Total Bytes Read: {0}", totalBytesRead);

                if (totalBytesRead == 0)
                {
                    Log.Error("Error occurred during ReadImage, returning empty image.");
                    imageData = null;
                }

                // all bytes need to be read prior to the sensor returning to a ready state
                ImageStatus = (ImageStatus)(-1);
                // Both the public status and the cache are marked stale: the change event fires
                // with the invalid value, IsStatusCurrent turns false so the guarded reads throw
                // until a new status arrives, and the next device status differs from the cache
                // and is applied.
                lock (_lockStatus)
                {
                    _status.State = 255;
                    _status.Flag = 255;
                }
            }

            return imageData;
        }
    }
}
