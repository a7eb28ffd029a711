namespace Evvovik.Api.AppServices.V6.Types.Media
{
    using System;

    /// <summary>
    /// Holds the viewset instance information for viewset instance creation.
    /// </summary>
    public class ViewsetInstanceCreationInfo
    {
        /// <summary>
        /// Gets or sets patient ID.
        /// </summary>
        public Guid PatientId { get; set; }

        /// <summary>
        /// Gets or sets order ID.
        /// </summary>
        public Guid OrderId { get; set; }

        /// <summary>
        /// Gets or sets the viewset descriptor's logicalname.
        /// </summary>
        public string DescriptorLogicalName { get; set; }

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
