/*
 * Pairs a patients array with a separate integer OverallCount.
 */
namespace Evvovik.Api.AppServices.V6.Types.Patient
{
    public class PatientList
    {
        public int OverallCount { set; get; }
        public PatientInfo[] Patients { set; get; }
    }
}
