using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

#pragma warning disable 1591     // disable warnings for missing XML code comments

namespace Evvovik.Melretra.SidexisPlugin.USBHost.Melretra
{
    public class MelretraTypes
    {
        #region DLL Constants, Structures, Enums

        public static readonly Guid MELRETRA_INTERFACE_GUID = new Guid( 0x03515642, 0x4802, 0x467D, 0x8a, 0x6b, 0xf0, 0x31, 0x00, 0x33, 0x0f, 0x31 );

        public static readonly Guid MELRETRA_SETUP_CLASS_GUID = new Guid( 0x9B47EDC7, 0x3A2F, 0x428D, 0x94, 0x0d, 0x68, 0x8f, 0x5b, 0xe7, 0x38, 0x15 );

        public static readonly int MelretraVendorId = 0xFBC;
        public static readonly int SynergyProductId = 0x4;
        /// <summary>
        /// Must stay in step with MelretraVendorId and SynergyProductId, written as four-digit
        /// uppercase hex as in a device hardware ID string.
        /// </summary>
        public static readonly string SynergyHardwareId = "VID_0FBC&PID_0004";

        /// <summary>
        /// Defines the kinds of applications in the DLL.
        /// </summary>
        public enum APP_IDS : uint
        {
            /// <summary>
            /// The numeric values go to the device, so they must not be renumbered.
            /// </summary>
            CdrAppId = 1,           // CDR Application
            FPAppId = 2             // Factory Process Tool
        }

        public enum UPGRADE_PARAM_PARAMS : uint
        {
            /// <summary>
            /// These are parameter indices for the UPGRADE_PARAM command, so their order is part of
            /// the device protocol.
            /// </summary>
            ADDR = 0,
            LENGTH = 1,
            CRC = 2,
            VERSION = 3,
        }

        public enum UPGRADE_TARGET : byte
        {
            BLACKFIN = 0,   // Hal/Hermes
            FPGA = 1,       // Hal/Hermes
            SENSORFMW = 2,  // Hal/Hermes
            SENSORMFG = 3,  // --unused--
            SENSORBOOT = 4, // Hal only
            // Used by the Synergy device code; the protocol values of these members are not in the tree.
            IR_CPLD, IR_CPU, UPGRADE_SENSOR_FULL, UPGRADE_SENSOR_OPERATIONAL,
        }

        public enum UPGRADE_START_PARAMS : uint
        {
            UPGRADE_BF = 1,               // Firmware (Hal/Hermes)
            UPGRADE_FPGA = 2,             // FPGA (Hal/Hermes)
            UPGRADE_SENSOR = 3,           // Sensor Manufacturing (--unused--)
            UPGRADE_SENSOR_UPGRADE = 4,   // Sensor Firmware (Hal/Hermes)
            UPGRADE_SENSOR_BOOT = 7,      // Sensor boot (Hal only)
            // Used by the Synergy device code; the protocol values of these members are not in the tree.
            DOWNLOAD_UPGRADE, DOWNLOAD_IR, DOWNLOAD_TABLES,
        }

        public enum USB_COMMANDS : uint
        {
            Start = 1,    // Small block start command
            ReadWord = 2,    // Small block read command
            WriteWord = 3,    // Small block write command
            StartBlock = 4,    // Large block start command
            ReadBlock = 5,    // Large block read command
            WriteBlock = 6,    // Large block write command
            Suspend = 7,    // Suspend function
            // Used by the Synergy device code; the protocol values of these members are not in the tree.
            USB_COMMAND_REQUEST_DATA, USB_COMMAND_STOP, USB_COMMAND_SET_MODE,
        }

        public enum UPGRADE_COMMANDS : uint
        {
            // Used by the Synergy device code; the protocol values of these members are not in the tree. They
            // come first, so that their numbers are none of the letters below.
            UPGRADE_FIND, UPGRADE_ERASE, UPGRADE_PROGRAM, UPGRADE_PROGRAM_FPGA,
            /// <summary>
            /// Each value is the ASCII code of the letter in its comment, so new commands should
            /// follow the same single-letter scheme.
            /// </summary>
            SET_BAUDRATE = 0x42,      // 'B'
            GET_STATUS = 0x53,        // 'S'
            READ_DATA = 0x52,         // 'R'
            WRITE_DATA = 0x57,        // 'W'
            VERIFY_DEVICE = 0x56,     // 'V'
            UPGRADE_PARAM = 0x50,     // 'P'
            FPGA_PROG = 0x46,         // 'F'
            SENSOR_UPGRADE = 0x55     // 'U'
        }

        /// <summary>
        /// Constant block start IDs
        /// </summary>
        public enum STARTBLOCKS : uint
        {
            /// <summary>
            /// Values 100 and up form a separate block from the 0 to 15 range, so the gap must be
            /// kept when adding IDs.
            /// </summary>
            AsyncLoopback = 0,  // Asynchronous loopback
            SyncLoopback = 1,  // Synchronous loopback
            Resend = 2,    // Resend data
            ArmSensor = 3,    // Arm the sensor
            DisarmSensor = 4,    // Disarm the sensor
            ReadId = 5,    // Read the id
            SetParams = 6,    // Set sensor parameters
            SetDark = 7,    // Set the dark calibration
            GetVersion = 8,    // Get the version info, based on the application selected
            ReloadAppl = 9,    // Reload the default application
            GetAddress = 10,   // Get the previous address (for payload)
            WriteId = 11,   // Write the id
            UpdateFlags = 12,   // Update information flags
            GetUsbInfo = 13,   // Get several USB information
            SetUsbInfo = 14,   // Set several USB Information
            SetProcessing = 15,   // Set the processing control
            GetStatus = 100,   // Get the status information
            GetCalib = 101,   // Get the calibration data
            GetPattern = 102,   // Get the pattern data
            GetParams = 103,   // Get sensor parameters
            ExternalTrig = 104,   // Set external trigger mode
            GetSensorRev = 105,   // Get the sensor revision
            // Used by the Synergy device code; the protocol values of these members are not in the tree.
            REQUEST_GET_SYSTEM_TYPE, REQUEST_PREPARE_EXPOSURE, USB_PRM_START_PROCESSING_CONTROL, REQUEST_END_EXPOSURE,
            REQUEST_GET_PARAMS, REQUEST_TEST_PATTERN, STATUS, REQUEST_GET_VERSIONS, REQUEST_READ_ID, DARK_MODE,
            USB_PRM_START_PARAMS,
        }

        /// <summary>
        /// Status values of the returned request
        /// </summary>
        public enum USB_STATUS_FLAGS : byte
        {
            /// <summary>
            /// 255 is outside the range the device reports and marks a status that has not been
            /// read yet.
            /// </summary>
            Unknown = 255,
            NoData = 0,
            IdReady = 1,
            CalibReady = 2,
            ImageReady = 3,
            PatternReady = 4,
            WriteDataReady = 5,
            ReadDataReady = 6,
            CrcReady = 7,
            // Used by the Synergy device code; the protocol values of these members are not in the tree.
            Success, SuccessGain, Underexposed, Overexposed, CorrectionFail,
        }

        /// <summary>
        /// State machine states
        /// </summary>
        public enum USB_STATUS_STATES : byte
        {
            Unknown = 255,
            IdleOff = 0,
            Init = 1,
            IdleOn = 2,
            WaitImage = 3,
            Accumulate = 4,
            Subtract = 5,
            Upgrade = 6,
            // Used by the Synergy device code; the protocol values of these members are not in the tree.
            Idle, Exposure, Downloading, Correcting, Complete, Fail,
        }

        /// <summary>
        /// Error codes of DLL processing
        /// </summary>
        public static class USB_ERROR_CODES
        {
            /// <summary>
            /// This is a Windows Generic Error Code meaning the operation
            /// completed successfully with no errors.
            /// </summary>
            public const int Success = 0x0;
            /// <summary>
            /// Unlike the other codes this one is 0xA0 (160), which is the Windows code for a bad
            /// argument; 0x57 would be the generic invalid-parameter code.
            /// </summary>
            public const int InvalidArguments = 0xA0;
            public const int AccessDenied = 0x5;
            public const int InvalidHandle = 0x6;
            public const int NotEnoughMemory = 0x8;
            /// <summary>
            /// 0x102 (258) is the wait-timeout code, so it can come back from a wait as well as
            /// from I/O.
            /// </summary>
            public const int Timeout = 0x102;
            /// <summary>
            /// A transfer has not completed although the transfer timeout has expired
            /// and the client should resubmit, or clear the stall and retry.
            /// </summary>
            public const int IoIncomplete = 0x3E4;
            /// <summary>
            /// This is a Windows Generic Error Code, meaning the calling program
            /// should prepare to have an apc function called on the calling thread
            /// using the ReadFileEx or WriteFileEx functions.
            /// </summary>
            public const int IoPending = 0x3E5;
            /// <summary>
            /// The I/O operation has been canceled.
            /// The Overlapped.Internal member contains a ULONG. If the ULONG is less than 0x40000000,
            /// it is a system error code that is returned by the IoCompletion routine. If the ULONG is
            /// greater than or equal to 0x40000000, it is a DeviceIoControl-specific value and the IoCompletion parameter is not valid.
            /// </summary>
            public const int Cancelled = 0x3E3;
        }

        /// <summary>
        /// CDR structures for application and booted
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1 )]
        public struct USB_STATUS
        {
            /// <summary>
            /// 8 single bytes then two uints, packed: 8 + 4 + 4 = 16 bytes.
            /// </summary>
            public static readonly int Size = Marshal.SizeOf( typeof( USB_STATUS ) );

            public byte State;
            public byte Flag;
            public byte Error;
            public byte Param1;
            public byte Param2;
            public byte Param3;
            public byte Param4;
            public byte SensorTech;

            /// <summary>
            /// Starts at offset 8 because there are eight bytes before it, so it lands four-byte
            /// aligned even with Pack = 1.
            /// </summary>
            public uint Id;
            public uint Reserved;
        }

        /// <summary>
        /// Defines the request structure for CDR and Factory process tool
        /// Data in USB_REQUEST is sent in little endians.
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1 )]
        public struct USB_REQUEST
        {
            /// <summary>
            /// Three uints give 12 bytes; the layout follows the host byte order, which on Windows
            /// matches the little-endian wire format.
            /// </summary>
            public static readonly int Size = Marshal.SizeOf( typeof( USB_REQUEST ) );

            public uint OpCode;
            public uint Param;
            public uint SizeData;

            public USB_REQUEST(uint opCode, uint param, uint sizeData)
            {
                OpCode = opCode;
                Param = param;
                SizeData = sizeData;
            }

            public USB_REQUEST(USB_COMMANDS opCode, uint param, uint sizeData)
            {
                OpCode = (uint)opCode;
                Param = param;
                SizeData = sizeData;
            }

            public USB_REQUEST(USB_COMMANDS opCode, STARTBLOCKS param, uint sizeData)
            {
                OpCode = (uint)opCode;
                Param = (uint)param;
                SizeData = sizeData;
            }

            public USB_REQUEST(UPGRADE_COMMANDS opCode, uint param, uint sizeData)
            {
                OpCode = (uint)opCode;
                Param = param;
                SizeData = sizeData;
            }
        }

        /// <summary>
        /// Params written before arming the sensor for CDR
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1 )]
        public struct USB_PARAMS
        {
            /// <summary>
            /// 2 + 2 + 1 + 1 = 6 bytes, and the field order must match what the device reads.
            /// </summary>
            public static readonly int Size = Marshal.SizeOf( typeof( USB_PARAMS ) );

            public ushort IntegrationTime;
            public ushort ResetTime;

            public byte TrigMode;
            public byte BinnedMode;
        }

        /// <summary>
        /// Params for FQ in booted application
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1 )]
        public struct USB_PROCESSING_CTRL
        {
            /// <summary>
            /// 2 + 2 + 1 + 1 = 6 bytes, the same shape as USB_PARAMS but a different payload.
            /// </summary>
            public static readonly int Size = Marshal.SizeOf( typeof( USB_PROCESSING_CTRL ) );

            public ushort ProcessingFlags;
            public ushort SpotRemoverThreshold;

            public byte Acquire12Bit;
            public byte AcquisitionFrameScheme;
        }

        /// <summary>
        /// ID Sizes
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1 )]
        public struct SENSOR_ID_SIZES
        {
            /// <summary>
            /// Three ushorts, 6 bytes, one length for each of the three ID sections.
            /// </summary>
            public static readonly int Size = Marshal.SizeOf( typeof( SENSOR_ID_SIZES ) );

            public ushort Permanent;
            public ushort Variable;
            public ushort Configuration;
        }

        /// <summary>
        /// Synergy ID Read (with extra data)
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1 )]
        public struct ID_DATA_SYNERGY
        {
            /// <summary>
            /// There is no Size field here because the nested structs hold ByValArray arrays; the
            /// three sections are laid back to back in this order.
            /// </summary>
            public ID_DATA_SYNERGY_PERMANENT Permanent;
            public ID_DATA_SYNERGY_VARIABLE Variable;
            public ID_DATA_SYNERGY_CONFIGURATION Configuration;
        }

        /// <summary>
        /// Synergy ID: Permanent Config Data
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1 )]
        public struct ID_DATA_SYNERGY_PERMANENT
        {
            /// <summary>
            /// The header takes two bytes for the length plus two single bytes, which puts
            /// SerialNumberAscii at offset 4.
            /// </summary>
            public ushort ConstLength;
            public byte SensorSize;
            public byte SensorType;
            // offset 4
            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 16 )]
            public byte[] SerialNumberAscii;
            public uint ReservedSN;
            public uint Lot;
            public byte Wafer;
            public byte Die;
            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 4 )]
            public byte[] Year;
            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 2 )]
            public byte[] Month;
            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 2 )]
            public byte[] Day;

            public ushort Width;
            public ushort Height;
            public byte Oem;
            public byte Reserved1;
            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 16 )]
            public byte[] LicenseKey;
            public ushort HwRev;
            /// <summary>
            /// Packed with no padding, so this uint can sit at an unaligned offset.
            /// </summary>
            public uint Checksum;
        }

        /// <summary>
        /// Synergy ID: Variable data
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1 )]
        public struct ID_DATA_SYNERGY_VARIABLE
        {
            /// <summary>
            /// With Pack = 1 the uint fields that follow this ushort start at offset 2, with no
            /// padding.
            /// </summary>
            public ushort VarLength;
            public uint Xrays;
            public uint Tests;
            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 4 )]
            public byte[] TestYear;
            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 2 )]
            public byte[] TestMonth;
            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 2 )]
            public byte[] TestDay;
            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 16 )]
            public byte[] TestSite;
            public ushort FwRev;
            public byte HistoryCode;
            /// <summary>
            /// The byte HistoryCode before this puts ProtocolRev at an odd offset, which only works
            /// with Pack = 1.
            /// </summary>
            public ushort ProtocolRev;
        }

        /// <summary>
        /// Synergy ID: Configuration
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1 )]
        public struct ID_DATA_SYNERGY_CONFIGURATION
        {
            // offset 0
            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 62 )]
            public byte[] SensorSettings;
            public byte GainCorrection;
            public ushort OpWidth;
            public ushort OpHeight;
            public byte EventDetectType;
        }

        /// <summary>
        /// Contains the version numbers for the CDR's qual routines
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1 )]
        public struct SLDR_HEADER
        {
            /// <summary>
            /// Packed sum: 4+4+2 + 4+4+4+2 + 4+4+2+2 + 4+4 = 44 bytes.
            /// </summary>
            public static readonly int Size = Marshal.SizeOf( typeof( SLDR_HEADER ) );

            public UInt32 HeaderAddress;
            public UInt32 DXEHeaderCount;
            public UInt16 HeaderFlag;

            public UInt32 DXECount;
            public UInt32 FooterHeaderAddress;
            public UInt32 FooterSize;
            public UInt16 FooterHeaderFlag;

            /// <summary>
            /// Four raw bytes, compared byte by byte instead of read as a number.
            /// </summary>
            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 4 )]
            public byte[] Cookie;
            public UInt32 CodeOffset;
            public UInt16 SLDRVersion;
            public UInt16 FWVersion;

            public UInt32 CRC;
            public UInt32 Length;
        }

        /// <summary>
        /// Contains the data the upgrade process returns during the upgrade process
        /// </summary>
        [StructLayout( LayoutKind.Sequential, Pack = 1 )]
        public struct UPGRADE_RESPONSE
        {
            /// <summary>
            /// Packed sum: 2+1+2 + 6+1+1 + 4+1 = 18 bytes; the Undefined arrays keep the named
            /// fields at their fixed offsets.
            /// </summary>
            public static readonly int Size = Marshal.SizeOf( typeof( UPGRADE_RESPONSE ) );

            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 2 )]
            public byte[] Undefined1;
            public Byte Error;
            /// <summary>
            /// Sits at offset 3, so it is unaligned and is read in host byte order.
            /// </summary>
            public UInt16 Version;

            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 6 )]
            public byte[] Undefined2;
            public byte memoryType;
            public byte memoryDensity;

            [MarshalAs( UnmanagedType.ByValArray, SizeConst = 4 )]
            public byte[] Undefined3;
            public Byte FPGAVersion;
        }

        #endregion

        #region Upgrade-related structures
        //---------------------------------------------------------
        // Classes to represent the* .plgx/.xml formats
        //---------------------------------------------------------
        public class FileXml
        {
            public string type;
            public string path;
            public string version;
        }

        public class DeviceXml
        {
            public string type;
            public List<FileXml> fileXmlList;

            /// <summary>
            /// The list is created in the constructor so that callers can add to it without
            /// checking for null.
            /// </summary>
            public DeviceXml()
            {
                this.fileXmlList = new List<FileXml>();
            }
        }

        public class DevicePackageXml
        {
            public string id;
            public string version;
            public List<DeviceXml> deviceXmlList;

            /// <summary>
            /// The list always starts empty instead of null, which keeps adding to it simple.
            /// </summary>
            public DevicePackageXml()
            {
                this.deviceXmlList = new List<DeviceXml>();
            }
        }

        #endregion

        #region Device Driver IOCTLs and related structures
        //---------------------------------------------------------
        // USB Device Driver
        //---------------------------------------------------------
        private const int FILE_DEVICE_CDRUSB2R = 0x8000;

        // Methods: Determines how the data is exchanged for an I/O control operation.
        private const int METHOD_BUFFERED = 0;
        /// <summary>
        /// Used only for IOCTL_InterruptIN, where the output buffer is passed direct rather than
        /// copied.
        /// </summary>
        private const int METHOD_IN_DIRECT = 1;

        // Access: noted at the bottom of the table at: http://msdn.microsoft.com/en-us/library/windows/hardware/ff553435(v=vs.85).aspx
        private const int FILE_ANY_ACCESS = 0;
        private const int FILE_READ_DATA = 1;

        /// <summary>
        /// Given in milliseconds.
        /// </summary>
        public const uint RESET_TIMEOUT = 12000;    // 12000 ms (12 s)

        public enum DEVICE_LOCK_STATUS : uint
        {
            Unlocked = 0,
            LockOwned = 1,
            LockBuddy = 2,
            LockOther = 3
        }

        /// <summary>
        /// Packs the fields as in the Windows CTL_CODE macro: device type in bits 16 and up, access
        /// in bits 14 to 15, function in bits 2 to 13, method in bits 0 to 1.
        /// </summary>
        private static int CTL_CODE(int deviceType, int function, int method, int access)
        {
            // With device type 0x8000 the shift sets bit 31, so every code here is a negative int;
            // compare codes as they are or cast to uint before passing them on.
            return (deviceType << 16) | (access << 14) | (function << 2) | method;
        }

        /// <summary>
        /// Synergy Driver IOCTLs
        /// </summary>
        public class SynergyDriver
        {
            // IOCTL: code, texts, public apis
            public static readonly int IOCTL_GetDriverVersion =                     CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0800, METHOD_BUFFERED, FILE_ANY_ACCESS );
            /// <summary>
            /// Functions from 0x800 up are the range kept for vendor codes, and these codes must
            /// match the driver exactly.
            /// </summary>
            public static readonly int IOCTL_GetLockStatus =                        CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0801, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_LockDevice =                           CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0802, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_UnlockDevice =                         CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0803, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_GetBuddyLock =                         CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0804, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_BuddyLockDevice =                      CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0805, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_BuddyUnlockDevice =                    CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0806, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_GetDeviceDescriptor =                  CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0807, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_GetConfigurationDescriptor =           CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0808, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_GetManufacturerString =                CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0809, METHOD_BUFFERED, FILE_ANY_ACCESS );
            /// <summary>
            /// Function values jump from 0x0809 to 0x0810, so the numbers read like decimal but are
            /// hex, and 0x080A to 0x080F are never used.
            /// </summary>
            public static readonly int IOCTL_GetProductString =                     CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0810, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_GetSerialNumberString =                CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0811, METHOD_BUFFERED, FILE_ANY_ACCESS );
            /// <summary>
            /// 0x0812 is skipped, so these codes cannot be worked out from a running index.
            /// </summary>
            public static readonly int IOCTL_GetMaxBulkTransferSize =               CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0813, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_SetMaxBulkTransferSize =               CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0814, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_InterruptIN =                          CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0815, METHOD_IN_DIRECT, FILE_ANY_ACCESS );
            public static readonly int IOCTL_AbortUSBPipe =                         CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0816, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_ResetUSBPipe =                         CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0817, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_ResetUSBDevice =                       CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0818, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_RecycleUSBDevice =                     CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0819, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_GetPortStatus =                        CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0820, METHOD_BUFFERED, FILE_ANY_ACCESS );
            public static readonly int IOCTL_GetBusInfo =                           CTL_CODE( FILE_DEVICE_CDRUSB2R, 0x0821, METHOD_BUFFERED, FILE_ANY_ACCESS );
        }
        #endregion
    }
}
