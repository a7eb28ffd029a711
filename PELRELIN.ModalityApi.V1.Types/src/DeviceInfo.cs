namespace PELRELIN.ModalityApi.V1.Types
{
    /// <summary>
    /// A device as clients of the V1 API see it; Battery is null for a device without battery data.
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
        public BatteryInfo Battery { get; set; }
    }
}
