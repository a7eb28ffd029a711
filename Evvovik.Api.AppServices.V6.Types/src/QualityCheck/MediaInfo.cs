/*
 * Names one media item attached to a quality check by Guid, name and creation time.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public sealed class MediaInfo
    {
        public Guid MediaGuid { get; set; }

        public string Name { get; set; }

        public DateTime CreationTimeStamp { get; set; }
    }
}
