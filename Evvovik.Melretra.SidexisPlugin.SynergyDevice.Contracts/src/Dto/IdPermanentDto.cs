using System;
using System.Text;
using Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts;
using static Evvovik.Melretra.SidexisPlugin.USBHost.Melretra.MelretraTypes;

namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.Dto
{
    /// <summary>
    ///     DTO class wrapper for the ID_DATA_SYNERGY_PERMANENT structure.
    /// </summary>
    public class IdPermanentDto : DtoBase<ID_DATA_SYNERGY_PERMANENT>
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="idPermanent">Permanent Identification Data</param>
        public IdPermanentDto(ID_DATA_SYNERGY_PERMANENT idPermanent)
        {
            // Base is a copy of the struct passed in, so edits through this wrapper stay local
            // until copied back.
            Base = idPermanent;
        }

        /// <summary>
        ///     Unsigned value indicating that this data structure is an ample version identification dataset.
        /// </summary>
        public ushort ConstLength
        {
            get => Base.ConstLength;

            set => Base.ConstLength = value;
        }

        /// <summary>
        ///     Specifies the size of the sensor in millimeters.
        /// </summary>
        public byte SensorSize
        {
            get => Base.SensorSize;

            set => Base.SensorSize = value;
        }

        /// <summary>
        ///     Specifies the model of the sensor.
        /// </summary>
        public byte SensorType
        {
            get => Base.SensorType;

            set => Base.SensorType = value;
        }

        /// <summary>
        ///     Gets the gen for the sensor type. For Synergy, this will be Gen1. For Synergy G2, this will be Gen2.
        ///     For Maximus this will be Gen1. For Maximus G2, this will be Gen2.
        /// </summary>
        public SensorGeneration SensorGeneration
        {
            get
            {
                // Ensures Gen1 for 0x11, 0x13 and 0x22; Gen2 for 0x20, 0x21 and 0x23.
                if (SensorType == (byte)SensorTypeCode.Synergy ||
                    SensorType == (byte)SensorTypeCode.Maximus ||
                    SensorType == (byte)SensorTypeCode.Calronor33)
                    return SensorGeneration.Gen1;
                if (SensorType == (byte)SensorTypeCode.SynergyG2 ||
                    SensorType == (byte)SensorTypeCode.MaximusG2 ||
                    SensorType == (byte)SensorTypeCode.Calronor33G2)
                    return SensorGeneration.Gen2;
                return SensorGeneration.Unknown;
            }
        }

        /// <summary>
        ///     16-character unique factory serial number string.
        /// </summary>
        public string SerialNumber
        {
            get
            {
                if (Base.SerialNumberAscii == null)
                    return null;

                // The buffer may be fully used with no terminator; then the whole array is
                // decoded.
                int requestedLength = Base.SerialNumberAscii.Length;
                // Stops at the first NUL, so trailing padding is dropped; a leading NUL gives an
                // empty string.
                int foundIndex = Array.FindIndex(Base.SerialNumberAscii, x => x == '\0');
                if (foundIndex >= 0)
                    requestedLength = foundIndex;

                try
                {
                    // Non-ASCII bytes decode as '?' rather than throwing, so this catch rarely
                    // fires.
                    return Encoding.ASCII.GetString(Base.SerialNumberAscii, 0, requestedLength);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            // Replaces the array with one sized to the string, without padding or a terminator; a
            // null value throws.
            set => Base.SerialNumberAscii = Encoding.ASCII.GetBytes(value);
        }

        /// <summary>
        ///     Reserved 32-bit serial number in numeric form. Reported as part of the autoID event.
        /// </summary>
        public uint ReservedSn
        {
            get => Base.ReservedSN;

            set => Base.ReservedSN = value;
        }

        /// <summary>
        ///     Unsigned numerical value indicating the production lot of the sensor.
        /// </summary>
        public uint Lot
        {
            get => Base.Lot;

            set => Base.Lot = value;
        }

        /// <summary>
        ///     Unsigned numerical value indicating the wafer. There are approximately 122 sensors in each wafer.
        /// </summary>
        public byte Wafer
        {
            get => Base.Wafer;

            set => Base.Wafer = value;
        }

        /// <summary>
        ///     Unsigned numerical value indicating the die position in the wafer for the sensor.
        /// </summary>
        public byte Die
        {
            get => Base.Die;

            set => Base.Die = value;
        }

        /// <summary>
        ///     Year-Month-Day
        ///     produced sensor.
        /// </summary>
        public DateTime ProductionDate
        {
            get
            {
                // MinValue means missing or unparseable, so callers cannot tell an absent date
                // from a bad one.
                var date = DateTime.MinValue;

                if (Base.Year == null || Base.Month == null || Base.Day == null)
                    return date;

                try
                {
                    // Example: Year "2021", Month "07", Day "04" join as "20210704" and parse to
                    // that date; any padding or NUL bytes make parsing fail.
                    return
                        DateTime.ParseExact(
                            Encoding.ASCII.GetString(Base.Year) + Encoding.ASCII.GetString(Base.Month) +
                            Encoding.ASCII.GetString(Base.Day), "yyyyMMdd", null);
                }
                catch (Exception)
                {
                    date = DateTime.MinValue;
                }
                return date;
            }
            set
            {
                // Always 8 digits for years 1 to 9999 with the invariant digits, e.g. "20210704".
                var dateString = value.ToString("yyyyMMdd");

                // Existing arrays are reused; one shorter than 4, 2 or 2 bytes makes GetBytes
                // below throw.
                if (Base.Year == null)
                    Base.Year = new byte[4];
                if (Base.Month == null)
                    Base.Month = new byte[2];
                if (Base.Day == null)
                    Base.Day = new byte[2];

                // Writes into the start of each array, so longer arrays keep their old trailing
                // bytes and may then fail to parse.
                Encoding.ASCII.GetBytes(dateString, 0, 4, Base.Year, 0);
                Encoding.ASCII.GetBytes(dateString, 4, 2, Base.Month, 0);
                Encoding.ASCII.GetBytes(dateString, 6, 2, Base.Day, 0);
            }
        }

        /// <summary>
        ///     An unsigned 16-bit value representing the number of pixels in a row.
        /// </summary>
        public ushort Width
        {
            get => Base.Width;

            set => Base.Width = value;
        }

        /// <summary>
        ///     An unsigned 16-bit numerical value representing the number of rows of the sensor.
        /// </summary>
        public ushort Height
        {
            get => Base.Height;

            set => Base.Height = value;
        }

        /// <summary>
        ///     Original Equipment Manufacturing (OEM) vendor ID.
        /// </summary>
        public byte Oem
        {
            get => Base.Oem;

            set => Base.Oem = value;
        }

        /// <summary>
        ///     Reserved.
        /// </summary>
        public byte Reserved1
        {
            get => Base.Reserved1;

            set => Base.Reserved1 = value;
        }

        public byte[] LicenseKey
        {
            get => Base.LicenseKey;

            set => Base.LicenseKey = value;
        }

        public ushort HwRev
        {
            get => Base.HwRev;

            set => Base.HwRev = value;
        }

        public uint Checksum
        {
            get => Base.Checksum;

            set => Base.Checksum = value;
        }
    }
}
