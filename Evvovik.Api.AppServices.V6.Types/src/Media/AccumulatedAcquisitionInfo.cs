namespace Evvovik.Api.AppServices.V6.Types.Media
{
    using System;

    /// <summary>
    /// Holds accumulated acquisition information (structure offset, spatial information etc).
    /// </summary>
    public class AccumulatedAcquisitionInfo
    {
        /// <summary>
        /// Gets or sets general device information during the acquisition.
        /// </summary>
        public GeneralAcquisitionInfo GeneralAcquisitionInfo { get; set; }

        /// <summary>
        /// Gets or sets autocal acquisition related information.
        /// </summary>
        public AutoCorrAcquisitionInfo AutoCorrAcquisitionInfo { get; set; }

        /// <summary>
        /// Gets or sets orientation marker information (lr mark and logical position).
        /// </summary>
        public OrientationMarker OrientationMarker { get; set; }

        /// <summary>
        /// Gets or sets spatial information (rotationcenter, iop, origin).
        /// </summary>
        public SpatialInformation SpatialInformation { get; set; }

        /// <summary>
        /// Gets or sets simple material information (structureoffset).
        /// </summary>
        public SimpleMaterialInformation SimpleMaterialInformation { get; set; }

        /// <summary>
        /// Gets or sets array of material information (material attenuation at 50KeV and mean/sigma of structure offset).
        /// </summary>
        public MaterialInformation[] MaterialInformation { get; set; }

        /// <summary>
        /// Image Rotation. Can be null.
        /// </summary>
        public double? Rotation { get; set; }

        /// <summary>
        /// Display parameters. Can be null.
        /// </summary>
        public ImageProcessingHints ImageProcessingHints { get; set; }

        /// <summary>
        /// Readout of exposure quality (for HipaaInformation display overwrite).
        /// </summary>
        public ExposureQuality ExposureQuality { get; set; }

        /// <summary>
        /// Order Guid. Can be null.
        /// </summary>
        public Guid? OrderGuid { get; set; }
    }
}
