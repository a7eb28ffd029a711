namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Available pixel format for images.
    /// </summary>
    public enum PixelFormat
    {
        /// <summary>
        /// The pixel format is 8 bits per pixel, indexed. The color table therefore has 256 entries.
        /// </summary>
        Gray8,

        /// <summary>
        ///  Gray 16 Bppgrays (65536 shades of gray)
        /// </summary>
        Gray16,

        /// <summary>
        /// The pixel format is 24 bits per pixel. The color information specifies 16,777,216 shades of color.
        /// </summary>
        Bgr24,

        /// <summary>
        /// Bgra 32 bpp ARGB (32-bit ARGB, Colors are composed of 8-bit blue, green, red, and alpha components (BGRA))
        /// </summary>
        Bgra32,

        /// <summary>
        /// Bgra 32 bpp XRGB (32-bit RGB, Colors are composed of 8-bit blue, green, red, and reserved components (BGRA))
        /// </summary>
        Bgr32,
    }
}
