using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Patient;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Order
{
    /// <summary>
    /// The patient of an order, with the pregnancy details that only orders carry.
    /// </summary>
    public class OrderPatientInfo : PatientInfo
    {
        public bool IsPatientPregnant { get; set; }
        public int WeekOfPregnancy { get; set; }
    }
}
