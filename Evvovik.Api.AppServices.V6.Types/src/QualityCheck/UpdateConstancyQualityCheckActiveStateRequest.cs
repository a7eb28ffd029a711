/*
 * Requests an active state for one constancy check named by Guid.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public class UpdateConstancyQualityCheckActiveStateRequest
    {
        public Guid ConstancyQualityCheckGuid { get; set; }

        public bool IsActive { get; set; }
    }
}
