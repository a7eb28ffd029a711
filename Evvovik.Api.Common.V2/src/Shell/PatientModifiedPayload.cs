/*
 * Carries the modified patient summary; read-only after construction.
 */
using Evvovik.Api.Common.V2.DomainModel;

namespace Evvovik.Api.Common.V2.Shell
{
    public class PatientModifiedPayload
    {
        public PatientModifiedPayload(IPatientSummary patient)
        {
            Patient = patient;
        }

        public IPatientSummary Patient { get; private set; }
    }
}
