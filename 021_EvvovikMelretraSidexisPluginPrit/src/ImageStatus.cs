namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    /// <summary>
    /// No XmlEnum attributes, so XmlSerializer writes these by member name, not by number.
    /// </summary>
    public enum ImageStatus
    {
        Unknown = -1,
        NotSupported = 0,
        LowBattery = 1,
        NoHardware = 2,
        NoSensor = 3,
        ImageAvailable = 4,
        NotReady = 5,
        Triggering = 6,
        Ready = 7,
        Processing = 8,
        IdAvailable = 9,
        Initializing = 10,
    }
}
