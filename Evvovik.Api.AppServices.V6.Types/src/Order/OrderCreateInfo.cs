/*
 * Input for creating an order; ExecutionMode is nullable, so it may be left unspecified.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.Order
{
    public class OrderCreateInfo
    {
        public Guid PatientId { get; set; }
        public string DescriptorLogicalName { get; set; }
        public OrderExecutionMode? ExecutionMode { get; set; }
    }
}
