using System;

namespace Evvovik.Melretra.SidexisPlugin.Types.Acquisition
{
    /// <summary>
    /// The data of a started acquisition session.
    /// </summary>
    public class AcquisitionSession
    {
        public string SessionId { get; set; }
        public string UserId { get; set; }
        public string DeviceId { get; set; }
        public string ClientName { get; set; }
        public DateTime CreatedOn { get; set; }
        public string Context { get; set; }
    }
}
