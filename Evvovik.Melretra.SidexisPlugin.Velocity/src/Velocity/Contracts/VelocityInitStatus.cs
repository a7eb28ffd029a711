namespace Evvovik.Melretra.SidexisPlugin.Velocity.Contracts
{
    /// <summary>
    /// The error byte of the device status. The events are numbered in the order the device describes them, which puts
    /// IncompleteReadout and FluorescenceReset (the GPIF reset) at the STATUS_ERROR_ codes of Protocol.Constants; Error
    /// is the one other error code there, the outdated firmware the device can't initialize with.
    /// </summary>
    public enum VelocityInitStatus
    {
        Ok = 0,
        CypressFailed = 1,
        UsbFailed = 2,
        SensorFailed = 3,
        IrqError = 4,
        UsbError = 5,
        AcquisitionTimeout = 6,
        SensorNotSupported = 7,
        IncompleteReadout = 8,
        FpgaReset = 9,
        FluorescenceReset = 10,
        Error = 0x80
    }
}
