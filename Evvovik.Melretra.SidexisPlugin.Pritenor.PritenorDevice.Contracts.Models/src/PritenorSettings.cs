namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    /// <summary>
    /// The unit settings posted to api/pritenor/{deviceId}/update-settings; each value is written as
    /// the text of one Setting of the unit's ConfigurationSettings document.
    /// </summary>
    public class PritenorSettings
    {
        public string DeviceFriendlyName { get; set; }

        public string DevicePowerTimeout { get; set; }

        public string SleepTimeout { get; set; }

        public string BypassSleepTimeout { get; set; }
    }
}
