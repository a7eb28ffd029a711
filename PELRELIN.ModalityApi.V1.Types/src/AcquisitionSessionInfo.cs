namespace PELRELIN.ModalityApi.V1.Types
{
    /// <summary>
    /// What a client sends to start or update a session; DeviceId may be empty for a session without a device.
    /// </summary>
    public class AcquisitionSessionInfo
    {
        public string DeviceId { get; set; }
        public string ClientName { get; set; }
        public string Context { get; set; }
    }
}
