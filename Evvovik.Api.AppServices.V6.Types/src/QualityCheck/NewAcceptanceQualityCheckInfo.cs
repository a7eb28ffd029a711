/*
 * Input for creating an acceptance quality check, which names its hardware set by Guid rather than
 * by object.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public class NewAcceptanceQualityCheckInfo
    {
        public NewAcceptanceQualityCheckInfo()
        {
        }

        public NewAcceptanceQualityCheckInfo(
            string description,
            Guid hardwareSet,
            QualityCheckStandard standard,
            string comment)
        {
            Description = description;
            HardwareSet = hardwareSet;
            Standard = standard;
            Comment = comment;
        }

        public string Description { get; set; }

        /// <summary>
        /// Holds the hardware set's Guid, whereas AcceptanceQualityCheckInfo.HardwareSet holds a
        /// full HardwareSetInfo.
        /// </summary>
        public Guid HardwareSet { get; set; }

        /// <summary>
        /// A full QualityCheckStandard object, not a Guid.
        /// </summary>
        public QualityCheckStandard Standard { get; set; }

        public string Comment { get; set; }
    }
}
