/*
 * Flattens a quality check and its context into one object: instead of nested device and hardware
 * set objects, it stores their Guids and selected names, and it keeps media as Guids only.
 */
using System;
using System.Collections.Generic;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public sealed class QualityCheckSummary
    {
        /// <summary>
        /// Takes fifteen positional values; deviceGuid and hardwareSetGuid share a type, as do the
        /// name, location and comment strings, so the compiler cannot catch swapped arguments.
        /// </summary>
        public QualityCheckSummary(Guid guid,
            DateTime creationDate,
            string description,
            IEnumerable<Guid> mediaGuids,
            bool isDeleted,
            int? interval,
            QualityCheckStandard standard,
            Guid? acceptanceTestGuid,
            Guid deviceGuid,
            Guid hardwareSetGuid,
            string hardwareSetName,
            string deviceLocation,
            string deviceName,
            string comment,
            int? hardwareSetType)
        {
            Guid = guid;
            CreationDate = creationDate;
            Description = description;
            MediaGuids = mediaGuids;
            IsDeleted = isDeleted;
            Interval = interval;
            Standard = standard;
            AcceptanceTestGuid = acceptanceTestGuid;
            DeviceGuid = deviceGuid;
            HardwareSetGuid = hardwareSetGuid;
            HardwareSetName = hardwareSetName;
            DeviceLocation = deviceLocation;
            DeviceName = deviceName;
            Comment = comment;
            HardwareSetType = hardwareSetType;
        }

        public Guid Guid { get; set; }

        public DateTime CreationDate { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Holds only media Guids, not MediaInfo objects.
        /// </summary>
        public IEnumerable<Guid> MediaGuids { get; set; }

        public bool IsDeleted { get; set; }

        public int? Interval { get; set; }

        public QualityCheckStandard Standard { get; set; }

        /// <summary>
        /// Nullable, unlike DeviceGuid and HardwareSetGuid, so a summary may carry no acceptance
        /// test Guid.
        /// </summary>
        public Guid? AcceptanceTestGuid { get; set; }

        public Guid DeviceGuid { get; set; }

        public Guid HardwareSetGuid { get; set; }

        public string HardwareSetName { get; set; }

        public string DeviceLocation { get; set; }

        public string DeviceName { get; set; }

        public string Comment { get; set; }

        /// <summary>
        /// The same nullable type code as HardwareSetInfo.HardwareSetType.
        /// </summary>
        public int? HardwareSetType { get; set; }
    }
}
