/*
 * Models a constancy quality check: the base check fields plus a Parent reference to an acceptance
 * check.
 */
using System;
using System.Collections.Generic;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public sealed class ConstancyQualityCheckInfo : QualityCheckInfo
    {
        public ConstancyQualityCheckInfo(
            Guid guid,
            DateTime creationDate,
            string description,
            bool isDeleted,
            AcceptanceQualityCheckInfo parent,
            IReadOnlyCollection<MediaInfo> media,
            int? interval,
            QualityCheckStandard standard,
            string comment)
            : base(guid, creationDate, description, isDeleted, media, interval, standard, comment)
        {
            Parent = parent;
        }

        /// <summary>
        /// If the parent's Children also contains this object, the two reference each other and
        /// form a cycle, which any code walking the graph must handle.
        /// </summary>
        public AcceptanceQualityCheckInfo Parent { get; set; }
    }
}
