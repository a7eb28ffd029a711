/*
 * Holds filter, paging and sort criteria for listing quality checks; the nullable filters may be
 * left null.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck.Query
{
    public sealed class QualityCheckQuery
    {
        public Guid? DeviceGuid { get; set; }

        public Guid? HardwareSetGuid { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public int? Interval { get; set; }

        /// <summary>
        /// PageSize and PageOffset are nullable ints with no range checks here.
        /// </summary>
        public int? PageSize { get; set; }

        public int? PageOffset { get; set; }

        public SortDescription SortDescription { get; set; }

        public Guid? StandardGuid { get; set; }

        public QualityCheckType? QualityCheckType { get; set; }

        /// <summary>
        /// Not nullable, so it defaults to false when not set.
        /// </summary>
        public bool IncludeDeleted { get; set; }
    }

    /// <summary>
    /// Pairs the field to sort by with a sort direction; QualityCheckQuery holds it as
    /// SortDescription.
    /// </summary>
    public sealed class SortDescription
    {
        public SortByField SortByField { get; set; }

        public SortDirection SortDirection { get; set; }
    }
}
