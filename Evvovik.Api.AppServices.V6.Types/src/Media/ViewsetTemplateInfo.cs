namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Holds the viewset template information.
    /// </summary>
    public class ViewsetTemplateInfo
    {
        /// <summary>
        /// Gets or sets descriptor info of the viewsettemplate.
        /// </summary>
        public DescriptorInfo DescriptorInfo { get; set; }

        /// <summary>
        /// Gets or sets the width of the viewsettemplate layout.
        /// </summary>
        public double Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the viewsettemplate layout.
        /// </summary>
        public double Height { get; set; }

        /// <summary>
        /// Gets or sets viewboxes in viewset.
        /// </summary>
        public ViewboxTemplateInfo[] Viewboxes { get; set; }
    }
}
