/*
 * Reads and writes appSettings in the executable's configuration file under one lock, and raises
 * OnSettingChanged only when a value actually changes; PackageManager listens to this event to
 * keep track of the server name.
 */
using System;
using System.Configuration;
using Evvovik.Melretra.SidexisPlugin.Contracts.Settings;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
    public class SettingsManager : ISettingsManager
    {
        private readonly object _lockConfig = new object();

        /// <summary>
        /// Starts with an empty handler so that raising the event with no subscribers doesn't
        /// throw.
        /// </summary>
        public event EventHandler<SettingChangedEventArgs> OnSettingChanged = (sender, args) => { };

        public string GetSetting(string key, string defaultValue)
        {
            lock (_lockConfig)
            {
                return ConfigurationManager.AppSettings[key] ?? defaultValue;
            }
        }

        public void SetSetting(string key, string value)
        {
            var oldValue = GetSetting(key, string.Empty);
            // The comparison ignores case, so changing only letter case (for example "SRV" to
            // "srv") neither saves nor raises the event; a missing key reads as empty, so setting
            // "" on it does nothing.
            var diff = string.Compare(value, oldValue, StringComparison.InvariantCultureIgnoreCase);
            if (diff != 0)
            {
                AddorUpdateSetting(key, value);

                OnSettingChanged(this, new SettingChangedEventArgs(key, oldValue, value));
            }
        }


        public string SidexisServerName
        {
            get => GetSetting("SidexisServerName", null);
            set => SetSetting("SidexisServerName", value);
        }

        private void AddorUpdateSetting(string key, string value)
        {
            lock (_lockConfig)
            {
                var configFile = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
                var settings = configFile.AppSettings.Settings;
                if (settings[key] == null)
                {
                    settings.Add(key, value);
                }
                else
                {
                    settings[key].Value = value;
                }
                // Only modified entries are written, and refreshing the section makes the next
                // AppSettings read return the new value instead of the cached one.
                configFile.Save(ConfigurationSaveMode.Modified);
                ConfigurationManager.RefreshSection(configFile.AppSettings.SectionInformation.Name);
            }
        }
    }
}
