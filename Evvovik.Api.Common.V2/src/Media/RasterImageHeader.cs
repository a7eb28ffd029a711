/*
 * Describes a raster buffer's pixel width and height, WPF pixel format and stride, plus physical
 * pixel sizes that may be absent.
 */
using System.Windows.Media;

namespace Evvovik.Api.Common.V2.Media
{
    public class RasterImageHeader
    {
        public RasterImageHeader(int pixelWidth, int pixelHeight, PixelFormat format, int stride, double? physicalPixelSizeX, double? physicalPixelSizeY)
        {
            PixelWidth = pixelWidth;
            PixelHeight = pixelHeight;
            Format = format;
            Stride = stride;
            PhysicalPixelSizeX = physicalPixelSizeX;
            PhysicalPixelSizeY = physicalPixelSizeY;
        }

        public int PixelWidth { get; private set; }

        public int PixelHeight { get; private set; }

        public PixelFormat Format { get; private set; }

        public int Stride { get; private set; }

        /// <summary>
        /// Nullable on both axes so a header can exist without a physical size; callers must check
        /// HasValue before using either.
        /// </summary>
        public double? PhysicalPixelSizeX { get; private set; }

        public double? PhysicalPixelSizeY { get; private set; }
    }
}
