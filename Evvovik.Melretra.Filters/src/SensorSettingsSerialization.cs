/*
 * Converts a whole SensorSettings tree to and from one XML string with XmlSerializer, covering
 * both nested groups and the preference list.
 */
using System.IO;
using System.Xml.Serialization;

namespace Evvovik.Melretra.Filters
{
    public static class SensorSettingsSerialization
    {
        public static string Serialize(SensorSettings sensorsSettings)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SensorSettings));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, sensorsSettings);
                return writer.ToString();
            }
        }

        public static SensorSettings Deserialize(string xmlString)
        {
            // Elements absent from the input keep the values the constructors give, not those of
            // SensorSettings.Default.
            var serializer = new XmlSerializer(typeof(SensorSettings));
            using (StringReader reader = new StringReader(xmlString))
                return (SensorSettings) serializer.Deserialize(reader);
        }
    }
}
