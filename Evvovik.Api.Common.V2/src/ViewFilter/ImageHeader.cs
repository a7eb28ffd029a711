/*
 * Describes an image buffer for view filters: stride, width, height, pixel color format and
 * maximum gray value, stored unchecked and read-only after construction.
 */
namespace Evvovik.Api.Common.V2.ViewFilter
{
    public class ImageHeader
	{
	    public ImageHeader(int stride, int width, int height, PixelColorFormat format, int maxGrayValue)
	    {
	        Stride = stride;
	        Width = width;
	        Height = height;
	        Format = format;
	        MaxGrayValue = maxGrayValue;
	    }

        public int Stride { get; private set; }

        public int Width { get; private set; }

        public int Height { get; private set; }

        public PixelColorFormat Format { get; private set; }

        public int MaxGrayValue { get; private set; }
    }
}
