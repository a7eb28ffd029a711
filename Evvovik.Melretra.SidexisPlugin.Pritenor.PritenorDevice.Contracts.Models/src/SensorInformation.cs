namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    /// <summary>
    /// The sensor's identity data as the device service returns it (ReadSensorInfo, and the meta data of
    /// an image); the permanent part is the one read here.
    /// </summary>
    public class SensorInformation
    {
        public SynergyPermanentInfo PermanentInfo { get; set; }

        public SynergyVariableInfo VariableInfo { get; set; }

        public SynergyConfigurationInfo ConfigurationInfo { get; set; }
    }

    public class SynergyPermanentInfo
    {
        public string SerialNumberAscii { get; set; }

        /// <summary>
        /// Pixels of the sensor; an image has Width rows of Height pixels.
        /// </summary>
        public int Width { get; set; }

        public int Height { get; set; }

        /// <summary>
        /// An OemCode value.
        /// </summary>
        public byte Oem { get; set; }

        /// <summary>
        /// A SensorTypeCode value.
        /// </summary>
        public byte SensorType { get; set; }

        public byte SensorSize { get; set; }

        public string ProductionDate { get; set; }
    }

    public class SynergyVariableInfo
    {
    }

    public class SynergyConfigurationInfo
    {
    }
}
