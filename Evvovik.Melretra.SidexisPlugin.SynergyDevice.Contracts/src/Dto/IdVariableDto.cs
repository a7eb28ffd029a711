/*
 * Wraps the ID_DATA_SYNERGY_VARIABLE record, passing numeric fields straight through to Base and
 * converting two byte-array fields. The test site is read as ASCII up to the first NUL byte, and
 * the test date is rebuilt from separate year, month and day ASCII arrays parsed as yyyyMMdd. Both
 * getters return null or DateTime.MinValue instead of throwing.
 */
using static Evvovik.Melretra.SidexisPlugin.USBHost.Melretra.MelretraTypes;
using System;
using System.Text;

namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts.Dto
{
    /// <summary>
    ///     DTO class wrapper for the ID_DATA_SYNERGY_VARIABLE structure.
    /// </summary>
    public class IdVariableDto : DtoBase<ID_DATA_SYNERGY_VARIABLE>
    {
        /// <summary>
        ///     Constructor.
        /// </summary>
        /// <param name="idVariable">Variable Identification Data</param>
        public IdVariableDto(ID_DATA_SYNERGY_VARIABLE idVariable)
        {
            Base = idVariable;
        }

        /// <summary>
        ///     Unsigned value indicating that this data structure is an ample version identification dataset.
        /// </summary>
        public ushort VarLength
        {
            get => Base.VarLength;

            set => Base.VarLength = value;
        }

        /// <summary>
        ///     Amount of x-rays used to take images.
        /// </summary>
        public uint Xrays
        {
            get => Base.Xrays;

            set => Base.Xrays = value;
        }

        /// <summary>
        ///     The total number of tests for the sensor.
        /// </summary>
        public uint Tests
        {
            get => Base.Tests;

            set => Base.Tests = value;
        }

        /// <summary>
        ///     ASCII-encoded information about the factory where the sensor was tested.
        /// </summary>
        public string TestSiteString
        {
            get
            {
                if (Base.TestSite == null)
                    return null;

                var requestedLength = Base.TestSite.Length;
                // Stops at the first NUL byte if there is one; e.g. bytes 'A','B',0,0 give length
                // 2 and the string "AB", while an array with no NUL is read whole.
                var foundIndex = Array.FindIndex(Base.TestSite, x => x == '\0');
                if (foundIndex >= 0)
                    requestedLength = foundIndex;

                // Any decoding exception yields null rather than reaching the caller.
                try
                {
                    return Encoding.ASCII.GetString(Base.TestSite, 0, requestedLength);
                }
                catch (Exception)
                {
                    return null;
                }
            }

            // Replaces the array with one exactly as long as the string, with no NUL terminator
            // added; a null value throws from GetBytes.
            set => Base.TestSite = Encoding.ASCII.GetBytes(value);
        }

        /// <summary>
        ///     The date the sensor was tested. Given as YYYYMMDD.
        /// </summary>
        public DateTime TestDate
        {
            get
            {
                var date = DateTime.MinValue;

                // If any of the three parts is missing, MinValue is returned for an unknown date.
                if (Base.TestYear == null || Base.TestMonth == null || Base.TestDay == null)
                    return date;

                try
                {
                    // Concatenates the three ASCII parts and needs exactly eight digits; extra
                    // bytes such as a trailing NUL, or any non-digit, make the parse throw, which
                    // is caught below as MinValue.
                    date = DateTime.ParseExact(
                        Encoding.ASCII.GetString(Base.TestYear) + Encoding.ASCII.GetString(Base.TestMonth) +
                        Encoding.ASCII.GetString(Base.TestDay), "yyyyMMdd", null);
                }
                catch (Exception)
                {
                    date = DateTime.MinValue;
                }

                return date;
            }
            set
            {
                var dateString = value.ToString("yyyyMMdd");

                // Missing arrays are created with sizes 4, 2 and 2 to fit the digits; existing
                // ones are reused and written from index 0, so longer arrays keep their tail bytes
                // and shorter ones make GetBytes throw.
                if (Base.TestYear == null)
                    Base.TestYear = new byte[4];
                if (Base.TestMonth == null)
                    Base.TestMonth = new byte[2];
                if (Base.TestDay == null)
                    Base.TestDay = new byte[2];

                Encoding.ASCII.GetBytes(dateString, 0, 4, Base.TestYear, 0);
                Encoding.ASCII.GetBytes(dateString, 4, 2, Base.TestMonth, 0);
                Encoding.ASCII.GetBytes(dateString, 6, 2, Base.TestDay, 0);
            }
        }

        public ushort FwRev
        {
            get => Base.FwRev;

            set => Base.FwRev = value;
        }

        public byte HistoryCode 
        {
            get => Base.HistoryCode; 

            set => Base.HistoryCode = value;
        }

        public ushort ProtocolRev 
        { 
            get => Base.ProtocolRev; 

            set => Base.ProtocolRev = value; 
        }
    }
}
