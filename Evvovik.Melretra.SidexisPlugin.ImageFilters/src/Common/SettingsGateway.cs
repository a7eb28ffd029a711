/*
 * Settings gateway handed to the filter library: TryLoad returns default(T) for every key and
 * scope (null or zero), and Save keeps no value.
 */
using Evvovik.Api.Common.V2.Settings;
using Evvovik.Api.Common.V2.ViewFilter;
using Evvovik.Melretra.SidexisPlugin.ImageFilters.Common;

namespace Evvovik.Melretra.SidexisPlugin.ImageFilters.Common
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
