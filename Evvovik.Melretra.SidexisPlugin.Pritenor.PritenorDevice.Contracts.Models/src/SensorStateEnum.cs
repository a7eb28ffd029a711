/*
 * Sensor states whose members -2 through 10 carry XmlEnum numbers, so XML holds their numeric
 * text, while members 11 to 16 lack the attribute and are serialized by member name.
 */
namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    using System.Xml.Serialization;

    public enum SensorStateEnum
    {
        /// <summary>
        /// SensorDontCare and SensorUnknown are the two negative values, and
        /// default(SensorStateEnum) is SensorOff, not SensorUnknown.
        /// </summary>
        [XmlEnum("-2")]
        SensorDontCare = -2,

        [XmlEnum("-1")]
        SensorUnknown = -1,

        [XmlEnum("0")]
        SensorOff = 0,

        [XmlEnum("1")]
        SensorOn = 1,

        [XmlEnum("2")]
        SensorInit = 2,

        [XmlEnum("3")]
        SensorIdle = 3,

        [XmlEnum("4")]
        SensorImageIntegration = 4,

        [XmlEnum("5")]
        SensorImageAcquisition = 5,

        [XmlEnum("6")]
        SensorDarkIntegration = 6,

        [XmlEnum("7")]
        SensorDarkAcquisition = 7,

        [XmlEnum("8")]
        SensorCalibAcquisiton = 8,

        [XmlEnum("9")]
        SensorUpgrade = 9,

        [XmlEnum("10")]
        SensorCalibWrite = 10,

        // The states PritenorDevice reads from the unit's status; no numbers in the tree, so they are
        // written by name.
        NotInitialized = 11,
        NotPresent = 12,
        /// <summary>
        /// Unknown (13) is a separate member from SensorUnknown (-1).
        /// </summary>
        Unknown = 13,
        ExpReady = 14,
        Idle = 15,
        Exposing = 16,
    }
}
