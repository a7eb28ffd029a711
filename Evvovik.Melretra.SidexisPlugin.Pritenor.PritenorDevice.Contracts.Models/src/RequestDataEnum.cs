/*
 * Names the kinds of data that can be requested, serialized to XML as their numbers; values 2 and
 * 3 have no member.
 */
namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    using System.Xml.Serialization;

    public enum RequestDataEnum
    {
        [XmlEnum("1")]
        ImageData = 1,

        [XmlEnum("4")]
        SensorPattern = 4,

        [XmlEnum("5")]
        FpgaPattern = 5,

        [XmlEnum("6")]
        InterfacePattern = 6,
    }
}
