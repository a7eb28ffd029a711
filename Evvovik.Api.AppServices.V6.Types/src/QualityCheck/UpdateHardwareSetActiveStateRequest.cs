/*
 * Middle level of the nested active-state request: a hardware set flag plus requests for its
 * components and acceptance checks, the latter nesting constancy check requests.
 */
using System;
using System.Collections.Generic;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public class UpdateHardwareSetActiveStateRequest
    {
        /// <summary>
        /// The only constructor requires all four values, since there is no parameterless one, and
        /// null sequences are stored as given.
        /// </summary>
        public UpdateHardwareSetActiveStateRequest(Guid hardwareSetGuid, bool isActive, IEnumerable<UpdateHardwareComponentActiveStateRequest> updateHardwareComponentActiveStateRequests, IEnumerable<UpdateAcceptanceQualityCheckActiveStateRequest> updateAcceptanceQualityCheckActiveStateRequests)
        {
            HardwareSetGuid = hardwareSetGuid;
            IsActive = isActive;
            UpdateHardwareComponentActiveStateRequests = updateHardwareComponentActiveStateRequests;
            UpdateAcceptanceQualityCheckActiveStateRequests = updateAcceptanceQualityCheckActiveStateRequests;
        }

        public Guid HardwareSetGuid { get; set; }

        public bool IsActive { get; set; }

        public IEnumerable<UpdateHardwareComponentActiveStateRequest> UpdateHardwareComponentActiveStateRequests { get; set; }

        public IEnumerable<UpdateAcceptanceQualityCheckActiveStateRequest> UpdateAcceptanceQualityCheckActiveStateRequests { get; set; }
    }
}
