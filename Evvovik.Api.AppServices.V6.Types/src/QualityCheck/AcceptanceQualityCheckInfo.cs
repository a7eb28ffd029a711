/*
 * Models an acceptance quality check: the base check fields plus the hardware set it refers to and
 * its constancy checks as children.
 */
using System;
using System.Collections.Generic;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public sealed class AcceptanceQualityCheckInfo: QualityCheckInfo
    {
        public AcceptanceQualityCheckInfo(
            Guid guid,
            DateTime creationDate,
            string description,
            bool isDeleted,
            HardwareSetInfo hardwareSet,
            IReadOnlyCollection<ConstancyQualityCheckInfo> children, 
            IReadOnlyCollection<MediaInfo> media,
            int? interval,
            QualityCheckStandard standard,
            string comment)
            : base(guid, creationDate, description, isDeleted, media, interval, standard, comment)
        {
            HardwareSet = hardwareSet;
            Children = children;
        }

        public HardwareSetInfo HardwareSet { get; set; }

        /// <summary>
        /// Typed as IEnumerable although the constructor takes an IReadOnlyCollection, so the
        /// setter can later assign any sequence, including a lazily evaluated one.
        /// </summary>
        public IEnumerable<ConstancyQualityCheckInfo> Children { get; set; }
    }
}
