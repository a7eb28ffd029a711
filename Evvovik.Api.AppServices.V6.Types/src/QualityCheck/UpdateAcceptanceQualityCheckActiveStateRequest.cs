/*
 * Requests an active state for an acceptance check and nests requests for its constancy checks, so
 * one request can cover the parent and its children.
 */
using System;
using System.Collections.Generic;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public class UpdateAcceptanceQualityCheckActiveStateRequest
    {
        public Guid AcceptanceQualityCheckGuid { get; set; }

        public bool IsActive { get; set; }

        public IEnumerable<UpdateConstancyQualityCheckActiveStateRequest> UpdateConstanceQualityCheckActiveStateRequests
        {
            get;
            set;
        }
    }
}
