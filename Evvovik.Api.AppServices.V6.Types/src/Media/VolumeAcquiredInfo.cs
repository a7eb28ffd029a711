namespace Evvovik.Api.AppServices.V6.Types.Media
{
    using System;
    using Evvovik.Api.AppServices.V6.Types.Patient;

    /// <summary>
    /// Represents an acquired media object (rasterimage, surface mesh, movie etc) available at SiCam.
    /// It holds media identification and its summary.
    /// </summary>
    public class VolumeAcquiredInfo
    {
        /// <summary>
        /// Gets or sets the unique identifier of the volume.
        /// </summary>
        public Guid ScanGuid { get; set; }

        /// <summary>
        /// Gets or sets the summary information of the volume.
        /// </summary>
        public MediaInfo VolumeSummary { get; set; }

        /// <summary>
        /// Patient the media relates to. If null, media belongs to drawer.
        /// </summary>
        public PatientInfo PatientInfo { get; set; }
    }
}
