/*
 * Carries the previous and the new patient summary together, read-only after construction, so a
 * receiver can compare the two.
 */
using Evvovik.Api.Common.V2.DomainModel;

namespace Evvovik.Api.Common.V2.Shell
{
    public class PatientRegisteredPayload
    {
        public PatientRegisteredPayload(IPatientSummary oldPatient, IPatientSummary newPatient)
        {
            OldPatient = oldPatient;
            NewPatient = newPatient;
        }

        public IPatientSummary OldPatient { get; private set; }

        public IPatientSummary NewPatient { get; private set; }
    }
}
