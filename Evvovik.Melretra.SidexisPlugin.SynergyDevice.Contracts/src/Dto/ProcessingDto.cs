using static Evvovik.Melretra.SidexisPlugin.USBHost.Melretra.MelretraTypes;

namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.Dto
{
    /// <summary>
    ///     Data transfer objects (USB_PROCESSING_CTRL).
    /// </summary>
    public class ProcessingDto : DtoBase<USB_PROCESSING_CTRL>
    {
        /// <summary>
        ///     C'tor
        /// </summary>
        /// <param name="processing">Image processing parameters</param>
        public ProcessingDto(USB_PROCESSING_CTRL processing)
        {
            // Base is a struct copy; ProtocolVersion and IsCalibrate change this copy only.
            Base = processing;
        }

        /// <summary>
        /// <para>LSB - Flags for image processing by host.</para>
        /// <para>MSB - Processing algorithm protocol version. (Must get in 6.5)</para>
        /// </summary>
        public ushort ProcessingFlags
        {
            get => Base.ProcessingFlags;
            set => Base.ProcessingFlags = value;
        }

        /// <summary>
        /// Not in use.
        /// </summary>
        public ushort SpotRemoverThreshold
        {
            get => Base.SpotRemoverThreshold; 
            set => Base.SpotRemoverThreshold = value;
        }

        /// <summary>
        /// <para>Not in use for Synergy. Keep hardwired to 0.</para>
        /// <para>For Maximus 0 => 12-bit acquisition, 1 => 8-bit acquisition.</para>
        /// </summary>
        public byte Acquire12Bit
        {
            get => Base.Acquire12Bit; 
            set => Base.Acquire12Bit = value;
        }

        /// <summary>
        ///     <para>Determines whether a frame is acquired as one or two frames.</para>
        ///     <para>0: Combined output</para>
        ///     <para>1: Split output</para>
        ///     <para>2: RollingSub</para>
        ///     <para>3-Combined(6LSB))</para>
        ///     <para>4-Combined(mixed(6MSB, 2LSB))</para>
        ///     <para>5-Combined(2MSB3-LSB)</para>
        ///     <para>6-Combined(6MSB)</para>
        /// </summary>
        public byte AcquisitionFrameScheme
        {
            get => Base.AcquisitionFrameScheme;
            set => Base.AcquisitionFrameScheme = value;
        }

        /// <summary>
        ///  <para>SPOT-R version (that will update calibration version when necessary)</para>
        ///  Version: 6.5
        ///  Data type: UINT8
        ///  Values: bits 0 to 3 (allow 16 values): 1-15
        ///  Serial number change compatibility: no change
        ///  Impact: 
        ///  <para>The sensor provides algorithm version control in the aux response. If the sensor and attached platform algorithm versions do not agree then no reset calibration is performed. This allows the host to store multiple calibration blobs, one for each algorithm protocol.</para>
        /// </summary>
        public byte ProtocolVersion
        { 
            // The high byte of ProcessingFlags, e.g. flags 0x0607 give 6.
            get => (byte)(Base.ProcessingFlags >> 8);
            set
            {
                // Keeps the low byte; e.g. value 6 on flags 0x0007 gives 0x0607. Since the value
                // is a byte, only 8 bits are shifted in.
                Base.ProcessingFlags = (ushort)((value << 8) | (Base.ProcessingFlags & 0x00FF));
            }
        }

        /// <summary>
        /// <para>LSB - Flag to calibrate (must be set to 0x07). The old AEC value, bit 0 is X-Ray Parameter Table, bit 1 is directly received Port 2 and bit 2 is AEC Mode set bit.</para>
        /// </summary>
        public bool IsCalibrate
        {
            // True if any of bits 0 to 2 is set, so 0x01 reads as calibrating even though the
            // setter writes all three.
            get => (Base.ProcessingFlags & 0x07) != 0;
            set
            {
                // Writes 0x07 or 0x00 to the whole low byte, clearing any other low flag bits, and
                // keeps the protocol version byte.
                Base.ProcessingFlags = (ushort)((Base.ProcessingFlags & 0xFF00) | (value ? 0x07 : 0x00));
            }
        }
    }
}
