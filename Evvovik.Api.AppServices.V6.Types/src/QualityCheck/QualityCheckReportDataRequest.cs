/*
 * Asks for report data of the given kind for one quality check.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public class QualityCheckReportDataRequest
    {
        public Guid QualityCheckGuid { get; set; }

        public ReportDataType ReportDataType { get; set; }
    }
}
