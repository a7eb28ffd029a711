namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Holds acquisition information (structure offset, spatial information etc).
    /// </summary>
    public class DisplayInfo
    {
        /// <summary>
        /// Associated image initial rotation value in degree. Can be null.
        /// </summary>
        public double? Rotation { get; set; }

        /// <summary>
        /// Image processing parameters associated with synthetic rotation.
        /// </summary>
        public ImageProcessingHints ImageProcessingHints { get; set; }

        /// <summary>
        /// Readout of exposure quality (for HipaaInformation display overwrite).
        /// </summary>
        public ExposureQuality ExposureQuality { get; set; }
    }
}
