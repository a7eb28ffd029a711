// Stand-in for the Velocity USB interface with a sensor attached, the hardware behind the vendor's CyUSB library,
// which can't be had here. The simulated device is a stand-in: it is plugged in at start when the environment
// variable CYUSB_SIMULATED_VELOCITY is 1 (or true); when the variable names a file instead, it is plugged in while
// that file exists. Plug/Unplug put it in and take it out at run time, raising Arrived/Removed with its path and
// announcing its interface through the device-change broadcasts (stubs/DeviceBroadcasts). It answers the
// request/response protocol of VelocityUsbDevice from its own state: a 2-byte request {command, parameter} on
// endpoint 0x01, a 6-byte header {result, endpoint, int length} on 0x81, the payload on 0x82, and a 4-byte status
// {state, binning, sensor connected, error} on the interrupt endpoint 0x83 after every change of state or binning.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;
using DeviceBroadcasts;

namespace CyUSB
{
    public sealed class SimulatedVelocity
    {
        public const string SettingName = "CYUSB_SIMULATED_VELOCITY";

        public const string DevicePath = @"\\?\usb#vid_0fbc&pid_0020#sim00000001#{e483032e-98e9-492f-89a2-4fd5fd2e5089}";

        internal static readonly Guid InterfaceGuid = new Guid("E483032E-98E9-492F-89A2-4FD5FD2E5089");
        internal const ushort VendorId = 0x0FBC;
        internal const ushort ProductId = 0x0020;
        internal const string InterfaceSerialNumber = "SIM00000001";
        internal const ushort FirmwareVersion = 0x0103;
        internal const byte CommandEndpoint = 0x01;
        internal const byte ResponseEndpoint = 0x81;
        internal const byte DataEndpoint = 0x82;
        internal const byte StatusEndpoint = 0x83;
        internal const int BulkPacketSize = 1024;
        internal const int StatusPacketSize = 64;

        // The protocol's state codes: initializing 2 (VelocityState.Idle), not ready 3 (Enabled), ready 4 (Running);
        // uninitialized 0, acquiring 5, data ready 6 and error 7 are never reached here.
        private const byte StateIdle = 2;
        private const byte StateEnabled = 3;
        private const byte StateRunning = 4;

        private const byte ResultRefused = 0x01;
        private const byte VendorResetDevice = 0xE0;
        private const byte VendorResetFpga = 0xE7;
        private const int MaxPendingStatus = 16;

        // The sensor: type 0x13 with OEM 0x01 (a binning-capable sensor whose images VelocityDevice turns 90 degrees
        // clockwise before calibrating them), 600 x 800 pixels unbinned, 12-bit pixels.
        private const byte SensorType = 0x13;
        private const byte SensorSize = 0x01;
        private const byte SensorOem = 0x01;
        private const int SensorWidth = 600;
        private const int SensorHeight = 800;
        private const string SensorSerial = "SIM-SENSOR-01";
        private const int GainOne = 4096;

        // Dead pixels, in the orientation of the calibration data (see CalibrationData).
        private static readonly int[,] BadPixels = { { 200, 150 }, { 400, 300 }, { 600, 450 } };

        private static readonly object PlugLock = new object();
        private static readonly string PlugFile = IsSettingOn() ? null : Environment.GetEnvironmentVariable(SettingName);
        private static SimulatedVelocity _current = IsSettingOn() || IsPlugFilePresent() ? new SimulatedVelocity() : null;
        private static readonly Timer PlugFileWatch = string.IsNullOrEmpty(PlugFile) ? null
            : new Timer(_ => { if (IsPlugFilePresent()) Plug(); else Unplug(); }, null, 100, 100);

        private readonly object _sync = new object();
        private readonly Queue<byte[]> _pendingStatus = new Queue<byte[]>();
        private bool _gone;
        private byte _state = StateIdle;
        private byte _binning;
        private byte[] _response;
        private byte[] _payload;
        private int _payloadOffset;

        private SimulatedVelocity()
        {
        }

        public static event Action<string> Arrived;

        public static event Action<string> Removed;

        public static bool IsPlugged => Current != null;

        internal static SimulatedVelocity Current => Volatile.Read(ref _current);

        /// <summary>
        /// Plugs in a freshly powered device (idle, unbinned) unless one is plugged in already.
        /// </summary>
        public static void Plug()
        {
            lock (PlugLock)
            {
                if (_current != null)
                {
                    return;
                }
                _current = new SimulatedVelocity();
            }
            Arrived?.Invoke(DevicePath);
            DeviceInterfaceBroadcasts.Arrive(InterfaceGuid, DevicePath);
        }

        /// <summary>
        /// Pulls the device out: it leaves the device list, and every transfer on its open handles fails as on a
        /// device that is gone, including those waiting for the status interrupt.
        /// </summary>
        public static void Unplug()
        {
            SimulatedVelocity velocity;
            lock (PlugLock)
            {
                velocity = _current;
                _current = null;
            }
            if (velocity == null)
            {
                return;
            }
            lock (velocity._sync)
            {
                velocity._gone = true;
                Monitor.PulseAll(velocity._sync);
            }
            Removed?.Invoke(DevicePath);
            DeviceInterfaceBroadcasts.Remove(InterfaceGuid, DevicePath);
        }

        private static bool IsSettingOn()
        {
            var value = Environment.GetEnvironmentVariable(SettingName);
            return value == "1" || string.Equals(value, "true", StringComparison.OrdinalIgnoreCase);
        }

        private static bool IsPlugFilePresent()
        {
            return !string.IsNullOrEmpty(PlugFile) && File.Exists(PlugFile);
        }

        internal void Wake()
        {
            lock (_sync)
            {
                Monitor.PulseAll(_sync);
            }
        }

        internal CyUSBEndPoint.Outcome Transfer(CyUSBEndPoint endPoint, byte[] buf, ref int len)
        {
            lock (_sync)
            {
                if (_gone || endPoint.Device.IsClosed)
                {
                    len = 0;
                    return CyUSBEndPoint.Outcome.Gone;
                }
                if (endPoint.Address == CommandEndpoint)
                {
                    Answer(len >= 2 ? buf[0] : (byte)0, len >= 2 ? buf[1] : (byte)0);
                    return CyUSBEndPoint.Outcome.Success;
                }

                var aborts = endPoint.Aborts;
                var deadline = Environment.TickCount + (int)Math.Min(endPoint.TimeOut, int.MaxValue);
                while (true)
                {
                    var data = Take(endPoint.Address, len);
                    if (data != null)
                    {
                        Buffer.BlockCopy(data, 0, buf, 0, data.Length);
                        len = data.Length;
                        return CyUSBEndPoint.Outcome.Success;
                    }

                    var left = deadline - Environment.TickCount;
                    var outcome = _gone || endPoint.Device.IsClosed ? CyUSBEndPoint.Outcome.Gone
                        : endPoint.Aborts != aborts ? CyUSBEndPoint.Outcome.Aborted
                        : left <= 0 ? CyUSBEndPoint.Outcome.TimedOut
                        : CyUSBEndPoint.Outcome.Success;
                    if (outcome != CyUSBEndPoint.Outcome.Success)
                    {
                        len = 0;
                        return outcome;
                    }
                    Monitor.Wait(_sync, left);
                }
            }
        }

        /// <summary>
        /// Vendor requests on the control endpoint: the device and FPGA resets, which take the device back to idle.
        /// Every other request stalls.
        /// </summary>
        internal CyUSBEndPoint.Outcome ControlTransfer(CyControlEndPoint endPoint, byte[] buf, ref int len)
        {
            lock (_sync)
            {
                var outcome = CyUSBEndPoint.Outcome.Stalled;
                if (_gone || endPoint.Device.IsClosed)
                {
                    outcome = CyUSBEndPoint.Outcome.Gone;
                }
                else if (endPoint.ReqType == CyConst.REQ_VENDOR && endPoint.Direction == CyConst.DIR_TO_DEVICE)
                {
                    if (endPoint.ReqCode == VendorResetDevice)
                    {
                        _response = null;
                        _payload = null;
                        SetStatus(StateIdle, 0);
                        outcome = CyUSBEndPoint.Outcome.Success;
                    }
                    else if (endPoint.ReqCode == VendorResetFpga)
                    {
                        SetStatus(StateIdle, _binning);
                        outcome = CyUSBEndPoint.Outcome.Success;
                    }
                }
                len = 0;
                return outcome;
            }
        }

        private byte[] Take(byte address, int max)
        {
            byte[] data = null;
            if (address == ResponseEndpoint && _response != null)
            {
                data = _response;
                _response = null;
            }
            else if (address == DataEndpoint && _payload != null)
            {
                data = new byte[Math.Min(max, _payload.Length - _payloadOffset)];
                Buffer.BlockCopy(_payload, _payloadOffset, data, 0, data.Length);
                _payloadOffset += data.Length;
                if (_payloadOffset == _payload.Length)
                {
                    _payload = null;
                }
            }
            else if (address == StatusEndpoint && _pendingStatus.Count > 0)
            {
                data = _pendingStatus.Dequeue();
            }
            if (data != null && data.Length > max)
            {
                Array.Resize(ref data, max);
            }
            return data;
        }

        /// <summary>
        /// Carries out one request and leaves its response header (and payload, if any) for the host to read.
        /// </summary>
        private void Answer(byte command, byte parameter)
        {
            byte result = 0;
            byte[] payload = null;
            switch (command)
            {
                case 0x01: // Initialize
                    SetStatus(Math.Max(_state, StateEnabled), _binning);
                    break;
                case 0x02: // Calibration data
                    payload = CalibrationData();
                    break;
                case 0x03: // Image
                case 0x04: // Sensor test pattern
                    if (_state < StateEnabled)
                    {
                        result = ResultRefused;
                        break;
                    }
                    payload = command == 0x03 ? Image() : Pattern();
                    break;
                case 0x05: // Binning
                    if (parameter > 1)
                    {
                        result = ResultRefused;
                        break;
                    }
                    SetStatus(_state, parameter);
                    break;
                case 0x06: // Event detection
                    if (_state < StateEnabled || parameter > 1)
                    {
                        result = ResultRefused;
                        break;
                    }
                    SetStatus(parameter == 1 ? StateRunning : StateEnabled, _binning);
                    break;
                case 0x07: // Uninitialize
                    SetStatus(StateIdle, _binning);
                    break;
                case 0x09: // LED state: the simulated device has no LEDs to set
                    break;
                case 0x40: // USB test loop
                    payload = UsbTestPattern(parameter);
                    break;
                case 0x80: // Sensor info
                    payload = SensorInfo();
                    break;
                case 0x81: // Device info
                    payload = DeviceInfo();
                    break;
                case 0x82: // Status
                    payload = Status();
                    break;
                case 0x83: // Enhanced FPGA registers
                    payload = FpgaRegisters();
                    break;
                default:
                    result = ResultRefused;
                    break;
            }

            _response = Bytes(w =>
            {
                w.Write(result);
                w.Write(payload == null ? (byte)0 : DataEndpoint);
                w.Write(payload?.Length ?? 0);
            });
            _payload = payload;
            _payloadOffset = 0;
            Monitor.PulseAll(_sync);
        }

        private void SetStatus(byte state, byte binning)
        {
            if (state == _state && binning == _binning)
            {
                return;
            }
            _state = state;
            _binning = binning;
            if (_pendingStatus.Count == MaxPendingStatus)
            {
                _pendingStatus.Dequeue();
            }
            _pendingStatus.Enqueue(Status());
            Monitor.PulseAll(_sync);
        }

        private int Scale => _binning == 1 ? 2 : 1;

        private int ImageWidth => SensorWidth / Scale;

        private int ImageHeight => SensorHeight / Scale;

        private byte[] Status()
        {
            return new byte[] { _state, _binning, 1, 0 };
        }

        private static byte[] SensorInfo()
        {
            return Bytes(w =>
            {
                w.Write(SensorType);
                w.Write(SensorSize);
                w.Write((ushort)SensorWidth);
                w.Write((ushort)SensorHeight);
                w.Write(Ascii(SensorSerial, 16));
                w.Write(SensorOem);
                w.Write((byte)0);
                w.Write((ushort)0x0102);
                w.Write((ushort)0x0001);
                w.Write(Ascii("20240115", 8));
            });
        }

        private static byte[] DeviceInfo()
        {
            return Bytes(w =>
            {
                w.Write(FirmwareVersion);
                w.Write((ushort)0x0102);
                w.Write((ushort)0x0001);
                w.Write((ushort)0);
                w.Write(7u);
                w.Write(3u);
                w.Write(Ascii("20240110", 8));
            });
        }

        /// <summary>
        /// The registers of a finished read-out: all rows of the current image received, no pages left, no errors.
        /// </summary>
        private byte[] FpgaRegisters()
        {
            ushort[] registers = { 0, 0, 0, 0, (ushort)ImageHeight, 0, 0, 0, 0, 0xEA, 0 };
            return Bytes(w => Array.ForEach(registers, w.Write));
        }

        /// <summary>
        /// The USB loop test: count packets of the response endpoint's packet size, packet k filled with byte k.
        /// </summary>
        private static byte[] UsbTestPattern(byte count)
        {
            var data = new byte[count * BulkPacketSize];
            for (var i = 0; i < data.Length; i++)
            {
                data[i] = (byte)(i / BulkPacketSize);
            }
            return data;
        }

        /// <summary>
        /// The sensor's test pattern at the current binning: every pixel of row i holds (i * 16) mod 4096.
        /// </summary>
        private byte[] Pattern()
        {
            var pixels = new ushort[ImageWidth * ImageHeight];
            for (var i = 0; i < pixels.Length; i++)
            {
                pixels[i] = (ushort)((i / ImageWidth << 4) % 4096);
            }
            return ToBytes(pixels);
        }

        /// <summary>
        /// An exposure at the current binning, width x height 16-bit pixels row by row: a 12-bit diagonal ramp
        /// darkened towards the corners by the sensor's shading, with the dead pixels at 0.
        /// </summary>
        private byte[] Image()
        {
            int width = ImageWidth, height = ImageHeight, scale = Scale;
            var pixels = new ushort[width * height];
            for (var y = 0; y < height; y++)
            {
                for (var x = 0; x < width; x++)
                {
                    double sensorX = (x + 0.5) * scale - 0.5, sensorY = (y + 0.5) * scale - 0.5;
                    var level = 256 + 3328 * (sensorX + sensorY) / (SensorWidth + SensorHeight - 2);
                    pixels[y * width + x] = (ushort)(level * Shading(sensorX, sensorY));
                }
            }
            for (var i = 0; i < BadPixels.GetLength(0); i++)
            {
                // Calibration (u, v) is sensor (v, SensorHeight - 1 - u), see CalibrationData.
                pixels[(SensorHeight - 1 - BadPixels[i, 0]) / scale * width + BadPixels[i, 1] / scale] = 0;
            }
            return ToBytes(pixels);
        }

        /// <summary>
        /// The sensor's calibration, taken unbinned, in the orientation VelocityDevice turns the image to before
        /// calibrating it (90 degrees clockwise, so sensor pixel (x, y) is calibration pixel (SensorHeight - 1 - y, x)).
        /// Little-endian: serial (16 ASCII bytes, zero-padded), ushort width, ushort height, width x height ushort
        /// gain factors row by row (4096 = 1.0; a pixel times its gain / 4096 undoes the shading), ushort count of
        /// dead pixels, then each dead pixel as ushort x, ushort y.
        /// </summary>
        private static byte[] CalibrationData()
        {
            const int width = SensorHeight, height = SensorWidth;
            return Bytes(w =>
            {
                w.Write(Ascii(SensorSerial, 16));
                w.Write((ushort)width);
                w.Write((ushort)height);
                for (var v = 0; v < height; v++)
                {
                    for (var u = 0; u < width; u++)
                    {
                        w.Write((ushort)Math.Round(GainOne / Shading(v, SensorHeight - 1 - u)));
                    }
                }
                w.Write((ushort)BadPixels.GetLength(0));
                for (var i = 0; i < BadPixels.GetLength(0); i++)
                {
                    w.Write((ushort)BadPixels[i, 0]);
                    w.Write((ushort)BadPixels[i, 1]);
                }
            });
        }

        /// <summary>
        /// Fraction of the light the sensor keeps at an unbinned position: 1 at the centre, 0.8 in the corners.
        /// </summary>
        private static double Shading(double x, double y)
        {
            double centreX = (SensorWidth - 1) / 2.0, centreY = (SensorHeight - 1) / 2.0;
            double dx = x - centreX, dy = y - centreY;
            return 1 - 0.2 * (dx * dx + dy * dy) / (centreX * centreX + centreY * centreY);
        }

        private static byte[] Ascii(string text, int size)
        {
            var bytes = new byte[size];
            Encoding.ASCII.GetBytes(text, 0, text.Length, bytes, 0);
            return bytes;
        }

        private static byte[] ToBytes(ushort[] pixels)
        {
            var bytes = new byte[pixels.Length * 2];
            Buffer.BlockCopy(pixels, 0, bytes, 0, bytes.Length);
            return bytes;
        }

        private static byte[] Bytes(Action<BinaryWriter> write)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                write(writer);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
