namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Holds the viewsetinstance information.
    /// </summary>
    public class ViewsetInstanceInfo
    {
        /// <summary>
        /// Gets or sets descriptor info of the viewsetinstance.
        /// </summary>
        public DescriptorInfo DescriptorInfo { get; set; }

        /// <summary>
        /// Gets or sets the width of the viewsetinstance layout.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the viewsetinstance layout.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets viewboxes in viewset.
        /// </summary>
        public ViewboxInstanceInfo[] Viewboxes { get; set; }
    }
}
