/*
 * Converts the two filter info classes to and from XML strings with XmlSerializer. There is one
 * independent serialize/deserialize pair per type, and each call uses a fresh serializer and an
 * in-memory writer or reader.
 */
using System.IO;
using System.Xml.Serialization;

namespace Evvovik.Melretra.Filters
{
    public static class FilterInfoSerialization
    {
        public static string SerializeSupreme33FilterInfo(Supreme33FilterInfo filterInfo)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(Supreme33FilterInfo));
            using (StringWriter writer = new StringWriter())
            {
                // StringWriter reports UTF-16 as its encoding, so the returned XML declares
                // encoding utf-16.
                serializer.Serialize(writer, filterInfo);
                return writer.ToString();
            }
        }
        
        public static Supreme33FilterInfo DeserializeSupreme33FilterInfo(string xmlString)
        {
            var serializer = new XmlSerializer(typeof(Supreme33FilterInfo));
            // Malformed XML, or a root element for another type, makes Deserialize throw
            // InvalidOperationException; a null string already fails in the StringReader
            // constructor.
            using (StringReader reader = new StringReader(xmlString))
                return (Supreme33FilterInfo)serializer.Deserialize(reader);
        }
        public static string SerializeSelectFilterInfo(SelectFilterInfo filterInfo)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SelectFilterInfo));
            using (StringWriter writer = new StringWriter())
            {
                serializer.Serialize(writer, filterInfo);
                return writer.ToString();
            }
        }

        public static SelectFilterInfo DeserializeSelectFilterInfo(string xmlString)
        {
            var serializer = new XmlSerializer(typeof(SelectFilterInfo));
            using (StringReader reader = new StringReader(xmlString))
                return (SelectFilterInfo)serializer.Deserialize(reader);
        }

    }
}
