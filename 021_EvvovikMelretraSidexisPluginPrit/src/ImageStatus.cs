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

        // The unit's states as PritenorDevice sets them; no numbers in the tree, so values of their own.
        Waiting = 11,
        SensorError = 12,
        BatteryLow = 13,
        DataTransfer = 14,
        ReadyForExposure = 15,
        Exposing = 16,

        // The acquisition states WiFiDevice maps to the host's ImageStatus; ready to expose is the
        // unit's ready for exposure.
        WaitingForImage = 17,
        Aborted = 18,
        ReadyToExpose = ReadyForExposure,
        WaitingForReadyToExpose = 20,
        WaitingForAbort = 21,
        ExposingFinished = 22,
        ReadingImage = 23,
        ReadingFinished = 24,
        DataReadFinished = 25,
    }
}
