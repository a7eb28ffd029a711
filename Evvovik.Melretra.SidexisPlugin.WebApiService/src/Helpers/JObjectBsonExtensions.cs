using LiteDB;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers
{
  /// <summary>
  /// Converts JSON objects to LiteDB documents and back, through their JSON text.
  /// </summary>
  public static class JObjectBsonExtensions
  {
    public static BsonDocument ToBsonDocument(this JObject jObject)
    {
      return LiteDB.JsonSerializer.Deserialize(jObject.ToString(Formatting.None)).AsDocument;
    }

    public static JObject ToJObject(this BsonDocument document)
    {
      return JObject.Parse(LiteDB.JsonSerializer.Serialize(document));
    }
  }
}
