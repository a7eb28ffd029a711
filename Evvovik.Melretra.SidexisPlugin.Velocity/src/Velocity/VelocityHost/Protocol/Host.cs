/*
 * Defines fixed binary layouts for the control messages and status blocks of a USB device, each
 * wrapped in a class that exposes the layout's fields as properties, plus a table of named
 * endpoint, request, parameter and status values. Raw bytes enter through a static FromBytes,
 * which decodes them with StructConverter into a private sequential struct and wraps that struct
 * in a new instance. Callers then read or change fields through the properties, and the static
 * ToBytes turns the held struct back into bytes. Each instance owns its own struct value, and the
 * static size properties hold no state. MessageResponse adds a Payload that lives outside its
 * marshaled header.
 */
using System;
using log4net;
using System.Runtime.InteropServices;
using CyUSB;


namespace Evvovik.Melretra.SidexisPlugin.Velocity.VelocityHost.Protocol
{
    /// <summary>
    /// Wraps a block of three 16-bit counters. The only constructor is private, so instances come
    /// from FromBytes alone. The setters change this object's own copy of the block before ToBytes
    /// writes it out.
    /// </summary>
    public class VelocityFpgaRegisters
    {
        /// <summary>
        /// Sequential layout with Pack = 1 keeps fields in declared order with no padding, so
        /// crc8Errors is bytes 0-1, crc16Errors bytes 2-3 and gtpErrors bytes 4-5; inserting or
        /// reordering a field shifts every later offset.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct FpgaRegistersStruct
        {
            public UInt16 crc8Errors;
            public UInt16 crc16Errors;
            public UInt16 gtpErrors;
        };

        /// <summary>
        /// Held as a struct value, so this instance owns its copy; the setters can change it in
        /// place because it is a field rather than a property returning a copy.
        /// </summary>
        private FpgaRegistersStruct _fpgaRegistersStruct;

        private VelocityFpgaRegisters(FpgaRegistersStruct fpgaRegistersStruct)
        {
            _fpgaRegistersStruct = fpgaRegistersStruct;
        }

        public ushort CRC8ErrorCount
        {
            // Returned exactly as decoded; nothing in this class swaps byte order or scales the
            // value.
            get { return _fpgaRegistersStruct.crc8Errors; }
            set { _fpgaRegistersStruct.crc8Errors = value; }
        }

        public ushort CRC16ErrorCount
        {
            get { return _fpgaRegistersStruct.crc16Errors; }
            set { _fpgaRegistersStruct.crc16Errors = value; }
        }

        public ushort GTPErrorCount
        {
            get { return _fpgaRegistersStruct.gtpErrors; }
            set { _fpgaRegistersStruct.gtpErrors = value; }
        }

        /// <summary>
        /// Static and stateless; with Pack = 1 this layout spans 2 + 2 + 2 = 6 bytes.
        /// </summary>
        public static int SizeOfFpgaRegisters
        {
            get { return StructConverter<FpgaRegistersStruct>.GetSize(); }
        }

        /// <summary>
        /// Decodes the buffer into the private struct through StructConverter and wraps the
        /// resulting value in a new instance.
        /// </summary>
        public static VelocityFpgaRegisters FromBytes(byte[] bytes)
        {
            return new VelocityFpgaRegisters(StructConverter<FpgaRegistersStruct>.FromBytes(bytes));
        }

        /// <summary>
        /// Takes the instance as an argument and reads its private field directly, so a null
        /// argument throws NullReferenceException before any conversion happens.
        /// </summary>
        public static byte[] ToBytes(VelocityFpgaRegisters fpgaRegisters)
        {
            return StructConverter<FpgaRegistersStruct>.ToBytes(fpgaRegisters._fpgaRegistersStruct);
        }
    }

    /// <summary>
    /// Follows the same pattern over eleven 16-bit fields. The three error counters sit at offsets
    /// 12, 14 and 16 here rather than 0, 2 and 4, so this block and VelocityFpgaRegisters cannot be
    /// read with each other's layout.
    /// </summary>
    public class VelocityFpgaRegistersEnhanced
    {
        /// <summary>
        /// Eleven packed UInt16 fields give 11 × 2 = 22 bytes, in order at offsets 0, 2, 4 … 20;
        /// the field order is the byte order of the block.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct FpgaRegistersStructEnhanced
        {
            public UInt16 detectControl;
            public UInt16 detectStatus;
            public UInt16 sensorControl;
            public UInt16 sensorStatus;
            public UInt16 receivedRowCount;
            public UInt16 pagesLeft;
            public UInt16 crc8Errors;
            public UInt16 crc16Errors;
            public UInt16 gtpErrors;
            public UInt16 hlsStatus;
            public UInt16 memoryControl;
        };

        private FpgaRegistersStructEnhanced _fpgaRegistersStruct;

        private VelocityFpgaRegistersEnhanced(FpgaRegistersStructEnhanced fpgaRegistersStruct)
        {
            _fpgaRegistersStruct = fpgaRegistersStruct;
        }

        /// <summary>
        /// Every property in this class passes straight through to one struct field with no range
        /// check, so any 16-bit value round-trips unchanged through ToBytes and FromBytes.
        /// </summary>
        public ushort SensorDetectControl
        {
            get { return _fpgaRegistersStruct.detectControl; }
            set { _fpgaRegistersStruct.detectControl = value; }
        }

        public ushort SensorDetectStatus
        {
            get { return _fpgaRegistersStruct.detectStatus; }
            set { _fpgaRegistersStruct.detectStatus = value; }
        }

        public ushort SensorControl
        {
            get { return _fpgaRegistersStruct.sensorControl; }
            set { _fpgaRegistersStruct.sensorControl = value; }
        }

        public ushort SensorStatus
        {
            get { return _fpgaRegistersStruct.sensorStatus; }
            set { _fpgaRegistersStruct.sensorStatus = value; }
        }

        public ushort ReceivedRowCount
        {
            get { return _fpgaRegistersStruct.receivedRowCount; }
            set { _fpgaRegistersStruct.receivedRowCount = value; }
        }

        public ushort PagesLeftCount
        {
            get { return _fpgaRegistersStruct.pagesLeft; }
            set { _fpgaRegistersStruct.pagesLeft = value; }
        }

        public ushort CRC8ErrorCount
        {
            get { return _fpgaRegistersStruct.crc8Errors; }
            set { _fpgaRegistersStruct.crc8Errors = value; }
        }

        public ushort CRC16ErrorCount
        {
            get { return _fpgaRegistersStruct.crc16Errors; }
            set { _fpgaRegistersStruct.crc16Errors = value; }
        }

        public ushort GTPErrorCount
        {
            get { return _fpgaRegistersStruct.gtpErrors; }
            set { _fpgaRegistersStruct.gtpErrors = value; }
        }

        public ushort HlsStatus
        {
            get { return _fpgaRegistersStruct.hlsStatus; }
            set { _fpgaRegistersStruct.hlsStatus = value; }
        }

        public ushort MemoryControl
        {
            get { return _fpgaRegistersStruct.memoryControl; }
            set { _fpgaRegistersStruct.memoryControl = value; }
        }

        /// <summary>
        /// 22 bytes for this layout, from eleven two-byte fields with no padding.
        /// </summary>
        public static int SizeOfFpgaRegisters
        {
            get { return StructConverter<FpgaRegistersStructEnhanced>.GetSize(); }
        }

        /// <summary>
        /// Decodes with the enhanced struct type; a buffer laid out as the six-byte
        /// VelocityFpgaRegisters block would put its counters in the wrong fields.
        /// </summary>
        public static VelocityFpgaRegistersEnhanced FromBytes(byte[] bytes)
        {
            return new VelocityFpgaRegistersEnhanced(StructConverter<FpgaRegistersStructEnhanced>.FromBytes(bytes));
        }

        public static byte[] ToBytes(VelocityFpgaRegistersEnhanced fpgaRegisters)
        {
            return StructConverter<FpgaRegistersStructEnhanced>.ToBytes(fpgaRegisters._fpgaRegistersStruct);
        }
    }

    /// <summary>
    /// Exposes four image versions as text only. There are no setters and no public constructor, so
    /// an instance holds exactly what FromBytes decoded.
    /// </summary>
    public class VelocityFpgaVersions
    {
        /// <summary>
        /// Each image is major at byte 0, minor at byte 1 and a 16-bit build at bytes 2-3, for 4
        /// bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct FpgaImageStructure
        {
            public byte major;
            public byte minor;
            public ushort build;
        };

        /// <summary>
        /// Nested structs are stored inline, so golden occupies bytes 0-3, hss 4-7, gen2 8-11 and
        /// gen1 12-15, 16 bytes in all; the properties below follow a different order from these
        /// fields.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct FpgaVersionsStructure
        {
            public FpgaImageStructure golden;
            public FpgaImageStructure hss;
            public FpgaImageStructure gen2;
            public FpgaImageStructure gen1;
        };

        private FpgaVersionsStructure _fpgaVersionsStructure;

        private VelocityFpgaVersions(FpgaVersionsStructure fpgaVersionsStructure)
        {
            _fpgaVersionsStructure = fpgaVersionsStructure;
        }

        public string GoldenVersion
        {
            // Formats major.minor.build in decimal with no zero padding; major 1, minor 2 and
            // build 300 give "1.2.300".
            get { return $"{_fpgaVersionsStructure.golden.major}.{_fpgaVersionsStructure.golden.minor}.{_fpgaVersionsStructure.golden.build}"; }
        }

        public string Gen1Version
        {
            get { return $"{_fpgaVersionsStructure.gen1.major}.{_fpgaVersionsStructure.gen1.minor}.{_fpgaVersionsStructure.gen1.build}"; }
        }

        public string Gen2Version
        {
            get { return $"{_fpgaVersionsStructure.gen2.major}.{_fpgaVersionsStructure.gen2.minor}.{_fpgaVersionsStructure.gen2.build}"; }
        }

        public string HssVersion
        {
            get { return $"{_fpgaVersionsStructure.hss.major}.{_fpgaVersionsStructure.hss.minor}.{_fpgaVersionsStructure.hss.build}"; }
        }

        /// <summary>
        /// Four 4-byte image records, 16 bytes.
        /// </summary>
        public static int SizeOfFpgaVersions
        {
            get { return StructConverter<FpgaVersionsStructure>.GetSize(); }
        }

        public static VelocityFpgaVersions FromBytes(byte[] bytes)
        {
            return new VelocityFpgaVersions(StructConverter<FpgaVersionsStructure>.FromBytes(bytes));
        }

        public static byte[] ToBytes(VelocityFpgaVersions fpgaVersions)
        {
            return StructConverter<FpgaVersionsStructure>.ToBytes(fpgaVersions._fpgaVersionsStructure);
        }
    }

    /// <summary>
    /// Has no access modifier, so it is internal to the assembly. The private constructor serves
    /// decoding and the public one builds requests from two bytes.
    /// </summary>
    class MessageRequest
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct MessageRequestStruct
        {
            public byte command;
            public byte parameter;
        };

        private MessageRequestStruct _messageRequestStruct;

        private MessageRequest(MessageRequestStruct messageRequestStruct)
        {
            _messageRequestStruct = messageRequestStruct;
        }

        /// <summary>
        /// The default arguments make new MessageRequest() a request of command 0 and parameter 0.
        /// The values go through the properties into the zero-initialized struct field.
        /// </summary>
        public MessageRequest(byte command = 0, byte parameter = 0)
        {
            Command = command;
            Parameter = parameter;
        }

        public byte Command 
        {
            get { return _messageRequestStruct.command; }
            set { _messageRequestStruct.command = value; }
        }

        public byte Parameter
        {
            get { return _messageRequestStruct.parameter; }
            set { _messageRequestStruct.parameter = value; }
        }

        /// <summary>
        /// Two single-byte fields, 2 bytes.
        /// </summary>
        public static int SizeOfRequest
        {
            get { return StructConverter<MessageRequestStruct>.GetSize(); }
        }

        public static MessageRequest FromBytes(byte[] bytes)
        {
            return new MessageRequest(StructConverter<MessageRequestStruct>.FromBytes(bytes));
        }

        /// <summary>
        /// Command is the first byte of the layout and parameter the second. For example,
        /// SET_BINNING_CMD with PARAM_BINNING_2X2 lays out as 0x05 then 0x01.
        /// </summary>
        public static byte[] ToBytes(MessageRequest request)
        {
            return StructConverter<MessageRequestStruct>.ToBytes(request._messageRequestStruct);
        }
    }

    /// <summary>
    /// Pairs a marshaled header of result, endpoint and data length with a separate Payload that
    /// the conversion methods do not touch.
    /// </summary>
    class MessageResponse
    {
        /// <summary>
        /// Public, unlike the other layout structs, though nested in an internal class. Pack = 1
        /// puts result at byte 0, endpoint at byte 1 and dataLength at bytes 2-5, giving 6 bytes
        /// rather than the 8 that default alignment of the int would produce.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        public struct MessageResponseStruct
        {
            public byte result;
            public byte endpoint;
            public int dataLength;
        };

        private MessageResponseStruct _messageResponseStruct;

        private MessageResponse(MessageResponseStruct messageResponseStruct)
        {
            _messageResponseStruct = messageResponseStruct;
        }

        /// <summary>
        /// Lets a response header be built directly, with every field defaulting to zero.
        /// </summary>
        public MessageResponse(byte result = 0, byte endpoint = 0, int dataLength = 0)
        {
            Result = result;
            EndPoint = endpoint;
            DataLength = dataLength;
        }

        public byte Result
        {
            get { return _messageResponseStruct.result; }
            set { _messageResponseStruct.result = value; }
        }

        public byte EndPoint {
            get { return _messageResponseStruct.endpoint; }
            set { _messageResponseStruct.endpoint = value; }
        }

        public int DataLength {
            get { return _messageResponseStruct.dataLength; }
            set { _messageResponseStruct.dataLength = value; }
        }

        /// <summary>
        /// Lies outside the marshaled struct, so FromBytes leaves it null and ToBytes never emits
        /// it; nothing here ties its length to DataLength.
        /// </summary>
        public byte[] Payload { get; set; }

        /// <summary>
        /// Header size only, 6 bytes, with Payload excluded.
        /// </summary>
        public static int SizeOfResponse
        {
            get { return StructConverter<MessageResponseStruct>.GetSize(); }
        }

        public static MessageResponse FromBytes(byte[] bytes)
        {
            return new MessageResponse(StructConverter<MessageResponseStruct>.FromBytes(bytes));
        }

        public static byte[] ToBytes(MessageResponse response)
        {
            return StructConverter<MessageResponseStruct>.ToBytes(response._messageResponseStruct);
        }
    }

    /// <summary>
    /// Holds a 24-byte identification block. A public parameterless constructor allows an empty
    /// instance as well as one decoded by FromBytes.
    /// </summary>
    public class VelocityDeviceInfo
    {
        /// <summary>
        /// Offsets: firmwareVersion 0-1, fpgaVersion 2-3, hardwareVersion 4-5, reserved 6-7, the
        /// two 32-bit build values 8-11 and 12-15, productionDate 16-23.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct DeviceInfoStruct
        {
            public UInt16 firmwareVersion;
            public UInt16 fpgaVersion;
            public UInt16 hardwareVersion;
            /// <summary>
            /// Has no property, so it keeps whatever FromBytes decoded, and ToBytes writes it back
            /// unchanged.
            /// </summary>
            public UInt16 reserved;
            public UInt32 firmwareBuildVersion;
            public UInt32 fpgaBuildVersion;
            /// <summary>
            /// ByValArray with SizeConst = 8 inlines exactly eight bytes into the layout instead of
            /// a pointer, while the managed field stays an array reference.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] productionDate;
        };

        private DeviceInfoStruct _deviceInfoStruct;

        private VelocityDeviceInfo(DeviceInfoStruct deviceInfoStruct)
        {
            _deviceInfoStruct = deviceInfoStruct;
        }

        /// <summary>
        /// Leaves the struct at its default: every number is zero and productionDate is null until
        /// it is assigned or decoded.
        /// </summary>
        public VelocityDeviceInfo()
        {
        }

        public UInt16 FirmwareVersion
        {
            get { return _deviceInfoStruct.firmwareVersion; }
            set { _deviceInfoStruct.firmwareVersion = value; }
        }

        public UInt16 FpgaVersion
        {
            get { return _deviceInfoStruct.fpgaVersion; }
            set { _deviceInfoStruct.fpgaVersion = value; }
        }

        public UInt16 HardwareVersion
        {
            get { return _deviceInfoStruct.hardwareVersion; }
            set { _deviceInfoStruct.hardwareVersion = value; }
        }

        public UInt32 FirmwareBuildVersion
        {
            get { return _deviceInfoStruct.firmwareBuildVersion; }
            set { _deviceInfoStruct.firmwareBuildVersion = value; }
        }

        public UInt32 FpgaBuildVersion
        {
            get { return _deviceInfoStruct.fpgaBuildVersion; }
            set { _deviceInfoStruct.fpgaBuildVersion = value; }
        }

        public Byte[] ProductionDate
        {
            // Returns the held array itself, so a caller that changes its elements changes this
            // instance.
            get { return _deviceInfoStruct.productionDate; }
            set { _deviceInfoStruct.productionDate = value; }
        }

        /// <summary>
        /// 8 bytes of 16-bit fields, 8 of 32-bit fields and the 8-byte date, 24 in all.
        /// </summary>
        public static int SizeOfDeviceInfo
        {
            get { return StructConverter<DeviceInfoStruct>.GetSize(); }
        }

        public static VelocityDeviceInfo FromBytes(byte[] bytes)
        {
            return new VelocityDeviceInfo(StructConverter<DeviceInfoStruct>.FromBytes(bytes));
        }

        public static byte[] ToBytes(VelocityDeviceInfo deviceInfo)
        {
            return StructConverter<DeviceInfoStruct>.ToBytes(deviceInfo._deviceInfoStruct);
        }
    }

    /// <summary>
    /// Holds a four-byte status record with one byte each for state, binning, sensor presence and
    /// error code, at offsets 0 to 3.
    /// </summary>
    public class VelocityDeviceStatus
    {
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct DeviceStatusStruct
        {
            public byte state;
            public byte binning;
            public byte sensorConnected;
            public byte errorCode;
        };

        private DeviceStatusStruct _deviceStatusStruct;

        private VelocityDeviceStatus(DeviceStatusStruct deviceStatusStruct)
        {
            _deviceStatusStruct = deviceStatusStruct;
        }

        /// <summary>
        /// An empty instance reads as state 0, binning 0, not connected and error 0.
        /// </summary>
        public VelocityDeviceStatus()
        {
        }

        public byte State
        {
            get { return _deviceStatusStruct.state; }
            set { _deviceStatusStruct.state = value; }
        }

        public byte Binning
        {
            get { return _deviceStatusStruct.binning; }
            set { _deviceStatusStruct.binning = value; }
        }

        /// <summary>
        /// Typed as a byte, not a bool, so any value passes through unchanged; comparing with
        /// STATUS_SENSOR_CONNECTED matches only 0x01, while a nonzero test would accept other
        /// values too.
        /// </summary>
        public byte IsSensorConnected
        {
            get { return _deviceStatusStruct.sensorConnected; }
            set { _deviceStatusStruct.sensorConnected = value; }
        }

        public byte ErrorCode
        {
            get { return _deviceStatusStruct.errorCode; }
            set { _deviceStatusStruct.errorCode = value; }
        }

        /// <summary>
        /// Four single-byte fields, 4 bytes.
        /// </summary>
        public static int SizeOfStatus
        {
            get { return StructConverter<DeviceStatusStruct>.GetSize(); }
        }

        public static VelocityDeviceStatus FromBytes(byte[] bytes)
        {
            return new VelocityDeviceStatus(StructConverter<DeviceStatusStruct>.FromBytes(bytes));
        }

        public static byte[] ToBytes(VelocityDeviceStatus status)
        {
            return StructConverter<DeviceStatusStruct>.ToBytes(status._deviceStatusStruct);
        }
    }

    /// <summary>
    /// Holds a 36-byte sensor description that includes a fixed-width text serial.
    /// </summary>
    public class VelocitySensorInfo
    {
        /// <summary>
        /// Offsets: type 0, size 1, width 2-3, height 4-5, serial 6-21, oem 22, reserved 23,
        /// firmwareVersion 24-25, hardwareVersion 26-27, productionDate 28-35.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 1)]
        private struct SensorInfoStruct 
        {
            public Byte type;
            public Byte size;
            public UInt16 width;
            public UInt16 height;
            /// <summary>
            /// ByValTStr with the default ANSI character set gives the serial a fixed 16-byte slot.
            /// Decoding stops at the first zero byte, and encoding reserves room for a terminator,
            /// so at most 15 characters survive a round trip.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 16)]
            public String serial;
            public Byte oem;
            public Byte reserved;
            public UInt16 firmwareVersion;
            public UInt16 hardwareVersion;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            public byte[] productionDate;
        };

        private SensorInfoStruct _sensorInfoStruct;

        private VelocitySensorInfo(SensorInfoStruct sensorInfoStruct )
        {
            _sensorInfoStruct = sensorInfoStruct;
        }

        /// <summary>
        /// An empty instance has a null Serial and a null ProductionDate, and all numeric fields
        /// zero.
        /// </summary>
        public VelocitySensorInfo()
        {
        }

        public Byte Type
        {
            get { return _sensorInfoStruct.type; }
            set { _sensorInfoStruct.type = value; }
        }

        public Byte Size
        {
            get { return _sensorInfoStruct.size; }
            set { _sensorInfoStruct.size = value; }
        }

        public UInt16 Width
        {
            get { return _sensorInfoStruct.width; }
            set { _sensorInfoStruct.width = value; }
        }

        public UInt16 Height
        {
            get { return _sensorInfoStruct.height; }
            set { _sensorInfoStruct.height = value; }
        }

        public String Serial
        {
            get { return _sensorInfoStruct.serial; }
            set { _sensorInfoStruct.serial = value; }
        }

        public Byte Oem
        {
            get { return _sensorInfoStruct.oem; }
            set { _sensorInfoStruct.oem = value; }
        }

        public Byte Reserved
        {
            // Exposed here, unlike the reserved field of VelocityDeviceInfo, so callers can change
            // it before ToBytes.
            get { return _sensorInfoStruct.reserved; }
            set { _sensorInfoStruct.reserved = value; }
        }

        public UInt16 FirmwareVersion
        {
            get { return _sensorInfoStruct.firmwareVersion; }
            set { _sensorInfoStruct.firmwareVersion = value; }
        }

        public UInt16 HardwareVersion
        {
            get { return _sensorInfoStruct.hardwareVersion; }
            set { _sensorInfoStruct.hardwareVersion = value; }
        }

        public Byte[] ProductionDate
        {
            // Returns the held array by reference, as in VelocityDeviceInfo.
            get { return _sensorInfoStruct.productionDate; }
            set { _sensorInfoStruct.productionDate = value; }
        }

        /// <summary>
        /// The sum of the offsets above, 36 bytes.
        /// </summary>
        public static int SizeOfSensorInfo
        {
            get { return StructConverter<SensorInfoStruct>.GetSize(); }
        }

        public static VelocitySensorInfo FromBytes(byte[] bytes)
        {
            return new VelocitySensorInfo(StructConverter<SensorInfoStruct>.FromBytes(bytes));
        }

        public static byte[] ToBytes(VelocitySensorInfo sensorInfo)
        {
            return StructConverter<SensorInfoStruct>.ToBytes(sensorInfo._sensorInfoStruct);
        }
    }

    public static class Constants
    {
        /// <summary>
        /// Declared as int, while the request and command codes below are byte.
        /// </summary>
        public const int VendorId = 0xFBC;
        public const int ProductId = 0x20;

        /// <summary>
        /// By USB endpoint addressing, bit 7 set marks device-to-host transfers, so 0x81 is IN
        /// endpoint 1 beside OUT endpoint 0x01, and 0x82-0x84 are IN endpoints 2 to 4.
        /// </summary>
        public const int OUT_CONTROL_EP = 0x01;
        public const int IN_CONTROL_EP = 0x81;
        public const int IN_DATA_EP = 0x82;
        public const int IN_INTERRUPT_EP = 0x83;
        public const int IN_DEBUG_LOG_EP = 0x84;

        /// <summary>
        /// The vendor request codes span 0xC0-0xE7, and none of their values coincide with the
        /// command bytes below.
        /// </summary>
        public const byte VENDOR_REQ_INITIALIZE_SPI = 0xC0;
        public const byte VENDOR_REQ_UNINITIALIZE_SPI = 0xC1;
        public const byte VENDOR_REQ_SPI_FLASH_WRITE = 0xC2;
        public const byte VENDOR_REQ_SPI_FLASH_READ = 0xC3;
        public const byte VENDOR_REQ_SPI_FLASH_ERASE_POLL = 0xC4;
        public const byte VENDOR_REQ_UPLOAD_FILE = 0xD0;
        public const byte VENDOR_REQ_DOWNLOAD_FILE = 0xD1;
        public const byte VENDOR_REQ_START_UPGRADE = 0xD2;
        public const byte VENDOR_REQ_UPGRADE_STATUS = 0xD3;
        public const byte VENDOR_REQ_FPGA_VERSIONS = 0xD5;
        public const byte VENDOR_REQ_FPGA_REGISTERS = 0xD6;
        public const byte VENDOR_REQ_SIMULATE_TRIGGER = 0xD7;
        public const byte VENDOR_REQ_DISABLE_DARK_SUB = 0xD8;
        public const byte VENDOR_REQ_ENABLE_DARK_SUB = 0xD9;
        public const byte VENDOR_REQ_UPGRADE_TARGETS = 0xDA;
        public const byte VENDOR_REQ_USB_DEBUG = 0xDB;
        public const byte VENDOR_REQ_RESET_DEVICE = 0xE0;
        public const byte VENDOR_REQ_RESET_DEVICE_FPGA = 0xE7;

        /// <summary>
        /// Typed as byte, so they fit MessageRequest.Command without a cast; the GET_* queries
        /// occupy 0x80-0x83 and the rest lie at or below 0x43.
        /// </summary>
        public const byte GET_SENSOR_INFO_CMD = 0x80;
        public const byte GET_DEVICE_INFO_CMD = 0x81;
        public const byte GET_STATUS_CMD = 0x82;
        public const byte GET_FPGA_REGS = 0x83;
        public const byte INITIALIZE_CMD = 0x01;
        public const byte START_CALIB_TRANSFER_CMD = 0x02;
        public const byte START_IMAGE_TRANSFER_CMD = 0x03;
        public const byte START_TEST_IMAGE_CMD = 0x04;
        public const byte SET_BINNING_CMD = 0x05;
        public const byte SET_EVENT_DETECTION_CMD = 0x06;
        public const byte UNINITIALIZE_CMD = 0x07;
        public const byte SET_UPGRADE_CMD = 0x08;
        public const byte SET_LED_CONTROL = 0x09;
        public const byte READ_FPGA_RAM = 0x10;
        public const byte TEST_USB_INTERFACE = 0x40;
        public const byte TEST_USB_SLEEP = 0x43;

        /// <summary>
        /// Success is the only result value named here, and any other byte in
        /// MessageResponse.Result has no constant.
        /// </summary>
        public const byte RESULT_CODE_SUCCESS = 0x00;

        /// <summary>
        /// PARAM_BINNING_* and STATUS_BINNING_* have the same numeric values, 0x00 and 0x01.
        /// </summary>
        public const byte PARAM_BINNING_NONE = 0x00;
        public const byte PARAM_BINNING_2X2 = 0x01;
        public const byte PARAM_EVENT_DETECTION_OFF = 0x00;
        public const byte PARAM_EVENT_DETECTION_ON = 0x01;
        public const byte PARAM_READ_FPGA_RAM_DARK_FRAME = 0x00;
        public const byte PARAM_READ_FPGA_RAM_LIGHT_FRAME = 0x01;
        public const byte PARAM_UPGRADE_DISABLE = 0x00;
        public const byte PARAM_UPGRADE_ENABLE = 0x01;
        /// <summary>
        /// Typed as ushort, unlike the byte parameters. C# converts only int constants implicitly
        /// to byte, so these need an explicit cast to go into MessageRequest.Parameter.
        /// </summary>
        public const ushort PARAM_UPGRADE_TARGET_SENSOR_OPERATIONAL = 0x0000;
        public const ushort PARAM_UPGRADE_TARGET_SENSOR_UPGRADE = 0x0001;
        public const ushort PARAM_UPGRADE_TARGET_FPGA = 0x0002;
        public const ushort PARAM_UPGRADE_TARGET_CYPRESS = 0x0003;
        public const ushort CYPRESS_UPGRADE_SUPPORTED = 0x0008;

        /// <summary>
        /// One chunk holds 32768 / 512 = 64 pages.
        /// </summary>
        public const int UPLOAD_FILE_PAGE_SIZE = 512;
        public const int UPLOAD_FILE_CHUNK_SIZE= 32768;

        /// <summary>
        /// The error status is 0xFF, apart from the contiguous values 0 to 2.
        /// </summary>
        public const byte STATUS_UPGRADE_READY             = 0;
        public const byte STATUS_UPGRADE_TRANSFER          = 1;
        public const byte STATUS_UPGRADE_IN_PROCESS        = 2;
        public const byte STATUS_UPGRADE_ERROR             = 0xFF;

        /// <summary>
        /// Typed as byte like VelocityDeviceStatus.State, so they compare with it without
        /// conversion.
        /// </summary>
        public const byte STATUS_STATE_UNINITIALIZED       = 0;
        public const byte STATUS_STATE_INITIALIZING        = 2;
        public const byte STATUS_STATE_NOT_READY           = 3;
        public const byte STATUS_STATE_READY               = 4;
        public const byte STATUS_STATE_ACQUIRING           = 5;
        public const byte STATUS_STATE_DATA_READY          = 6;
        public const byte STATUS_STATE_ERROR               = 7;
        public const byte STATUS_STATE_UPGRADE             = 8;

        /// <summary>
        /// Typed as byte like VelocityDeviceStatus.ErrorCode.
        /// </summary>
        public const byte STATUS_ERROR_INCOMPLETE_READOUT  = 0x08;
        public const byte STATUS_ERROR_GPIF_RESET          = 0x0A;
        public const byte STATUS_ERROR_OUTDATED_FIRMWARE   = 0x80;

        /// <summary>
        /// Contiguous values from 0 to 5.
        /// </summary>
        public const byte LED_NO_POWER                     = 0;
        public const byte LED_USB_POWER                    = 1;
        public const byte LED_WIFI_NOT_CONNECTED           = 2;
        public const byte LED_HOST_NOT_CONFIGURED          = 3;
        public const byte LED_HOST_CONFIGURED              = 4;
        public const byte LED_READY_TO_ACQUIRE             = 5;

        public const byte STATUS_BINNING_NONE              = 0x00;
        public const byte STATUS_BINNING_2X2               = 0x01;
        public const byte STATUS_SENSOR_NOT_CONNECTED      = 0x00;
        public const byte STATUS_SENSOR_CONNECTED          = 0x01;
 
        /// <summary>
        /// The type codes fall in the ranges 0x11-0x13, 0x20-0x23 and 0x30, and are byte-typed like
        /// VelocitySensorInfo.Type.
        /// </summary>
        public const byte SENSOR_TYPE_MELRETRA_ELITE         = 0x11;
        public const byte SENSOR_TYPE_XIOS_PLUS            = 0x12;
        public const byte SENSOR_TYPE_MELRETRA_33            = 0x13;
        public const byte SENSOR_TYPE_MELRETRA_ELITE_GEN2    = 0x20;
        public const byte SENSOR_TYPE_MELRETRA_33_GEN2       = 0x21;
        public const byte SENSOR_TYPE_CALRONOR_STELLARIS       = 0x22;
        public const byte SENSOR_TYPE_CALRONOR_STELLARIS_GEN2  = 0x23;
        public const byte SENSOR_TYPE_VELOCITY             = 0x30;

        /// <summary>
        /// Byte-typed like VelocitySensorInfo.Size.
        /// </summary>
        public const byte SENSOR_SIZE_0                    = 0x00;
        public const byte SENSOR_SIZE_1                    = 0x01;
        public const byte SENSOR_SIZE_2                    = 0x02;

        /// <summary>
        /// The unknown marker is 0xFF while 0x00 is a named value, so the zeroed oem of an empty
        /// VelocitySensorInfo equals SENSOR_OEM_MELRETRA rather than SENSOR_OEM_UNKNOWN.
        /// </summary>
        public const byte SENSOR_OEM_UNKNOWN               = 0xff;
        public const byte SENSOR_OEM_MELRETRA                = 0x00;
        public const byte SENSOR_OEM_XIOS                  = 0x01;
        public const byte SENSOR_OEM_CALRONOR                  = 0x02;
    }
}
