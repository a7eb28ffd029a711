namespace Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition
{
    /// <summary>
    /// The order of these values defines their numeric codes, so new values should be appended at
    /// the end.
    /// </summary>
    public enum ImageStatus
    {
        /// <summary>
        /// Hardware is initializing
        /// </summary>
        Initializing,

        /// <summary>
        /// No hardware found
        /// </summary>
        NoHardware,

        /// <summary>
        /// Outdated firmware
        /// </summary>
        OutdatedFirmware,

        /// <summary>
        /// No sensor
        /// </summary>
        NoSensor,

        /// <summary>
        /// Low battery
        /// </summary>
        LowBattery,

        /// <summary>
        /// Image is available
        /// </summary>
        ImageAvailable,

        /// <summary>
        /// Not ready, need to wait for sensor to warm up
        /// </summary>
        NotReady,

        /// <summary>
        /// Triggering
        /// </summary>
        Triggering,

        /// <summary>
        /// Ready to acquire
        /// </summary>
        Ready,

        /// <summary>
        /// Processing/decoding
        /// </summary>
        Processing,

        // The Velocity device's names for three of the states above (the last one keeps the numbering below).
        ImagerInitializing = Initializing,
        NoSensorAttached = NoSensor,
        Busy = Processing,

        // The states the Synergy USB device reports.
        DataNotValid,
        Off,
        OperationReady,
        ReadImage,
        StartDetection,
        Integrate,
        Clear,

        // The states the WiFi device reports.
        Aborted,
        Unknown,
        Capturing,
        Exposing,
        Exposed,
        Reading,
        Read,

        // The states only the Velocity device reports.
        InitializationFailure,
        Ok,
        ExposureFailure,
    }
}
