/*
 * A session as returned to V1 clients; ToV1AcquisitionSession fills every field, including
 * SessionId and CreatedOn.
 */
using System;

namespace PELRELIN.ModalityApi.V1.Types
{
    public class AcquisitionSession
    {
        public string SessionId { get; set; }
        public string DeviceId { get; set; }
        public string ClientName { get; set; }
        public DateTime CreatedOn { get; set; }
        public string Context { get; set; }
    }
}
