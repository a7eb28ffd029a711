using System;

namespace Evvovik.Melretra.SidexisPlugin.Types.Devices
{
    /// <summary>
    /// Describes the sensor attached to a device. Family is one of the SensorInfoConstants family names.
    /// </summary>
    public class SensorInfo
    {
        public string ModelName { get; set; }
        public string SerialNumber { get; set; }
        public string Brand { get; set; }
        public string Family { get; set; }
        public string Version { get; set; }
        public int Size { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public bool SupportsBinning { get; set; }
        public DateTime? ProductionDate { get; set; }
    }
}
