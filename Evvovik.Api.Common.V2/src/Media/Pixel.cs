/*
 * Holds the raw bytes of one pixel together with the WPF PixelFormat that says how to read them.
 */
using System.Windows.Media;

namespace Evvovik.Api.Common.V2.Media
{
    public class Pixel
    {
        public Pixel(PixelFormat colorFormat, byte[] pixelData)
        {
            ColorFormat = colorFormat;
            PixelData = pixelData;
        }

        public PixelFormat ColorFormat { get; private set; }

        public byte[] PixelData { get; private set; }
    }
}
