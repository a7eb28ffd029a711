using System;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis
{
    /// <summary>
    /// The middleware's view of an acquisition session in Sidexis: patient, order, viewset and the
    /// image counters.
    /// </summary>
    public class SidexisSessionInfo
    {
        public string SessionId { get; set; }
        public string PatientId { get; set; }
        public string OrderId { get; set; }
        public string ViewsetId { get; set; }
        public int TotalImages { get; set; }
        public int TotalStored { get; set; }
        public bool IsStoring { get; set; }
        public string DeviceId { get; set; }
        public string ClientName { get; set; }
        public DateTime? CreatedOn { get; set; }

        public void SaveToFile(string path)
        {
            JsonFile.Save(this, path);
        }
    }
}
