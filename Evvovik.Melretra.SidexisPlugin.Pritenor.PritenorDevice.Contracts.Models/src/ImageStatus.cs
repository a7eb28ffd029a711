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

        // The acquisition states WiFiDevice maps to the host's ImageStatus; those the unit also reports are
        // its states of the same meaning: waiting for an image, ready for exposure, the finished exposure
        // (image available) and the image's transfer.
        WaitingForImage = Waiting,
        Aborted = 18,
        ReadyToExpose = ReadyForExposure,
        WaitingForReadyToExpose = 20,
        WaitingForAbort = 21,
        ExposingFinished = ImageAvailable,
        ReadingImage = DataTransfer,
        ReadingFinished = 24,
        DataReadFinished = 25,
    }
}
