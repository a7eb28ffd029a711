namespace Evvovik.Melretra.SidexisPlugin.Types.Acquisition
{
    /// <summary>
    /// What a client asks for when it starts or updates an acquisition session.
    /// </summary>
    public class AcquisitionSessionInfo
    {
        public string UserId { get; set; }
        public string DeviceId { get; set; }
        public string ClientName { get; set; }
        public string Context { get; set; }
    }
}
