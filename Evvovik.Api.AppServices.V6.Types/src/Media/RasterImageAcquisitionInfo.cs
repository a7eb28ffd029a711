namespace Evvovik.Api.AppServices.V6.Types.Media
{
    using System;

    /// <summary>
    /// This class contains information about the raster image acquisition session and the acquired image.
    /// </summary>
    public class RasterImageAcquisitionInfo
    {
        /// <summary>
        /// Defaults to true, so objects built by either constructor request a notification unless
        /// the caller clears the flag.
        /// </summary>
        public bool NotifyOnImport { get; set; } = true;

        /// <summary>
        /// Initializes new instance of the class <see cref="RasterImageAcquisitionInfo"/>.
        /// </summary>
        public RasterImageAcquisitionInfo()
        {
        }

        /// <summary>
        /// Initializes new instance of the class <see cref="RasterImageAcquisitionInfo"/>.
        /// </summary>
        /// <param name="patient">Contains the guid of a patient the vorolume is attached to. When set to null during openvolumeattach, the volume
        /// is attached to the Drawer.</param>
        /// <param name="mediaStoragePathWhenNoPatientIsGiven">Contains the media's storage folder if the media is not attached to a patient (property "Patient" is NULL). </param>
        /// <param name="scanDescriptor">Description of volume scan type (is derived from workflow).</param>
        /// <param name="imageDescriptor">Contains the raster image task type (e.g. "full", "with_movie", ... ).</param>
        /// <param name="orderId"> Gets or sets the reference to the order.</param>
        /// <param name="wasTriggeredByUser">Gets or sets a value indicating whether this volume was initiated by a patient's acquisition.</param>
        /// <param name="isBillingRelevant">Gets or sets a value indicating whether this volume is billing relevant.</param>
        /// <param name="anatomicRegions">Gets or sets an array of anatomic regions. The array is created even if empty.</param>
        /// <param name="imageHeader">Block containing information about the raster image.</param>
        /// <param name="generalAcquisitionInfo">Block containing general information about the acquisition.</param>
        /// <param name="orientationMarker">Block containing the OrientationMarker information.</param>
        /// <param name="imageProcessingHints">Block containing additional image processing hints.</param>
        /// <param name="autoCorrAcquisitionInfo">The autocorrinformation information, which is not available in every installation.</param>
        /// <param name="exposureQuality">Block containing the exposure quality.</param>
        /// <param name="md5IntegrityHash"> Gets or sets an MD5 hash value computed on top of images, attached to the volume.</param>
        public RasterImageAcquisitionInfo(
            Guid? patient,
            string mediaStoragePathWhenNoPatientIsGiven,
            string scanDescriptor,
            string imageDescriptor,
            Guid? orderId,
            bool wasTriggeredByUser,
            bool isBillingRelevant,
            string[] anatomicRegions,
            ImageHeader imageHeader,
            GeneralAcquisitionInfo generalAcquisitionInfo,
            OrientationMarker orientationMarker,
            ImageProcessingHints imageProcessingHints = null,
            AutoCorrAcquisitionInfo autoCorrAcquisitionInfo = null,
            ExposureQuality exposureQuality = null,
            string md5IntegrityHash = null)
        {
            // A null patient and a Guid.Empty patient are different states. Null means the drawer,
            // and the storage path is only meant to be used in that case.
            this.Patient = patient;
            this.MediaStoragePathWhenNoPatientIsGiven = mediaStoragePathWhenNoPatientIsGiven;
            this.ScanDescriptor = scanDescriptor;
            this.ImageDescriptor = imageDescriptor;
            this.OrderId = orderId;
            this.WasTriggeredByUser = wasTriggeredByUser;
            this.IsBillingRelevant = isBillingRelevant;
            // Null becomes an empty array, so this constructor never leaves the region list null.
            // The parameterless constructor does leave it null.
            this.AnatomicRegions = anatomicRegions ?? new string[0];
            this.ImageHeader = imageHeader;
            this.OrientationMarker = orientationMarker;
            // The optional blocks below stay null when omitted; only the header, acquisition info
            // and marker are enforced by Assert.
            this.ImageProcessingHints = imageProcessingHints;
            this.GeneralAcquisitionInfo = generalAcquisitionInfo;
            this.AutoCorrAcquisitionInfo = autoCorrAcquisitionInfo;
            this.ExposureQuality = exposureQuality;
            this.Md5IntegrityHash = md5IntegrityHash;
        }

        /// <summary>
        /// Gets or sets the PatientId. If null, media belongs to drawer. Can be null.
        /// </summary>
        public Guid? Patient { get; set; }

        /// <summary>
        /// Gets or sets the media's storage folder if the media is not attached to a patient (property "Patient" is NULL).
        /// </summary>
        public string MediaStoragePathWhenNoPatientIsGiven { get; set; }

        /// <summary>
        /// Gets or sets the imagery scan descriptor. Can be null, if structurevolume originates from a decoupled scan/image taking.
        /// </summary>
        public string ScanDescriptor { get; set; }

        /// <summary>
        /// Gets or sets the raster image task type (e.g. "full", "with_movie", ..)
        /// </summary>
        public string ImageDescriptor { get; set; }

        /// <summary>
        /// Gets or sets the reference to the order. Can be Guid.Empty if media does not belong to any order.
        /// </summary>
        public Guid? OrderId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this imagery acquisition was triggered by a patient's interaction.
        /// </summary>
        public bool WasTriggeredByUser { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this media was imported.
        /// </summary>
        public bool IsImport { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this media container is relevant for billing.
        /// </summary>
        public bool IsBillingRelevant { get; set; }

        /// <summary>
        /// Gets or sets an array of anatomic regions. The array is created even if empty.
        /// </summary>
        public string[] AnatomicRegions { get; set; }

        /// <summary>
        /// Gets or sets imageheader.
        /// <see cref="ImageHeader"/>
        /// </summary>
        public ImageHeader ImageHeader { get; set; }

        /// <summary>
        /// Gets or sets general acquisition information.
        /// <see cref="GeneralAcquisitionInfo"/>
        /// </summary>
        public GeneralAcquisitionInfo GeneralAcquisitionInfo { get; set; }

        /// <summary>
        /// Gets or sets general acquisition information.
        /// <see cref="AutoCorrAcquisitionInfo"/>
        /// </summary>
        public AutoCorrAcquisitionInfo AutoCorrAcquisitionInfo { get; set; }

        /// <summary>
        /// Gets or sets the exposure quality.
        /// <see cref="ExposureQuality"/>
        /// </summary>
        public ExposureQuality ExposureQuality { get; set; }

        /// <summary>
        /// Gets or sets the orientation marker information.
        /// <see cref="OrientationMarker"/>
        /// </summary>
        public OrientationMarker OrientationMarker { get; set; }

        /// <summary>
        /// Gets or sets additional image processing hints (for 2D images only).
        /// </summary>
        public ImageProcessingHints ImageProcessingHints { get; set; }

        /// <summary>
        /// Gets or sets an MD5 hash value computed on top of images, attached to the volume (let SICAM save the hash alongside the image for integrity check).
        /// </summary>
        public string Md5IntegrityHash { get; set; }

        /// <summary>
        /// Validate Sections.
        /// </summary>
        public void Assert()
        {
            // The checks run in this fixed order and stop at the first missing block. The message
            // uses the property name from nameof, so it stays correct if a property is renamed.
            AssertNotNull(this.ImageHeader, nameof(this.ImageHeader));
            AssertNotNull(this.GeneralAcquisitionInfo, nameof(this.GeneralAcquisitionInfo));
            AssertNotNull(this.OrientationMarker, nameof(this.OrientationMarker));
        }

        /// <summary>
        /// Throws a plain Exception, so callers that catch only ArgumentException variants will not
        /// intercept these failures.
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
