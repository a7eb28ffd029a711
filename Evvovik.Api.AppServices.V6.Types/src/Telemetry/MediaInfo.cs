using System;

namespace Evvovik.Api.AppServices.V6.Types.Telemetry
{
    /// <summary>
    /// Telemetry view of a stored medium. It is a different type from QualityCheck.MediaInfo even
    /// though the two share a name.
    /// </summary>
    public class MediaInfo
    {
        /// <summary>
        /// This is not the images order type. Please use V6.2 returns of image lists "OrderMedia" property if you need the order type
        /// </summary>
        public string ClassicTakeType { get; set; }
        /// <summary>
        /// Id and Guid both identify the medium. Keep them paired to the same record.
        /// </summary>
        public string Classification { get; set; }
        public DateTime CreationDate { get; set; }
        public Guid Guid { get; set; }
        public int Id { get; set; }
        public string ImageClass { get; set; }
        public bool IsXRay { get; set; }
        public string LogicalName { get; set; }
        public string MediaCategory { get; set; }
        public bool WasCreatedOnSite { get; set; }
    }
}
