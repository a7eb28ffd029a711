/*
 * Describes an acquired image for V1 clients. ToV1ImageInfo fills it, taking both links from its
 * route prefix, session and image id arguments, and leaves each nested object null when the
 * plugin's image lacks it.
 */
using System;

namespace PELRELIN.ModalityApi.V1.Types
{
    /// <summary>
    /// An acquired image; ImageUrl and PreviewUrl are where its media and preview can be fetched.
    /// </summary>
    public class ImageInfo
    {
        public string Id { get; set; }
        public int Width { get; set; }
        public int Height { get; set; }
        public int BitsPerPixel { get; set; }
        public int BytesPerPixel { get; set; }
        public double? PixelSizeX { get; set; }
        public double? PixelSizeY { get; set; }
        public HashInfo PixelHash { get; set; }
        public string PreviewUrl { get; set; }
        public string ImageUrl { get; set; }
        public DeviceInfo DeviceInfo { get; set; }
        public SensorInfo SensorInfo { get; set; }
        public AcquisitionInfo AcquisitionInfo { get; set; }
        public LutInfo LutInfo { get; set; }
        public ExposureInfo ExposureInfo { get; set; }
        /// <summary>
        /// Copied from the plugin image, not set at conversion time.
        /// </summary>
        public DateTime CreatedOn { get; set; }
    }
}
