namespace PELRELIN.ModalityApi.V1.Types
{
    /// <summary>
    /// The device states the V1 API publishes; the plugin reports any other state as Error.
    /// </summary>
    public enum DeviceStatus
    {
        NotPlugged,
        Ready,
        Busy,
        Error
    }
}
