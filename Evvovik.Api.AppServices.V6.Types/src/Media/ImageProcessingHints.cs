namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Holds image processing parameters for a 2d image volume.
    /// </summary>
    public class ImageProcessingHints
    {
        /// <summary>
        /// Brightness value associated with synthetic rotation parameter.
        /// </summary>
        public double? Brightness { get; set; }

        /// <summary>
        /// Contrast value associated with synthetic rotation parameter.
        /// </summary>
        public double? Contrast { get; set; }

        /// <summary>
        /// Collection of enhancement filters applied to the associated image. Can be null.
        /// </summary>
        public FilterInfo[] FilterInfos { get; set; }

        /// <summary>
        /// Initializes new instance of the <see cref="ImageProcessingHints"/> class.
        /// </summary>
        public ImageProcessingHints()
        {
            // Starts with an empty array rather than null, so readers can enumerate without a null
            // check. A caller may still assign null afterwards.
            this.FilterInfos = new FilterInfo[0];
        }
    }
}
