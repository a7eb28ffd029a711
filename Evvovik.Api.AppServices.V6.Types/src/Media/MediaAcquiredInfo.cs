namespace Evvovik.Api.AppServices.V6.Types.Media
{
    using System;
    using Evvovik.Api.AppServices.V6.Types.Patient;

    /// <summary>
    /// Represents an acquired media object (rasterimage, surface mesh, movie etc) available at SiCam.
    /// It holds media identification and its summary.
    /// </summary>
    public class MediaAcquiredInfo
    {
        /// <summary>
        /// The unique identifier of the volume.
        /// </summary>
        public Guid MediaGuid { get; set; }
        
        /// <summary>
        /// The summary information of the media.
        /// </summary>
        public MediaInfo MediaSummary { get; set; }

        /// <summary>
        /// Patient the media relates to. If null, media belongs to drawer.
        /// </summary>
        public PatientInfo PatientInfo { get; set; }
    }
}
