using System.Configuration;

namespace Evvovik.Melretra.SidexisPlugin.Velocity.VelocityHost
{
    /// <summary>
    /// The USB host's settings: appSettings of the program's configuration file.
    /// </summary>
    internal static class Settings
    {
        public static string ReadStringSetting(string key, string defaultValue)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }

        public static bool ReadBooleanSetting(string key, bool defaultValue)
        {
            return bool.TryParse(ConfigurationManager.AppSettings[key], out var value) ? value : defaultValue;
        }
    }
}
