/*
 * Converts the device service's XML strings into the model types, and a PritenorParamInfo back
 * into XML. Every call builds a fresh XmlSerializer for the type. A null input is read as an empty
 * string, so it fails like any other unparsable document rather than with StringReader's
 * ArgumentNullException.
 */
using Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models;
using System.IO;
using System.Xml.Serialization;

namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice
{
    /// <summary>
    /// The XML documents exchanged with the device service. A document that does not parse throws
    /// (InvalidOperationException), which the callers log.
    /// </summary>
    public static class PritenorSerialization
    {
        public static DeviceStatus DeserializeDeviceStatusInformation(string xml) => Deserialize<DeviceStatus>(xml);

        public static SensorInformation DeserializeSensorInformation(string xml) => Deserialize<SensorInformation>(xml);

        public static PritenorParamInfo DeserializePritenorParamInfo(string xml) => Deserialize<PritenorParamInfo>(xml);

        public static PATMulticastEventData DeserializePATMulticastEventData(string xml) => Deserialize<PATMulticastEventData>(xml);

        public static string Serialize(PritenorParamInfo pritenorParamInfo)
        {
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(PritenorParamInfo)).Serialize(writer, pritenorParamInfo);
                // A StringWriter reports UTF-16 as its encoding, so the XML declaration written
                // here names utf-16.
                return writer.ToString();
            }
        }

        private static T Deserialize<T>(string xml)
        {
            using (var reader = new StringReader(xml ?? string.Empty))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(reader);
            }
        }
    }
}
