namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    /// <summary>
    /// What a unit announces in its multicast events, passed on by the device service as XML.
    /// </summary>
    public class PATMulticastEventData
    {
        public string PATSerial { get; set; }

        /// <summary>
        /// "-1" while the unit charges with no sensor attached.
        /// </summary>
        public string SensorSerial { get; set; }

        public string BatteryStrength { get; set; }

        /// <summary>
        /// The machine the unit is paired to, empty when none.
        /// </summary>
        public string ConnectedClient { get; set; }
    }
}
