/*
 * Shared base of acceptance and constancy quality checks, holding identity, creation date,
 * description, media, deletion flag, interval, standard and comment.
 */
using System;
using System.Collections.Generic;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{

    public abstract class QualityCheckInfo
    {
        /// <summary>
        /// Internal, so only types in this assembly can call it and derive from the class; the
        /// read-only media collection is stored into an IEnumerable property.
        /// </summary>
        internal QualityCheckInfo(Guid guid, 
            DateTime creationDate, 
            string description, 
            bool isDeleted,
            IReadOnlyCollection<MediaInfo> media,
            int? interval,
            QualityCheckStandard standard,
            string comment)
        {
            Guid = guid;
            CreationDate = creationDate;
            Description = description;
            IsDeleted = isDeleted;
            Media = media;
            Interval = interval;
            Standard = standard;
            Comment = comment;
        }

        public Guid Guid { get; set; }

        public DateTime CreationDate { get; set; }

        public string Description { get; set; }

        public IEnumerable<MediaInfo> Media { get; set; }

        public bool IsDeleted { get; set; }

        /// <summary>
        /// Nullable, so a check may have no interval.
        /// </summary>
        public int? Interval { get; set; }

        public QualityCheckStandard Standard { get; set; }

        public string Comment { get; set; }
    }
}
