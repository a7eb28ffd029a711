namespace Evvovik.Api.AppServices.V6.Types.Media
{
    using System;

    /// <summary>
    /// Class that holds information about a raster image to be added to a volume.
    /// </summary>
    public class RasterImageAttachInfo
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="RasterImageAttachInfo"/> class.
        /// </summary>
        public RasterImageAttachInfo()
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RasterImageAttachInfo"/> class.
        /// </summary>
        /// <param name="wasTriggeredByUser">Value indicating whether this volume was initiated by a patient's acquisition.</param>
        /// <param name="requestingStationName">The machine name of the machine that initiated the media acquisition.</param>
        /// <param name="mediaName">Name of the media.</param>
        /// <param name="creationTime">The creation time of the media.</param>
        /// <param name="imageHeader">The image header block.</param>
        /// <param name="generalAcquisitionInfo">The general acquisition information block.</param>
        /// <param name="orientationMarker">The orientation marker information.</param>
        /// <param name="autoCorrAcquisitionInfo">The autocorrinformation information, which is not available in every installation. May be null.</param>
        public RasterImageAttachInfo(
            bool wasTriggeredByUser,
            string requestingStationName,
            string mediaName,
            DateTime creationTime,
            ImageHeader imageHeader,
            GeneralAcquisitionInfo generalAcquisitionInfo,
            OrientationMarker orientationMarker,
            AutoCorrAcquisitionInfo autoCorrAcquisitionInfo = null)
        {
            // Values are stored as given; nothing is validated until Assert is called.
            this.WasTriggeredByUser = wasTriggeredByUser;
            this.RequestingStationName = requestingStationName;
            this.MediaName = mediaName;
            this.CreationTime = creationTime;
            this.ImageHeader = imageHeader;
            this.OrientationMarker = orientationMarker;
            this.GeneralAcquisitionInfo = generalAcquisitionInfo;
            // This may be null; Assert deliberately does not require it.
            this.AutoCorrAcquisitionInfo = autoCorrAcquisitionInfo;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the volume is initialized by a user.
        /// </summary>
        public bool WasTriggeredByUser { get; set; }

        /// <summary>
        /// Gets or sets machine name of the machine that initiates the volume task.
        /// </summary>
        public string RequestingStationName { get; set; }

        /// <summary>
        /// Gets or sets the media file name.
        /// </summary>
        public string MediaName { get; set; }

        /// <summary>
        /// Gets or sets the creation time of the media.
        /// </summary>
        public DateTime CreationTime { get; set; }

        /// <summary>
        /// Gets or sets the image header information.
        /// <see cref="ImageHeader"/>
        /// </summary>
        public ImageHeader ImageHeader { get; set; }

        /// <summary>
        /// Gets or sets the general acquisition information.
        /// <see cref="GeneralAcquisitionInfo"/>
        /// </summary>
        public GeneralAcquisitionInfo GeneralAcquisitionInfo { get; set; }

        /// <summary>
        /// Gets or sets the autocorrection information.
        /// <see cref="AutoCorrAcquisitionInfo"/>
        /// </summary>
        public AutoCorrAcquisitionInfo AutoCorrAcquisitionInfo { get; set; }

        /// <summary>
        /// Gets or sets the orientation marker information.
        /// <see cref="OrientationMarker"/>
        /// </summary>
        public OrientationMarker OrientationMarker { get; set; }

        /// <summary>
        /// Validate Sections.
        /// </summary>
        public void Assert()
        {
            // Checks header, acquisition info and marker in this order, so the first missing one
            // named in the message is the earliest in that order. Auto correction info is
            // optional.
            AssertNotNull(this.ImageHeader, nameof(this.ImageHeader));
            AssertNotNull(this.GeneralAcquisitionInfo, nameof(this.GeneralAcquisitionInfo));
            AssertNotNull(this.OrientationMarker, nameof(this.OrientationMarker));
        }

        /// <summary>
        /// Throws a plain Exception rather than ArgumentNullException, so callers catching specific
        /// types must catch Exception.
        /// </summary>
        private static void AssertNotNull(object value, string name)
        {
            if (value == null)
            {
                throw new Exception($"{name} must not be null.");
            }
        }
    }
}
