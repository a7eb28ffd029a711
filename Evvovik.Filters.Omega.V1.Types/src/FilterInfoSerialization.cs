/*
 * Round-trips an OmegaFilterInfo through an XML string using XmlSerializer, so serializer output
 * reads back through the deserializer.
 */
namespace Evvovik.Filters.Omega.V1.Types;

using System.Xml.Serialization;
using System.IO;
using System;

public static class FilterInfoSerialization
{
    public static String SerializeOmegaFilterInfo(OmegaFilterInfo filterInfo)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(OmegaFilterInfo));
        using (StringWriter writer = new())
        {
            serializer.Serialize(writer, filterInfo);
            return writer.ToString();
        }
    }

    public static OmegaFilterInfo? DeserializeOmegaFilterInfo(String xmlString)
    {
        XmlSerializer serializer = new XmlSerializer(typeof(OmegaFilterInfo));
        using (StringReader reader = new(xmlString))
        {
            // Malformed XML throws here; the as-cast yields null only for a result that is not an
            // OmegaFilterInfo.
            return serializer.Deserialize(reader) as OmegaFilterInfo;
        }
    }
}
