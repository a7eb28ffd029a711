/*
 * Top level of a nested active-state request: a device flag with hardware set requests, which in
 * turn nest component and acceptance check requests.
 */
using System;
using System.Collections.Generic;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public class UpdateDeviceActiveStateRequest
    {
        public Guid DeviceGuid { get; set; }

        public bool IsActive { get; set; }

        public IEnumerable<UpdateHardwareSetActiveStateRequest> UpdateHardwareSetActiveStateRequests
        {
            get;
            set;
        }
    }
}
