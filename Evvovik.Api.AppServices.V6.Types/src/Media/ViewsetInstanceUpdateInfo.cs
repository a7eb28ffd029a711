namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Holds the viewset instance information for viewset instance update.
    /// </summary>
    public class ViewsetInstanceUpdateInfo
    {
        /// <summary>
        /// A value indicating whether anatomic regions of swapped images should be adapted or not.
        /// When true and an image is associated to a viewbox already, the anatomic regions of this
        /// viewbox are taken from the image with that guid (if any).
        /// When false a swap is executed without changing any anatomic regions.
        /// </summary>
        public bool AdaptAnatomicRegionsOfSwappedImages { get; set; }

        /// <summary>
        /// Gets or sets viewboxes in viewset.
        /// </summary>
        public ViewboxInstanceUpdateInfo[] Viewboxes { get; set; }
    }
}
