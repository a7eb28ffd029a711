namespace Evvovik.Melretra.SidexisPlugin.Types.Devices
{
    /// <summary>
    /// Status of a device. The V1 API knows the first four; Warning is reported to it as Error.
    /// </summary>
    public enum DeviceStatus
    {
        NotPlugged,
        Ready,
        Busy,
        Error,
        Warning
    }
}
