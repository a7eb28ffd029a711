/*
 * Describes an existing order as returned to callers, combining its id, creation time, state,
 * patient, media descriptor, indicating doctor, radiology technician and external order
 * references.
 */
using System;
using Evvovik.Api.AppServices.V6.Types.UsersAndRoles;

namespace Evvovik.Api.AppServices.V6.Types.Order
{
    public class OrderInfo
    {
        public Guid Id { get; set; }
        public string RequestingStation { get; set; }
        public DateTime CreationTimeStamp { get; set; }
        public OrderPatientInfo Patient { get; set; }
        /// <summary>
        /// The type is qualified with the Media namespace because only UsersAndRoles is imported
        /// here.
        /// </summary>
        public Media.DescriptorInfo OrderMediaType { get; set; }
        public OrderState State { get; set; }
        public long ExternalOrderId { get; set; }
        public string ExternalAccessionNumber { get; set; }
        public UserInfo IndicatingDoctor { get; set; }
        public UserInfo RadiologyTech { get; set; }
        public string[] AnatomicRegions { get; set; }
        public string Reason { get; set; }
        public OrderExecutionMode ExecutionMode { get; set; }
        public ScanMode ScanMode { get; set; }
    }
}
