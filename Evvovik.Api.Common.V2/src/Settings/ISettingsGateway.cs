namespace Evvovik.Api.Common.V2.Settings
{
    /// <summary>
    /// Loads and saves settings by key.
    /// </summary>
    public interface ISettingsGateway
    {
        T TryLoad<T>(string key, SettingsScope scope);

        void Save<T>(string key, T value, SettingsScope scope);
    }
}
