/*
 * Settings gateway that keeps nothing: TryLoad always returns default(T), such as null or 0, and
 * Save discards the value.
 */
using Evvovik.Api.Common.V2.Settings;

namespace Evvovik.Melretra.SidexisPlugin.OmegaFilters.Common
{
    public class SettingsGateway : ISettingsGateway
    {
        public T TryLoad<T>(string key, SettingsScope scope)
        {
            return default(T);
        }

        public void Save<T>(string key, T value, SettingsScope scope)
        {
        }
    }
}
