namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    using System.Xml.Serialization;

    /// <summary>
    /// Serialized as the numeric strings "0" and "1"; zero means no error.
    /// </summary>
    public enum SensorErrorCodeEnum
    {
        [XmlEnum("0")]
        NoErrors = 0,

        [XmlEnum("1")]
        LowVoltage = 1,

        /// <summary>
        /// No number in the tree, so it is written by name.
        /// </summary>
        NotPaired = 2,
    }
}
