/*
 * Plain data holder for one Sidexis order, with no behavior: ids, timestamps, patient, media type
 * and the people involved. The doctor and technician use the plugin's UserRoles type, and the
 * patient is an OrderPatientInfo, which adds the pregnancy data.
 */
using System;
using Evvovik.Api.AppServices.V6.Types.Order;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets;

namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Order
{
    /// <summary>
    /// A Sidexis order; state, execution and scan mode keep the V6 enums.
    /// </summary>
    public class OrderInfo
    {
        /// <summary>
        /// Id is the order's Guid. ExternalOrderId and ExternalAccessionNumber are separate fields
        /// and are not derived from it.
        /// </summary>
        public Guid Id { get; set; }
        public string RequestingStation { get; set; }
        public DateTime CreationTimeStamp { get; set; }
        public OrderPatientInfo Patient { get; set; }
        public DescriptorInfo OrderMediaType { get; set; }
        public OrderState State { get; set; }
        public long ExternalOrderId { get; set; }
        public string ExternalAccessionNumber { get; set; }
        public UserRoles.UserRoles IndicatingDoctor { get; set; }
        public UserRoles.UserRoles RadiologyTech { get; set; }
        /// <summary>
        /// This is an array that stays null when it is unset.
        /// </summary>
        public string[] AnatomicRegions { get; set; }
        public string Reason { get; set; }
        public OrderExecutionMode ExecutionMode { get; set; }
        public ScanMode ScanMode { get; set; }
    }
}
