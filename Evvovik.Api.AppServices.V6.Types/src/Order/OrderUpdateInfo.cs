/*
 * Carries changes to an order: the optional-parameter constructor lets callers set only the fields
 * they pass by name, and the parameterless one leaves every property at its default so it can be
 * filled through setters.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.Order
{
    public class OrderUpdateInfo
    {
        public OrderUpdateInfo()
        {
        }

        /// <summary>
        /// Parameters left out keep null or the Guid default, and AnatomicRegions and ExecutionMode
        /// are not parameters, so they stay null until set afterward.
        /// </summary>
        public OrderUpdateInfo(
            OrderPatientSnapshot patient = null, 
            string descriptorLogicalName = null, 
            string reason = null, 
            string requestingStation = null, 
            Guid indicatingDoctorId = default(Guid), 
            Guid radiologyTechId = default(Guid))
        {
            Patient = patient;
            DescriptorLogicalName = descriptorLogicalName;
            Reason = reason;
            RequestingStation = requestingStation;
            IndicatingDoctorId = indicatingDoctorId;
            RadiologyTechId = radiologyTechId;
        }

        public OrderPatientSnapshot Patient { get; set; }
        public string DescriptorLogicalName { get; set; }
        public string Reason { get; set; }
        public string RequestingStation { get; set; }
        public Guid IndicatingDoctorId { get; set; }
        public Guid RadiologyTechId { get; set; }
        public string[] AnatomicRegions { get; set; }
        public OrderExecutionMode? ExecutionMode { get; set; }
    }
}
