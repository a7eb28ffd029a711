/*
 * Input for creating a constancy quality check under an acceptance check that it names by Guid,
 * with a nullable interval, a standard and a comment.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public class NewConstancyQualityCheckInfo
    {
        public NewConstancyQualityCheckInfo()
        {
        }

        public NewConstancyQualityCheckInfo(
            string description,
            Guid acceptanceQualityCheck,
            int? interval,
            QualityCheckStandard standard,
            string comment)
        {
            Description = description;
            AcceptanceQualityCheck = acceptanceQualityCheck;
            Interval = interval;
            Standard = standard;
            Comment = comment;
        }

        public string Description { get; set; }

        public Guid AcceptanceQualityCheck { get; set; }

        /// <summary>
        /// Nullable, so null leaves the interval unspecified; its unit is not defined here.
        /// </summary>
        public int? Interval { get; set; }

        public QualityCheckStandard Standard { get; set; }

        public string Comment { get; set; }
    }
}
