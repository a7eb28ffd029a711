using System;

namespace Evvovik.Melretra.SidexisPlugin.Types.Devices
{
    /// <summary>
    /// Describes a device (the interface a sensor is attached to) to clients.
    /// </summary>
    public class DeviceInfo
    {
        public string DeviceId { get; set; }
        public string Name { get; set; }
        public string IconUrl { get; set; }
        public bool HasSensor { get; set; }
        public DeviceStatus Status { get; set; }
        public string InterfaceType { get; set; }
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
        public string Version { get; set; }
        public BatteryInfo BatteryInfo { get; set; }
        public DateTime? ProductionDate { get; set; }
    }
}
