/*
 * Declares string key-value settings read with a caller-supplied default, plus a change event that
 * carries the old and new values. SettingKeys names the keys used, including the one behind
 * SidexisServerName.
 */
using System;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Settings
{
    public interface ISettingsManager
    {
        string GetSetting(string key, string defaultValue);

        void SetSetting(string key, string value);

        event EventHandler<SettingChangedEventArgs> OnSettingChanged;

        string SidexisServerName { get; set; }

    }

    public static class SettingKeys
    {
        public const string SidexisServerNameKey = "SidexisServerName";

        public const string LastUsedTemplateKey = "LastUsedTemplate";
        public const string LastUsedDeviceKey = "LastUsedDevice";
    }
}
