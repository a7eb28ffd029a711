using System;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Settings
{
    /// <summary>
    /// Values are passed as strings, so the handler must parse them back into their own types.
    /// </summary>
    public class SettingChangedEventArgs : EventArgs
    {
        public SettingChangedEventArgs(string settingName, string oldValue, string newValue)
        {
            SettingName = settingName;
            OldValue = oldValue;
            NewValue = newValue;
        }
        /// <summary>
        /// Name of setting
        /// </summary>
		public string SettingName { get; set; }
        /// <summary>
        /// New value.
        /// </summary>
		public string NewValue { get; set; }
        /// <summary>
        /// Old value.
        /// </summary>
		public string OldValue { get; set; }
    }
}
