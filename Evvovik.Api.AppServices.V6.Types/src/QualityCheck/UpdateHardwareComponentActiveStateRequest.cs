/*
 * Requests an active state for one hardware component named by Guid.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public class UpdateHardwareComponentActiveStateRequest
    {
        public Guid HardwareComponentGuid { get; set; }

        public bool IsActive { get; set; }
    }
}
