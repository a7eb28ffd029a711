using System.IO;
using Newtonsoft.Json;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis
{
    /// <summary>
    /// Writes the session state files (session info, image infos, viewset) as JSON, so that an
    /// abandoned session can be read back with JsonConvert.DeserializeObject.
    /// </summary>
    internal static class JsonFile
    {
        public static void Save(object value, string path)
        {
            File.WriteAllText(path, JsonConvert.SerializeObject(value, Formatting.Indented));
        }
    }
}
