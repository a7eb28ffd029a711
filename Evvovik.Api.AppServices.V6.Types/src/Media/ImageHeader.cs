namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// This class contains basic information about the rasterimage dimension and pixel format.
    /// </summary>
    public class ImageHeader
    {
        /// <summary>
        /// Gets or sets width of the image, in pixels.
        /// </summary>
        public int PixelWidth { get; set; }

        /// <summary>
        /// Gets or sets height of the image, in pixels.
        /// </summary>
        public int PixelHeight { get; set; }

        /// <summary>
        /// Gets or sets pixel format of the image.
        /// </summary>
        public PixelFormat PixelFormat { get; set; }

        /// <summary>
        /// Gets or sets pixel size of the image along the width, in mm.
        /// </summary>
        public double? PhysicalPixelSizeX { get; set; }

        /// <summary>
        /// Gets or sets pixel size of the image along the height, in mm.
        /// </summary>
        public double? PhysicalPixelSizeY { get; set; }
    }
}
