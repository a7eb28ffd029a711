/*
 * Wraps one Velocity receiver reached through the CyUSB library, finding it by device path or
 * hardware ID and exposing its message protocol, vendor control requests, flash and file
 * transfers, and a background debug-log listener. Most high-level commands build a
 * Protocol.MessageRequest and pass it to SendMessageAndReadResponse, which writes it on endpoint
 * 0x01, reads a response header on 0x81 and then reads any payload from the endpoint that header
 * names, all under one static lock shared by every instance. Other operations set fields on the
 * device's control endpoint and call XferData directly. The SPI flash path wraps its erase, write
 * and read requests in InitializeSpi and DeInitializeSpi calls. Each instance owns its USBDevice
 * and must be disposed, which stops the debug listener and aborts every endpoint first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using CyUSB;
using log4net;

namespace Evvovik.Melretra.SidexisPlugin.Velocity.VelocityHost
{
    /// <summary>
    /// Instances come only from CreateDevice or GetConnectedDevices, because the constructor is
    /// private; whoever receives an instance owns it and must call Dispose.
    /// </summary>
    public class VelocityUsbDevice : IDisposable
    {
        /// <summary>
        /// The underlying CyUSB device. Most members cast it to CyUSBDevice or CyFX3Device and
        /// quietly do nothing, returning false, null or a fallback value, when the cast fails.
        /// </summary>
        private readonly USBDevice _usbDevice;

        /// <summary>
        /// Set once Dispose has run, so a second Dispose call does nothing.
        /// </summary>
        private bool _disposed;

        private static readonly ILog Log = LogManager.GetLogger(typeof(VelocityUsbDevice));

        /// <summary>
        /// Static, so every instance shares it. The constructor's endpoint resets and every
        /// protocol exchange in every instance are serialized through this one lock.
        /// </summary>
        static object _protocolLock = new object();
        /// <summary>
        /// Static counter, bumped inside _protocolLock on each SendMessageAndReadResponse call; it
        /// is used only to tie that call's log lines together.
        /// </summary>
        private static int _protocolMessageId = 0;
        /// <summary>
        /// Background reader for endpoint 0x84. Its IsAlive state is what
        /// IsListeningForDebugMessage reports and what ListenForDebugMessages checks before
        /// starting or stopping.
        /// </summary>
        private Thread _debugLogThread;
        private CyUsbStreamer _debugLogStreamer;
        /// <summary>
        /// Created before the reader thread starts and cancelled when listening stops;
        /// DebugMessageThread reads it to get the token that ends streaming.
        /// </summary>
        private CancellationTokenSource _debugLogCancellationTokenSource;

        /// <summary>
        /// Byte size of one control transfer in UploadFile, DownloadFile and DownloadFlash. 32768
        /// bytes split into 64 page steps gives 512 bytes per page index in the upload and download
        /// requests.
        /// </summary>
        private const int UploadChunkSize = 32768;
        private const int UploadPagesPerChunk = 64;
        /// <summary>
        /// For the flash read in DownloadFlash, 32768 bytes over 128 pages gives 256 bytes per
        /// page, the same page size DownloadImageToSpiFlash uses.
        /// </summary>
        private const int FlashPagesPerChunk = 128;

        /// <summary>
        /// The same literal is the default hardwareId of GetConnectedDevices, so changing one does
        /// not change the other.
        /// </summary>
        public static readonly string VelocityHardwareId = "VID_0FBC&PID_0020";

        // Custom GUID in IConfiguration.cs of Firmware project to be used with Updated cypress API
        public static readonly Guid VelocityCustomGuid = new Guid("E483032E-98E9-492F-89A2-4FD5FD2E5089");

        // This is the standard cypress guid is original CyUsb.dll
        // Uses the CyConsts::SetCustomerGUID method to override usb discovery GUID
        // Requires a custom usb.inf to be included with the receiver driver
        public static readonly Guid UsbClassGuid = new Guid("{36FC9E60-C465-11CF-8056-444553540000}");


        /// <summary>
        /// Returns the first enumerated device whose path equals the given one, compared
        /// case-insensitively after trimming NUL characters. Every other enumerated device is
        /// disposed, and null comes back when nothing matches.
        /// </summary>
        public static VelocityUsbDevice CreateDevice(string path)
        {
            // Registers the custom class GUID before the device list is built, so that enumeration
            // looks for devices under it.
            CyConst.SetCustomerGUID(UsbClassGuid.ToString(), VelocityCustomGuid.ToString()); // Velocity custom USB device class

            var deviceList = new USBDeviceList(1); // CypressVendorId
            VelocityUsbDevice result = null;
            foreach (var usbDevice in deviceList) // Select the first device that matches identifier
            {
                // After a match is found, result is no longer null, so every later device also
                // goes down the dispose branch. Only the first match is wrapped.
                if (result != null || String.Compare(usbDevice.Path.ToUpper().Trim('\0'), path.ToUpper().Trim('\0'), StringComparison.InvariantCultureIgnoreCase) != 0)
                {
                    usbDevice.Dispose();
                    continue;
                }

                result = new VelocityUsbDevice(usbDevice);
            }
            return result;
        }

        public static List<VelocityUsbDevice> GetConnectedDevices(string hardwareId = "VID_0FBC&PID_0020")
        {
            var result = new List<VelocityUsbDevice>();

            CyConst.SetCustomerGUID(UsbClassGuid.ToString(), VelocityCustomGuid.ToString()); // Velocity custom USB device class

            var deviceList = new USBDeviceList(1); // CypressVendorId
            foreach (var usbDevice in deviceList)
            {
                if (string.IsNullOrEmpty(hardwareId) || usbDevice.Path.ToUpperInvariant().Contains(hardwareId.ToUpperInvariant()))
                {
                    result.Add(new VelocityUsbDevice(usbDevice));
                }
                else
                {
                    usbDevice.Dispose();
                }
            }

            return result;
        }

        /// <summary>
        /// Takes ownership of usbDevice. For a CyUSBDevice it also resyncs the protocol and picks
        /// the payload transfer mode; any other device type is only stored.
        /// </summary>
        private VelocityUsbDevice(USBDevice usbDevice)
        {
            Log.Info($"Creating VelocityUsbDevice with path {usbDevice.Path}");
            _usbDevice = usbDevice;

            if (_usbDevice is CyUSBDevice usb)
            {
                Log.Info("Synchronizing Velocity protocol by resetting all endpoints on VelocityUsbDevice.");
                // Aborting and resetting every endpoint drops any half-finished exchange left from
                // an earlier session. Taking the shared lock keeps this from cutting into a
                // message another instance is sending.
                lock (_protocolLock)
                {
                    foreach (var e in usb.EndPoints)
                    {
                        Log.Info($"Resetting endpoint 0x{e.Address:X2}");
                        e.Abort();
                        e.Reset();
                    }
                }
                Log.Info($"VelocityUsbDevice created on {(usb.bSuperSpeed ? "Super Speed USB 3.0" : usb.bHighSpeed ? "High Speed USB 2.0" : "Full Speed USB 1.1")} bus.");

                // With the setting left at "Auto", the firmware version decides the mode. Any
                // other value is treated as an explicit override and read back as a boolean, which
                // defaults to false.
                var streamerSetting = Settings.ReadStringSetting("UseStreamer", "Auto");
                if (String.Compare(streamerSetting, "Auto", StringComparison.OrdinalIgnoreCase) == 0)
                {
                    // BcdDevice holds the major version in the high byte and the minor in the low
                    // byte. For example, 0x0103 gives v1.3, which turns the streamer off, while
                    // 0x0102 leaves the field initializer's true in place.
                    int major = (usb.BcdDevice >> 8) & 255;
                    int minor = usb.BcdDevice & 255;
                    Log.Info($"VelocityUsbDevice auto set streamer based on Firmware v{major}.{minor}");
                    if (major > 1 || (major == 1 && minor >= 3))
                    {
                        Log.Debug("Firmware supports short packet transfers, disabling streamer.");
                        _useStreamer = false;
                    }
                }
                else
                {
                    Log.Info($"VelocityUsbDevice default setting for useStreamer overridden: {streamerSetting}");
                    _useStreamer = Settings.ReadBooleanSetting("UseStreamer", false);
                }
                Log.Info($"VelocityUsbDevice useStreamer setting: {_useStreamer}");
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// The debug listener is stopped only on the disposing path, and stopping it sends the
        /// reboot request in ResetDevice. Endpoint aborts and the device dispose run on both paths.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                if (disposing && IsListeningForDebugMessage)
                {
                    ListenForDebugMessages(false);
                }

                //
                // From Cypress Managed API: It is 'essential' that all endpoint abort commands have returned before the application quits
                //
                var endpoints = (_usbDevice as CyUSBDevice)?.EndPoints;
                if (endpoints != null)
                    foreach (var ept in endpoints)
                        ept.Abort();
               
                _usbDevice.Dispose();

                _disposed = true;
            }
        }

        /// <summary>
        /// Pass-through properties read from the wrapped device. The two speed flags are null when
        /// the device is not a CyUSBDevice.
        /// </summary>
        public string DevicePath => _usbDevice.Path;
        public ushort VendorId => _usbDevice.VendorID;
        public ushort ProductId => _usbDevice.ProductID;
        public string Name => _usbDevice.Name;
        public string FriendlyName => _usbDevice.FriendlyName;
        public string Manufacturer => _usbDevice.Manufacturer;
        public string SerialNumber => _usbDevice.SerialNumber;
        public bool? IsHighSpeed => (_usbDevice as CyUSBDevice)?.bHighSpeed;
        public bool? IsSuperSpeed => (_usbDevice as CyUSBDevice)?.bSuperSpeed;

        #region High Level Public Commands

        // Will most often be called initially after being opened before camera handshake and and at termination of application

        public bool Initialize()
        {
            Log.Info("Initialize called - sending request to USB device.");

            var request = new Protocol.MessageRequest(0x01, 0x00); // Initialize

            var response = SendMessageAndReadResponse(request);

            // Device returns success if not in bootloader mode. If in bootloader mode the device won't respond to the request at all...
            return response.Result == 0;
        }

        /// <summary>
        /// Sends protocol command 0x07 and reports success only when the response Result is 0. A
        /// failed send or header read leaves Result at its 0xFF default.
        /// </summary>
        public bool Uninitialize()
        {
            Log.Info("Uninitialize called - sending request to USB device.");

            var request = new Protocol.MessageRequest(0x07, 0x00); // Uninitialize

            var response = SendMessageAndReadResponse(request);

            return response.Result == 0;
        }

        /// <summary>
        /// Returns the payload only when Result is 0. Payload is also null when the header said
        /// data was coming but the payload read failed, so callers must check for null either way.
        /// </summary>
        public byte[] ReadCalibrationData()
        {
            Log.Info("ReadCalibrationData called - sending request to USB device.");

            var request = new Protocol.MessageRequest(0x02, 0x00); // Read Calibration Data

            var response = SendMessageAndReadResponse(request);

            return response.Result == 0 
                        ? response.Payload 
                        : null;
        }

        /// <summary>
        /// Payload size and endpoint come from the response header, so an image read can take
        /// several bulk reads inside SendMessageAndReadResponse. The data endpoint gets a 20-second
        /// timeout there.
        /// </summary>
        public byte[] ReadImage()
        {
            Log.Info("ReadImage called - sending request to USB device.");

            var request = new Protocol.MessageRequest(0x03, 0x00); // Read Image

            var response = SendMessageAndReadResponse(request);

            return response.Result == 0
                ? response.Payload
                : null;
        }

        /// <summary>
        /// Same request and response pattern as ReadImage, using command 0x04.
        /// </summary>
        public byte[] ReadPattern()
        {
            Log.Info("ReadPattern called - sending request to USB device.");

            var request = new Protocol.MessageRequest(0x04, 0x00); // Read Pattern Data

            var response = SendMessageAndReadResponse(request);

            return response.Result == 0
                ? response.Payload
                : null;
        }

        /// <summary>
        /// packetSize is set to the max packet size of endpoint 0x81 before anything is sent, so
        /// the caller gets it even when the request fails. numPackets goes out as the request
        /// parameter.
        /// </summary>
        public byte[] ReadUsbPattern(byte numPackets, ref int packetSize)
        {
            packetSize = GetUsbEndpoint(0x81).MaxPktSize;
            // This method retrieves data directly from the receivers'
            // internal memory on the USB device pipe in the background
            // typically called to check if receiver pipe is working

            Log.Info($"ReadUsbPattern called for {numPackets} packets with packetSize: {packetSize}.");

            var request = new Protocol.MessageRequest(0x40, numPackets); // Read Image Loop

            var response = SendMessageAndReadResponse(request);

            return response.Result == 0
                ? response.Payload
                : null;
        }

        /// <summary>
        /// The parameter byte is 1 for binned and 0 otherwise; success means the device returned
        /// Result 0.
        /// </summary>
        public bool SetBinning(bool binned)
        {
            Log.Info($"SetBinning called with Binned mode: {binned} - sending request to USB device.");

            var request = new Protocol.MessageRequest(0x05, binned ? (byte)0x01 : (byte)0x00); // Set Binning

            var response = SendMessageAndReadResponse(request);

            return response.Result == 0;
        }

        /// <summary>
        /// Same one-byte on or off encoding as SetBinning, using command 0x06.
        /// </summary>
        public bool SetEventDetection(bool enable)
        {
            Log.Info($"SetEventDetection called with enable: {enable} - sending request to USB device.");

            var request = new Protocol.MessageRequest(0x06, enable ? (byte)0x01 : (byte)0x00); // Set Event Detection

            var response = SendMessageAndReadResponse(request);

            return response.Result == 0;
        }

        /// <summary>
        /// The payload is copied into a zeroed buffer of exactly SizeOfSensorInfo bytes before
        /// parsing. A shorter payload therefore parses with its missing trailing fields as zero.
        /// </summary>
        public Protocol.VelocitySensorInfo GetSensorInfo()
        {
            Log.Info("GetSensorInfo called - sending request to USB device.");

            var request = new Protocol.MessageRequest(0x80, 0x00); // Get Sensor Info

            var response = SendMessageAndReadResponse(request);

            if (response.Result == 0 && 
                response.Payload != null)
            {
                var structSize = Protocol.VelocitySensorInfo.SizeOfSensorInfo;
                var buffer = new byte[structSize];
                Buffer.BlockCopy(response.Payload, 0, buffer, 0, response.Payload.Length);

                return Protocol.VelocitySensorInfo.FromBytes(buffer);
            }

            return null;
        }

        /// <summary>
        /// Parses through the same fixed-size zeroed buffer as GetSensorInfo, sized by
        /// SizeOfDeviceInfo.
        /// </summary>
        public Protocol.VelocityDeviceInfo GetDeviceInfo()
        {
            Log.Info("GetDeviceInfo called - sending request to USB device.");

            var request = new Protocol.MessageRequest(0x81, 0x00); // Get Device Info

            var response = SendMessageAndReadResponse(request);

            if (response.Result == 0 &&
                response.Payload != null)
            {
                var structSize = Protocol.VelocityDeviceInfo.SizeOfDeviceInfo;
                var buffer = new byte[structSize];
                Buffer.BlockCopy(response.Payload, 0, buffer, 0, response.Payload.Length);

                return Protocol.VelocityDeviceInfo.FromBytes(buffer);
            }

            return null;
        }

        /// <summary>
        /// Unlike the info readers, the raw payload goes straight to FromBytes without being padded
        /// to a fixed size first.
        /// </summary>
        public Protocol.VelocityDeviceStatus GetStatus()
        {
            Log.Info("GetStatus called - sending request to USB device.");

            var request = new Protocol.MessageRequest(0x82, 0x00); // Get Pending Status

            var response = SendMessageAndReadResponse(request);

            if (response.Result == 0 &&
                response.Payload != null)
            {
                return Protocol.VelocityDeviceStatus.FromBytes(response.Payload);
            }

            return null;
        }

        // Returns the bytes from the data endpoint and call method only after the interrupt endpoint has received pending status
        public Protocol.VelocityDeviceStatus WaitForStatus(CancellationToken cancelToken)
        {
            Log.Info("WaitForStatus called - waiting for pending status...");

            try
            {
                // This operation trigger by a call the Read() method of the Velocity Device waits for 
                // the "vendor" interrupt endpoint (0x83) to indicate pending events for the host
                // typically monitored by a background task
                if (!(GetUsbEndpoint(0x83) is CyInterruptEndPoint interruptEndpoint))
                {
                    Log.Error("WaitForStatus - Unable to get Endpoint");
                    return null;
                }

                // The short timeout bounds each poll, so the cancellation check at the top of the
                // loop runs about every half second while the device stays quiet.
                interruptEndpoint.TimeOut = 500; // 500 milliseconds

                var breakoutLooping = false;
                while (!breakoutLooping)
                {
                    cancelToken.ThrowIfCancellationRequested();

                    int bufferLength = Protocol.VelocityDeviceStatus.SizeOfStatus;
                    var buffer = new byte[bufferLength];
                    // Only a transfer that returns exactly SizeOfStatus bytes counts as a status.
                    // Timeouts and short packets fall through and the loop polls again.
                    if (interruptEndpoint.SafeXferData(ref buffer, ref bufferLength) && 
                        bufferLength == Protocol.VelocityDeviceStatus.SizeOfStatus)
                    {
                        Log.Debug($"Status Interrupt received - State: {buffer[0]}, Bin: {buffer[1]}, Sensor: {buffer[2]}, Error: {buffer[3]}");
                        return Protocol.VelocityDeviceStatus.FromBytes(buffer);
                    }

                    if (interruptEndpoint.IsEndpointGone())
                    {
                        breakoutLooping = true; // received invalid packet and connection is lost
                    }
                }
                Log.Error($"WaitForStatus detected device unplugged while waiting for interrupt: LastError: 0x{interruptEndpoint.LastError:X}, NtStatus: 0x{interruptEndpoint.NtStatus:X}, UsbdStatus: 0x{interruptEndpoint.UsbdStatus}");
                // The USBD status is passed as the exception's HResult. The catch below logs the
                // exception and the method returns null.
                throw new IOException("An I/O error occurred while attempting to read the USB interrupt endpoint", (int)interruptEndpoint.UsbdStatus);
            }
            catch (OperationCanceledException)
            {
                Log.Info($"WaitForStatus operation was cancelled.");
            }
            catch (Exception e)
            {
                Log.Error("Exception occurred waiting for status", e);
            }

            return null;
        }

        /// <summary>
        /// The bit layout comment above gives the meaning of each bit; for example, 0x03 turns on
        /// the heartbeat and the Ready LED. The byte is sent unchanged as the request parameter.
        /// </summary>
        public bool SetLedState(byte ledState)
        {
            Log.Info($"SetLedState called with state: {ledState} - sending request to USB device.");

            // The LED command byte is formatted as follows:
            //
            //  D0  1 = Heart Beat On
            //  D1  1 = Ready Led On
            //  D2  1 = Busy Led On
            //  D3  1 = Battery LED on
            //  D4  1 = Power LED On
            var request = new Protocol.MessageRequest(0x09, ledState); // Set LED State

            var response = SendMessageAndReadResponse(request);

            return response.Result == 0;
        }

        /// <summary>
        /// Uses command 0x83 through the message protocol, unlike GetFpgaRegisters, which reads
        /// through control request 0xD6.
        /// </summary>
        public Protocol.VelocityFpgaRegistersEnhanced GetFpgaRegistersEnhanced()
        {
            Log.Info("GetFpgaRegistersEnhanced called - sending request to USB device.");

            var request = new Protocol.MessageRequest(0x83, 0x00); // Get Enhanced FPGA Registers

            var response = SendMessageAndReadResponse(request);

            if (response.Result == 0 &&
                response.Payload != null)
            {
                return Protocol.VelocityFpgaRegistersEnhanced.FromBytes(response.Payload);
            }

            return null;
        }

        /// <summary>
        /// The frame number goes out as the request parameter byte and defaults to 1.
        /// </summary>
        public byte[] ReadHyperRamFrame(byte frame = 1)
        {
            Log.Info($"Reading frame {frame} from from HyperRam");

            var request = new Protocol.MessageRequest(0x10, frame); // Read hyper ram frame

            var response = SendMessageAndReadResponse(request);

            return response.Result == 0
                ? response.Payload
                : null;
        }

        /// <summary>
        /// Vendor request 0xDB with no data stage: Value carries the on or off flag and Index
        /// carries the log level. It returns the control transfer result, or false when the device
        /// is not a CyUSBDevice.
        /// </summary>
        public bool EnableDebugLog(bool enable, int level)
        {
            if (_usbDevice is CyUSBDevice usb)
            {
                CyControlEndPoint controlEndpoint = usb.ControlEndPt;
                controlEndpoint.Target = CyConst.TGT_DEVICE;
                controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                controlEndpoint.Direction = CyConst.DIR_FROM_DEVICE;
                controlEndpoint.Value = (ushort)(enable ? 1 : 0);
                controlEndpoint.Index = (ushort)level;
                controlEndpoint.ReqCode = 0xDB;

                byte[] buffer = new byte[1];
                int size = 0; 
                return controlEndpoint.XferData(ref buffer, ref size);
            }
            return false;
        }

        /// <summary>
        /// To enable, this creates the token source, starts the reader thread and then asks the
        /// device to emit logs. To disable, it turns device logging off, cancels, waits up to one
        /// second for the thread and reboots the device with ResetDevice. Either branch does
        /// nothing if the thread is already in the state asked for.
        /// </summary>
        public void ListenForDebugMessages(bool enable, int debugLevel = 3)
        {
            if (enable)
            {
                if (_debugLogThread?.IsAlive == true) return; // already listening

                // Endpoint 0x84 must exist as an interrupt endpoint; without it, no thread is
                // started.
                if (GetUsbEndpoint(0x84) is CyInterruptEndPoint == false)
                {
                    Log.Error("The AE USB Firmware does not support the remote debug log feature.");
                    return;
                }

                // This must be assigned before Start, because DebugMessageThread reads the field
                // once at startup and quits if it is null.
                _debugLogCancellationTokenSource = new CancellationTokenSource();
                _debugLogThread = new Thread(DebugMessageThread);
                _debugLogThread.Start();

                EnableDebugLog(true, debugLevel);

                return;
            }

            if (_debugLogThread?.IsAlive == true)
            {
                EnableDebugLog(false, debugLevel);

                _debugLogCancellationTokenSource?.Cancel();
                // Join waits at most one second. The fields below are cleared even if the thread
                // has not finished by then.
                _debugLogThread.Join(1000);
                ResetDevice();
                _debugLogThread = null;
                _debugLogStreamer = null;
                _debugLogCancellationTokenSource = null;
            }
        }

        public bool IsListeningForDebugMessage => _debugLogThread?.IsAlive == true;

        /// <summary>
        /// Runs on _debugLogThread. It streams text from interrupt endpoint 0x84 until the token is
        /// cancelled and writes each non-empty line, with CR and LF trimmed, to the
        /// "velocity-usb-device" logger.
        /// </summary>
        void DebugMessageThread()
        {
            var DebugLogger = LogManager.GetLogger("velocity-usb-device");

            // Created before the endpoint check, so the field is set even on the early-return
            // path.
            _debugLogStreamer = new CyUsbStreamer { PacketsPerTransfer = 4, QueueSize = 8, QueueTimeout = 100 };

            if ((GetUsbEndpoint(0x84) is CyInterruptEndPoint debugEndPoint) == false)
            {
                Log.Warn("The AE USB Firmware does not support the remote debug log feature.");
                return;
            }
            // The token source is created before the reader thread starts, so a Cancel issued at
            // any time reaches it.
            var cancellationTokenSource = _debugLogCancellationTokenSource;
            if (cancellationTokenSource == null) return;
            _debugLogStreamer.StreamUntilCancelled(debugEndPoint, cancellationTokenSource.Token, msg =>
            {
                msg = msg.Trim('\r', '\n');
                if (!string.IsNullOrEmpty(msg))
                    DebugLogger.Info(msg);
            });
        }

        /// <summary>
        /// Command 0x08 with a one-byte on or off parameter, like SetBinning.
        /// </summary>
        public bool SetUpgradeMode(bool enable)
        {
            Log.Info($"SetUpgradeMode called with enable: {enable} - sending request to USB device.");

            var request = new Protocol.MessageRequest(0x08, enable ? (byte)0x01 : (byte)0x00); // Set Upgrade Mode

            var response = SendMessageAndReadResponse(request);

            return response.Result == 0;
        }

        /// <summary>
        /// Host-to-device vendor request 0xE0 with no data stage. The transfer result is ignored,
        /// so the method cannot report whether the reboot request got through.
        /// </summary>
        public void ResetDevice()
        {
            Log.Info("Sending vendor request to reboot device...");

            if (_usbDevice is CyUSBDevice usb)
            {
                CyControlEndPoint controlEndpoint = usb.ControlEndPt;
                controlEndpoint.Target = CyConst.TGT_DEVICE;
                controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                controlEndpoint.Direction = CyConst.DIR_TO_DEVICE;
                controlEndpoint.ReqCode = 0xE0;
                controlEndpoint.Value = 0;
                controlEndpoint.Index = 0;

                byte[] buffer = new byte[1];
                int size = 0;
                controlEndpoint.XferData(ref buffer, ref size);
            }
        }

        /// <summary>
        /// Same zero-length request shape as ResetDevice, using request code 0xE7.
        /// </summary>
        public void ResetDeviceFpga()
        {
            Log.Info("Sending vendor request to reset device FPGA...");

            if (_usbDevice is CyUSBDevice usb)
            {
                CyControlEndPoint controlEndpoint = usb.ControlEndPt;
                controlEndpoint.Target = CyConst.TGT_DEVICE;
                controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                controlEndpoint.Direction = CyConst.DIR_TO_DEVICE;
                controlEndpoint.ReqCode = 0xE7;
                controlEndpoint.Value = 0;
                controlEndpoint.Index = 0;

                byte[] buffer = new byte[1];
                int size = 0;
                controlEndpoint.XferData(ref buffer, ref size);
            }
        }

        /// <summary>
        /// Maps the FX3_FWDWNLOAD_ERROR_CODE from DownloadFirmwareFlash to a bool and logs any code
        /// other than SUCCESS. Exceptions from reading the file are not caught here.
        /// </summary>
        public bool UpgradeFirmware(string filepath)
        {
            Log.Info($"Upgrading USB device using file: {filepath}");

            var result = DownloadFirmwareFlash(filepath);
            Log.Debug($"DownloadFirmwareFlash returned {result}");

            if (result != FX3_FWDWNLOAD_ERROR_CODE.SUCCESS)
            {
                Log.Error($"An error occurred while attempting to download new firmware (code: {result})");
            }

            return result == FX3_FWDWNLOAD_ERROR_CODE.SUCCESS;
        }
        
        /// <summary>
        /// Vendor request 0xC0, sent before each batch of SPI flash requests. It only works on a
        /// CyFX3Device; for any other device it returns false.
        /// </summary>
        private bool InitializeSpi()
        {
            if (_usbDevice is CyFX3Device usb)
            {
                CyControlEndPoint controlEndpoint = usb.ControlEndPt;
                controlEndpoint.Target = CyConst.TGT_DEVICE;
                controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                controlEndpoint.Direction = CyConst.DIR_TO_DEVICE;
                controlEndpoint.Value = 0;
                controlEndpoint.Index = 0;

                var buffer = new byte[1];
                int bufferLen = 0;

                Log.Debug("Starting SPI interface...");

                controlEndpoint.ReqCode = 0xC0;
                return controlEndpoint.XferData(ref buffer, ref bufferLen);
            }
            return false;
        }

        /// <summary>
        /// Vendor request 0xC1, the closing call that follows InitializeSpi in the flash routines.
        /// </summary>
        private bool DeInitializeSpi()
        {
            if (_usbDevice is CyFX3Device usb)
            {
                CyControlEndPoint controlEndpoint = usb.ControlEndPt;
                controlEndpoint.Target = CyConst.TGT_DEVICE;
                controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                controlEndpoint.Direction = CyConst.DIR_TO_DEVICE;
                controlEndpoint.Value = 0;
                controlEndpoint.Index = 0;

                var buffer = new byte[1];
                int bufferLen = 0;

                Log.Debug("Stopping SPI interface...");

                controlEndpoint.ReqCode = 0xC1;
                return controlEndpoint.XferData(ref buffer, ref bufferLen);
            }

            return false;
        }

        /// <summary>
        /// A null or empty path returns INVALID_FILE without touching the device. Otherwise the
        /// whole file is read into memory and handed to DownloadImageToSpiFlash.
        /// </summary>
        private FX3_FWDWNLOAD_ERROR_CODE DownloadFirmwareFlash(string filepath)
        {
            if (String.IsNullOrEmpty(filepath))
            {
                return FX3_FWDWNLOAD_ERROR_CODE.INVALID_FILE;
            }
            var buffer = File.ReadAllBytes(filepath);
           
            uint bufferLength = (uint)buffer.Length;


            return DownloadImageToSpiFlash(ref buffer, ref bufferLength);
        }

        /// <summary>
        /// Erases every 64 KB sector the image touches, then writes the image in 32 KB chunks and
        /// reads each one back to compare. It stops at the first erase, write, read or compare
        /// failure.
        /// </summary>
        FX3_FWDWNLOAD_ERROR_CODE DownloadImageToSpiFlash(ref byte[] buffer, ref uint bufferLength)
        {
            const int pageSize = 256;
            const int chunkSize = 32768;
            const uint sectorSize = 0x10000;  // 64K

            Log.Debug($"DownloadImageToSpiFlash using {chunkSize} chunks");

            // This rounds the length up to a whole 256-byte page, and the write loop runs over
            // this padded length. For example, a 70000-byte image gives 70144 bytes, written as
            // chunks of 32768, 32768 and 4608.
            var byteAddress = (bufferLength + pageSize - 1) / pageSize * pageSize;

            // This is a ceiling division by the sector size: 70000 bytes gives 1 sector plus 1 for
            // the remainder, so 2 sectors get erased.
            var numSectorsinBuffer = bufferLength / sectorSize;
            if ((bufferLength % sectorSize) != 0)
                numSectorsinBuffer++;

            InitializeSpi();
            // Erase sectors now

            for (uint sectorNumber = 0; sectorNumber < numSectorsinBuffer; sectorNumber++)
            {
                if (EraseSectorOfSpiFlash(sectorNumber) != FX3_FWDWNLOAD_ERROR_CODE.SUCCESS)
                    return FX3_FWDWNLOAD_ERROR_CODE.SPILASH_ERASE_FAILED;
            }
            DeInitializeSpi();



            uint bytesRemaining = byteAddress;

            uint bufferIndex = 0;

            uint flashByteAddress = 0;

            var tempBuffer = new byte[chunkSize];

            var verifyBuffer = new byte[chunkSize];

            while (bytesRemaining > 0)
            {
                uint dataChunkSize = chunkSize;

                if (bytesRemaining < chunkSize)
                {
                    dataChunkSize = bytesRemaining;
                }

                // Fill the temporary buffer and write it to flash
                for (int index = 0; index < dataChunkSize; index++)
                {
                    // Positions past the real image length are skipped. Those pad bytes keep
                    // whatever tempBuffer already held, which is zero on the first chunk.
                    if ((bufferIndex + index) < bufferLength)
                        tempBuffer[index] = buffer[index + bufferIndex];
                }

                InitializeSpi();
                if (!WriteToSpiFlash(ref tempBuffer, ref dataChunkSize, ref flashByteAddress))
                    return FX3_FWDWNLOAD_ERROR_CODE.FAILED;

                #region Verify

                // Read and verify
                dataChunkSize = Math.Min(bytesRemaining, chunkSize);

                for (int index = 0; index < dataChunkSize; index++)
                    verifyBuffer[index] = 0;

                if (!ReadFromSpiFlash(ref verifyBuffer, ref dataChunkSize, ref flashByteAddress))
                    return FX3_FWDWNLOAD_ERROR_CODE.FAILED;
                DeInitializeSpi();
                var failed = false;

                // Every mismatched byte is logged, with its flash address, before the chunk is
                // rejected.
                for (var index = 0; index < dataChunkSize; index++)
                    if (tempBuffer[index] != verifyBuffer[index])
                    {
                        Log.Error($"Validation failure at byte 0x{index + flashByteAddress:x8} write buffer: 0x{tempBuffer[index]:x8} read buffer: 0x{verifyBuffer[index]:x8}");
                        
                        failed = true;
                    }

                if (failed)
                {
                    return FX3_FWDWNLOAD_ERROR_CODE.FAILED;
                }

                #endregion

                // Update byte remaining and flash startAddress
                bytesRemaining -= dataChunkSize;
                bufferIndex += dataChunkSize;
                flashByteAddress += dataChunkSize;
            }

            return FX3_FWDWNLOAD_ERROR_CODE.SUCCESS;
        }

        /// <summary>
        /// Starts a sector erase with a zero-length write, then keeps reading a one-byte status
        /// with the same request code until it comes back zero. A failed transfer at either step
        /// returns FAILED.
        /// </summary>
        FX3_FWDWNLOAD_ERROR_CODE EraseSectorOfSpiFlash(uint sectorNumber)
        {

            var buffer = new byte[1];
            const byte EraseSectorCommand = 0xC4;
            uint bufferLength = 0;

            Log.Debug($"Erasing sector {sectorNumber}");
            // Setting the status byte to a non-zero value first means the polling loop runs at
            // least once.
            buffer[0] = 1;
            // The packed value splits into Value = 1 and Index = sectorNumber, since
            // Ep0VendorCommand puts the low 16 bits in Value and the high 16 bits in Index.
            if (!Ep0VendorCommand(ref buffer, ref bufferLength, isFromDevice: false, reqCode: EraseSectorCommand, valueAndIndex: 1 + (sectorNumber << 16)))
            {
                // Error starting sector erase
                return FX3_FWDWNLOAD_ERROR_CODE.FAILED;
            }

            uint statusReportSize = 1;

            while ((buffer[0]) != 0)
            {
                // The polling read sends Value 0 with the sector in Index; the device writes its
                // status into buffer[0].
                if (!Ep0VendorCommand(ref buffer, ref statusReportSize, isFromDevice: true, reqCode: EraseSectorCommand, valueAndIndex: sectorNumber << 16))
                {
                    // Error getting sector erase status
                    return FX3_FWDWNLOAD_ERROR_CODE.FAILED;
                }
            }
            return FX3_FWDWNLOAD_ERROR_CODE.SUCCESS; 
        }

        /// <summary>
        /// The flash address goes out as a 256-byte page number in Index. For example, 0x8000
        /// becomes page 128, so the address is expected to be page-aligned.
        /// </summary>
        bool WriteToSpiFlash(ref byte[] buffer, ref uint bufferLength, ref uint byteAddress)
        {
            Log.Debug($"Writing {bufferLength} bytes to Flash starting at 0x{byteAddress:x8}");

            const byte WriteCommand = 0xC2;

            // Send the write command to the FX3
            // Value = flash startAddress
            // Buffer = data to write
            // EndpointAddress = device to write data to
            return Ep0VendorCommand(ref buffer, ref bufferLength, isFromDevice: false, reqCode: WriteCommand, valueAndIndex: (byteAddress / 256) << 16);
        }

        /// <summary>
        /// Read counterpart of WriteToSpiFlash: same page-number addressing, with data coming from
        /// the device.
        /// </summary>
        bool ReadFromSpiFlash(ref byte[] buffer, ref uint bufferLength, ref uint byteAddress)
        {
            Log.Debug($"Reading {bufferLength} bytes from Flash starting at 0x{byteAddress:x8}");

            const byte ReadCommand = 0xC3;

            return Ep0VendorCommand(ref buffer, ref bufferLength, isFromDevice: true, reqCode: ReadCommand, valueAndIndex: (byteAddress / 256) << 16);
        }

        /// <summary>
        /// Sends one vendor control request, splitting the data stage into pieces of at most 65535
        /// bytes. Data going out is copied from buffer before each piece; data coming in is copied
        /// back into buffer after it. A zero length sends a request with no data stage.
        /// </summary>
        bool Ep0VendorCommand(ref byte[] buffer, ref uint bufferLength, bool isFromDevice, byte reqCode, uint valueAndIndex)
        {
            if (_usbDevice is CyFX3Device usb)
            {
                CyControlEndPoint controlEndpoint = usb.ControlEndPt;

                // This sets a fixed 5-second timeout on the shared control endpoint, and it stays
                // set for later control requests on this device.
                controlEndpoint.TimeOut = 5000; // 5 seconds

                controlEndpoint.Target = CyConst.TGT_DEVICE;
                controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                controlEndpoint.Direction = isFromDevice ? CyConst.DIR_FROM_DEVICE : CyConst.DIR_TO_DEVICE;
                controlEndpoint.ReqCode = reqCode;
                controlEndpoint.Value = (ushort)(valueAndIndex & 0xFFFF);
                controlEndpoint.Index = (ushort)(valueAndIndex >> 16);

                int xferLength = (int) bufferLength;

                if (bufferLength == 0)
                {
                    return controlEndpoint.XferData(ref buffer, ref xferLength);
                }

                int index = 0;
                while (xferLength > 0)
                {
                    var dataStartIndex = index;

                    // For lengths below 65535, the modulo leaves the value unchanged. A 32768-byte
                    // chunk therefore goes out as one transfer, while 70000 bytes would go as
                    // 65535 followed by 4465.
                    int dataChunkSize = xferLength < ushort.MaxValue ? xferLength % ushort.MaxValue : ushort.MaxValue;

                    var tempBuf = new byte[dataChunkSize];

                    if (!isFromDevice)
                    {
                        for (var tempIndex = 0; tempIndex < dataChunkSize; tempIndex++)
                        {
                            tempBuf[tempIndex] = buffer[dataStartIndex + tempIndex];
                        }
                    }

                    // XferData can lower dataChunkSize to the count actually moved. The copy-back
                    // and the counters then use that count, so the next piece picks up where this
                    // one stopped.
                    if (!controlEndpoint.XferData(ref tempBuf, ref dataChunkSize))
                    {
                        return false;
                    }

                    if (isFromDevice)
                    {
                        for (int tempIndex = 0; tempIndex < dataChunkSize; tempIndex++)
                        {
                            buffer[dataStartIndex + tempIndex] = tempBuf[tempIndex];
                        }
                    }

                    xferLength -= dataChunkSize;
                    index += dataChunkSize;
                }

            }

            return true;
        }

       
        /// <summary>
        /// Sends the file to the device in 32 KB chunks with request 0xD0. When bVerify is set, it
        /// reads the same chunks back with 0xD1 and requires a byte-for-byte match. Exceptions are
        /// logged and reported as false.
        /// </summary>
        public bool UploadFile(string filepath, bool bVerify = true)
        {
            Log.Info($"Uploading file {filepath} to USB device");

            if (_usbDevice is CyUSBDevice usb)
            {
                CyControlEndPoint controlEndpoint = usb.ControlEndPt;

                try
                {
                    var buffer = File.ReadAllBytes(filepath);

                    var chunkSize = UploadChunkSize;
                    // This is a ceiling division: 70000 bytes gives 3 chunks with a last chunk of
                    // 70000 - 65536 = 4464 bytes. An empty file gives 0 chunks, so nothing is sent
                    // and the empty comparison passes.
                    int numberOfChunks = (buffer.Length + chunkSize - 1) / chunkSize;
                    int lastChunk = buffer.Length - ((numberOfChunks - 1) * chunkSize);

                    Log.Debug($"File contains {buffer.Length} bytes or {numberOfChunks} chunks of size {chunkSize} bytes ({UploadPagesPerChunk} pages per chunk) and lastChunk = {lastChunk} bytes");

                    // One buffer is reused for every chunk. Only thisChunkSize bytes are sent, so
                    // leftover bytes from the previous chunk at the end of a short last chunk are
                    // not transmitted.
                    var chunk = new byte[chunkSize];

                    // Upload file in chunks
                    for (int i = 0; i < numberOfChunks; i++)
                    {
                        var thisChunkSize = (i == numberOfChunks - 1) ? lastChunk : chunkSize;
                        Buffer.BlockCopy(buffer, i * chunkSize, chunk, 0, thisChunkSize);

                        controlEndpoint.Target = CyConst.TGT_DEVICE;
                        controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                        controlEndpoint.ReqCode = 0xD0; // Upload Fw Data to Device
                        controlEndpoint.Direction = CyConst.DIR_TO_DEVICE;
                        controlEndpoint.Value = 0;   // Not used
                        // Each chunk advances the page index by 64, for example 0, 64, 128 for a
                        // 3-chunk file. The cast to ushort limits the range of page numbers that
                        // can be addressed.
                        controlEndpoint.Index = (ushort)(i * UploadPagesPerChunk); // Page number
                        if (!controlEndpoint.XferData(ref chunk, ref thisChunkSize))
                        {
                            Log.Error("An error occurred while uploading file");
                            return false;
                        }
                    }

                    // Verify file
                    if (bVerify)
                    {
                        Log.Debug($"Verifying file upload of {buffer.Length} bytes...");
                        var data = new byte[buffer.Length];

                        for (int i = 0; i < numberOfChunks; i++)
                        {
                            var thisChunkSize = (i == numberOfChunks - 1) ? lastChunk : chunkSize;

                            controlEndpoint.Target = CyConst.TGT_DEVICE;
                            controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                            controlEndpoint.ReqCode = 0xD1; // Download Fw Data from Device
                            controlEndpoint.Direction = CyConst.DIR_FROM_DEVICE;
                            controlEndpoint.Value = 0;   // Not used
                            controlEndpoint.Index = (ushort)(i * UploadPagesPerChunk); // Page number

                            if (!controlEndpoint.XferData(ref chunk, ref thisChunkSize))
                            {
                                Log.Error("An error occurred while downloading file from device");
                                return false;
                            }
                            // Update the data buffer
                            Buffer.BlockCopy(chunk, 0, data, i * chunkSize, thisChunkSize);
                        }

                        Log.Debug("Download complete - comparing files now...");


                        // The whole file is compared only after every chunk has been read back, so
                        // a mismatch is reported as one failure with no position.
                        if (!buffer.SequenceEqual(data))
                        {
                            Log.Error("File upload verification failed.");
                            return false;
                        }
                    }

                    Log.Info("Upload completed successfully");
                    return true;
                }
                catch (Exception e)
                {
                    Log.Error("Exception occurred during FileUpload", e);
                }
            }
            return false;
        }


        /// <summary>
        /// Reads totalBytes from the device with the same 0xD1 chunk and page scheme UploadFile
        /// uses for verification. It returns null on any transfer failure or exception, and an
        /// empty array when totalBytes is 0.
        /// </summary>
        public byte[] DownloadFile(int totalBytes)
        {
            Log.Info($"Downloading {totalBytes} from HyperRam");

            var buffer = new byte[totalBytes];

            if (_usbDevice is CyUSBDevice usb)
            {
                CyControlEndPoint controlEndpoint = usb.ControlEndPt;

                try
                {
                    var chunkSize = UploadChunkSize;
                    int numberOfChunks = (buffer.Length + chunkSize - 1) / chunkSize;
                    int lastChunk = buffer.Length - ((numberOfChunks - 1) * chunkSize);

                    Log.Debug($"HyperRam contains {buffer.Length} bytes or {numberOfChunks} chunks of size {chunkSize} bytes ({UploadPagesPerChunk} pages per chunk) and lastChunk = {lastChunk} bytes");


                    var chunk = new byte[chunkSize];

                    for (int i = 0; i < numberOfChunks; i++)
                    {
                        var thisChunkSize = (i == numberOfChunks - 1) ? lastChunk : chunkSize;

                        controlEndpoint.Target = CyConst.TGT_DEVICE;
                        controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                        controlEndpoint.ReqCode = 0xD1; // Download Fw Data from Device
                        controlEndpoint.Direction = CyConst.DIR_FROM_DEVICE;
                        controlEndpoint.Value = 0;   // Not used
                        controlEndpoint.Index = (ushort)(i * UploadPagesPerChunk); // Page number

                        if (!controlEndpoint.XferData(ref chunk, ref thisChunkSize))
                        {
                            Log.Error("An error occurred while downloading file from device");
                            return null;
                        }
                        // Update the data buffer
                        Buffer.BlockCopy(chunk, 0, buffer, i * chunkSize, thisChunkSize);
                    }

                    Log.Info("DownloadFile completed successfully");
                    return buffer;
                }
                catch (Exception e)
                {
                    Log.Error("Exception occurred during FileDownload", e);
                }
            }
            return null;
        }

        /// <summary>
        /// Reads SPI flash directly with request 0xC3, using 256-byte pages (128 per 32 KB chunk).
        /// Each chunk is wrapped in its own InitializeSpi and DeInitializeSpi pair. Only a
        /// CyFX3Device is read; any other device gives null.
        /// </summary>
        public byte[] DownloadFlash(int totalBytes)
        {
            var buffer = new byte[totalBytes];

            if (_usbDevice is CyFX3Device usb)
            {
                CyControlEndPoint controlEndpoint = usb.ControlEndPt;

                try
                {
                    var chunkSize = UploadChunkSize;
                    // Same ceiling count as UploadFile, worked out another way. For example, 70000
                    // bytes gives 2 full chunks, a 4464-byte remainder, and so 3 chunks.
                    int numberOfChunks = totalBytes / chunkSize;
                    int lastChunk = totalBytes % chunkSize;

                    numberOfChunks = numberOfChunks + (lastChunk == 0 ? 0 : 1);

                    var chunk = new byte[chunkSize];

                    for (int i = 0; i < numberOfChunks; i++)
                    {
                        InitializeSpi();
                        var thisChunkSize = (i == numberOfChunks - 1 && lastChunk != 0) ? lastChunk : chunkSize;

                        controlEndpoint.Target = CyConst.TGT_DEVICE;
                        controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                        controlEndpoint.ReqCode = 0xC3; // Download Fw Data from Device
                        controlEndpoint.Direction = CyConst.DIR_FROM_DEVICE;
                        controlEndpoint.Value = 0;   // Not used
                        controlEndpoint.Index = (ushort)(i * FlashPagesPerChunk); // Page number

                        if (!controlEndpoint.XferData(ref chunk, ref thisChunkSize))
                        {
                            Log.Error("An error occurred while uploading file");
                            return null;
                        }

                        // Update the data buffer
                        Buffer.BlockCopy(chunk, 0, buffer, i * chunkSize, thisChunkSize);

                        DeInitializeSpi();
                    }

                    Log.Info("DownloadFile completed successfully");
                    return buffer;
                }
                catch (Exception e)
                {
                    Log.Error("Exception occurred during FileDownload", e);
                }
            }
            return null;
        }


        /// <summary>
        /// Vendor request 0xD2 with Value set to the upgrade target and a 6-byte data stage that
        /// holds the start page and the byte count.
        /// </summary>
        public bool StartUpgrade(ushort target, ushort startPage, long numBytes)
        {
            if (_usbDevice is CyUSBDevice usb)
            {
                CyControlEndPoint controlEndpoint = usb.ControlEndPt;

                // Vendor request to start Fw/Fpga upgrade
                controlEndpoint.Target = CyConst.TGT_DEVICE;
                controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                controlEndpoint.ReqCode = 0xD2;       // Upgrade Firmware
                controlEndpoint.Direction = CyConst.DIR_TO_DEVICE;
                controlEndpoint.Value = target;       // Target
                controlEndpoint.Index = 0;            // Not used

                byte[] buf = new byte[6];
                int len = buf.Length;
                Buffer.BlockCopy(BitConverter.GetBytes(startPage), 0, buf, 0, 2);       // Start page number (first two bytes)
                // BitConverter gives the 8 bytes of the long, and only the first 4 are copied; on
                // a little-endian host those are its low 32 bits.
                Buffer.BlockCopy(BitConverter.GetBytes(numBytes), 0, buf, 2, 4);        // Number of bytes to upgrade
                return controlEndpoint.XferData(ref buf, ref len);
            }
            return false;
        }

        /// <summary>
        /// Reads a fixed 16-byte block with request 0xD5 and parses it. Null means the transfer
        /// failed or the device is not a CyUSBDevice.
        /// </summary>
        public Protocol.VelocityFpgaVersions GetFpgaVersions()
        {
            if (_usbDevice is CyUSBDevice usb)
            {
                CyControlEndPoint controlEndpoint = usb.ControlEndPt;

                controlEndpoint.Target = CyConst.TGT_DEVICE;
                controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                controlEndpoint.Direction = CyConst.DIR_FROM_DEVICE;
                controlEndpoint.Value = 0;
                controlEndpoint.Index = 0;
                controlEndpoint.ReqCode = 0xD5;
                byte[] buf = new byte[16];
                int len = buf.Length;
                if (controlEndpoint.XferData(ref buf, ref len))
                {
                    return Protocol.VelocityFpgaVersions.FromBytes(buf);
                }
            }
            return null;
        }

        /// <summary>
        /// Reads two bytes with request 0xDA as a ushort. A failure returns 0, the same value as a
        /// device that reports no targets.
        /// </summary>
        public ushort GetUpgradeTargets()
        {
            if (_usbDevice is CyUSBDevice usb)
            {
                CyControlEndPoint controlEndpoint = usb.ControlEndPt;

                controlEndpoint.Target = CyConst.TGT_DEVICE;
                controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                controlEndpoint.Direction = CyConst.DIR_FROM_DEVICE;
                controlEndpoint.Value = 0;
                controlEndpoint.Index = 0;
                controlEndpoint.ReqCode = 0xDA;
                byte[] buf = new byte[2];
                int len = 2;
                if (controlEndpoint.XferData(ref buf, ref len))
                {
                    return BitConverter.ToUInt16(buf, 0);
                }
            }
            return 0;
        }

        /// <summary>
        /// The status byte starts at 0xFF and that is also the failure value, so a failed transfer
        /// cannot be told apart from a device status of 0xFF.
        /// </summary>
        public byte GetUpgradeStatus(ushort target)
        {
            if (_usbDevice is CyUSBDevice usb)
            {
                CyControlEndPoint controlEndpoint = usb.ControlEndPt;

                controlEndpoint.Target = CyConst.TGT_DEVICE;
                controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                controlEndpoint.Direction = CyConst.DIR_FROM_DEVICE;
                controlEndpoint.Value = target;
                controlEndpoint.Index = 0;
                controlEndpoint.ReqCode = 0xD3;
                byte[] status = new byte[]{0xff};
                int len = 1;
                if (controlEndpoint.XferData(ref status, ref len))
                {
                    return status[0];
                }
            }
            return 0xff;
        }

        /// <summary>
        /// Reads SizeOfFpgaRegisters bytes with request 0xD6. The CRC and GTP error counters are
        /// logged only when the bytes parse into a register object.
        /// </summary>
        public Protocol.VelocityFpgaRegisters GetFpgaRegisters()
        {
            if (_usbDevice is CyUSBDevice usb)
            {
                CyControlEndPoint controlEndpoint = usb.ControlEndPt;

                controlEndpoint.Target = CyConst.TGT_DEVICE;
                controlEndpoint.ReqType = CyConst.REQ_VENDOR;
                controlEndpoint.Direction = CyConst.DIR_FROM_DEVICE;
                controlEndpoint.Value = 0;
                controlEndpoint.Index = 0;
                controlEndpoint.ReqCode = 0xD6;

                int fpgaRegistersSize = Protocol.VelocityFpgaRegisters.SizeOfFpgaRegisters;
                byte[] buf = new byte[fpgaRegistersSize];
                int len = buf.Length;
                if (controlEndpoint.XferData(ref buf, ref len))
                {
                    var registers = Protocol.VelocityFpgaRegisters.FromBytes(buf);
                    if (registers != null)
                    {
                        Log.Debug($"FPGA Registers => CRC-8: {registers.CRC8ErrorCount} CRC-16: {registers.CRC16ErrorCount} GTP: {registers.GTPErrorCount}");
                    }

                    return registers;
                }
            }
            return null;
        }

        /// <summary>
        /// Command 0x43 with the sleep time in seconds as the parameter. The response header read
        /// has a 5-second timeout, so longer sleeps are likely to come back as failures.
        /// </summary>
        public bool TestUsbHostProtocolSleep(byte sleepSeconds)
        {
            Log.Info($"TestUsbHostProtocolSleep called with {sleepSeconds} seconds - sending request to USB device.");

            var request = new Protocol.MessageRequest(0x43, sleepSeconds); // Test Host Protocol Sleep

            var response = SendMessageAndReadResponse(request);

            return response.Result == 0;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// Initialized to true before the constructor runs. The constructor may then clear it based
        /// on the firmware version or the UseStreamer setting.
        /// </summary>
        private bool _useStreamer = true;

        /// <summary>
        /// Returns null when the device is not a CyUSBDevice; otherwise the result comes from the
        /// library's EndPointOf.
        /// </summary>
        private CyUSBEndPoint GetUsbEndpoint(byte address)
        {
            CyUSBDevice usb = _usbDevice as CyUSBDevice;
            return usb?.EndPointOf(address);
        }

        /// <summary>
        /// Runs one complete request, response and payload exchange under the shared static lock,
        /// so no two instances can interleave traffic. It always returns a response; Result stays
        /// 0xFF when the request or header transfer fails, and Payload is set to null when the
        /// payload read fails.
        /// </summary>
        Protocol.MessageResponse SendMessageAndReadResponse(Protocol.MessageRequest request)
        {
            lock(_protocolLock)
            {
                _protocolMessageId += 1;
                Log.Debug($"SendMessageAndReadResponse ({_protocolMessageId}) - Request Command 0x{request.Command:X} and Param 0x{request.Parameter:X}");

                // The 0xFF default is what callers see when the send or header read fails, so
                // their Result == 0 checks treat it as failure.
                var response = new Protocol.MessageResponse(0, 0, 0)
                {
                    Result = 0xFF
                };

                var requestBytes = Protocol.MessageRequest.ToBytes(request);
                int requestLength = Protocol.MessageRequest.SizeOfRequest;

                var usbCommandSend = GetUsbEndpoint(0x01); // Host to Device channel
                var success = usbCommandSend.SafeXferData(ref requestBytes, ref requestLength);
                if (success)
                {
                    int responseLength = Protocol.MessageResponse.SizeOfResponse;
                    var responseBytes = new byte[responseLength];

                    var usbResponseReceive = GetUsbEndpoint(0x81); // Device to Host channel
                    usbResponseReceive.TimeOut = 5000; // 5 seconds

                    success = usbResponseReceive.SafeXferData(ref responseBytes, ref responseLength);
                    if (success)
                    {
                        response = Protocol.MessageResponse.FromBytes(responseBytes);
                        Log.Debug($"SendMessageAndReadResponse ({_protocolMessageId}) - Response received " +
                                   $"Result: 0x{response.Result:X}, EndPoint: 0x{response.EndPoint:X}, DataLength: {response.DataLength}");

                        

                        if (response.DataLength > 0)
                        {
                            Log.Debug($"SendMessageAndReadResponse ({_protocolMessageId}) - Reading {response.DataLength} bytes of payload data...");
                            // The header picks the endpoint address that carries the payload, so
                            // different commands can return data on different endpoints.
                            var usbDataEndpoint = GetUsbEndpoint(response.EndPoint);
                            if (usbDataEndpoint != null)
                            {
                                usbDataEndpoint.TimeOut = 20000; // 20 seconds to account for streamer
                                var buffer = new byte[response.DataLength];

                                int bytesRead = 0;
                                // Reads repeat until DataLength bytes have arrived, each time
                                // asking only for what is still missing. For example, a 10000-byte
                                // payload received as 8192 and then 1808 bytes takes two passes.
                                while (bytesRead < response.DataLength)
                                {
                                    int rawBufferSize = response.DataLength - bytesRead;
                                    var rawBytes = new byte[rawBufferSize];

                                    // The streamer is used only when it is enabled and the whole
                                    // payload is bigger than one max-size packet. Otherwise, and
                                    // on older firmware where the constructor leaves it on, small
                                    // payloads still use SafeXferData.
                                    success = _useStreamer && response.DataLength > usbDataEndpoint.MaxPktSize
                                                  ? usbDataEndpoint.StreamXferData(ref rawBytes, ref rawBufferSize)
                                                  : usbDataEndpoint.SafeXferData(ref rawBytes, ref rawBufferSize);

                                    // A failed read that still returned bytes is accepted and the
                                    // loop continues. Only a failure that returned zero bytes
                                    // aborts the endpoint, resets it, and drops the payload.
                                    if (success == false && rawBufferSize == 0)
                                    {
                                        Log.Error($"SendMessageAndReadResponse ({_protocolMessageId}) - An error occurred reading payload. Total bytes received: {bytesRead}, NtStatus: 0x{usbDataEndpoint.NtStatus:X8}, UsbdStatus: 0x{usbDataEndpoint.UsbdStatus:X8}");
                                        usbDataEndpoint.Abort();
                                        usbDataEndpoint.Reset();
                                        response.Payload = null;
                                        return response;
                                    }

                                    Buffer.BlockCopy(rawBytes, 0, buffer, bytesRead, rawBufferSize);

                                    bytesRead += rawBufferSize;

                                    Log.Debug($"SendMessageAndReadResponse ({_protocolMessageId}) - Reading Payload returned success: {success}, bytesReceived: {rawBufferSize}, Payload Length: {response.DataLength}, Total Received: {bytesRead}");
                                }

                                Log.Debug($"SendMessageAndReadResponse ({_protocolMessageId}) - Received Payload with success: {success}, Payload Length: {response.DataLength}, Total Received: {bytesRead}");
                                response.Payload = buffer;
                            }
                            else
                            {
                                Log.Error($"SendMessageAndReadResponse ({_protocolMessageId}) Unable to retrieve USB Endpoint at address {response.EndPoint} described in response");
                            }
                        }
                    }
                    else
                    {
                        Log.Error($"SendMessageAndReadResponse ({_protocolMessageId}) Reading response header failed with responseLength: {responseLength}");
                        // Aborting and resetting the endpoint after a failed transfer clears it so
                        // the next exchange starts from a clean state.
                        usbResponseReceive.Abort();
                        usbResponseReceive.Reset();
                    }
                }
                else
                {
                    Log.Error($"SendMessageAndReadResponse ({_protocolMessageId}) Sending request failed with length {requestLength}");
                    usbCommandSend.Abort();
                    usbCommandSend.Reset();
                }

                Log.Debug($"SendMessageAndReadResponse ({_protocolMessageId}) - Completed with result: 0x{response.Result:X}");

                return response;
            }
        }

        #endregion
    }
}
