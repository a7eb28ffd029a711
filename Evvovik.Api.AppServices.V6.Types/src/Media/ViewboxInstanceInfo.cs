namespace Evvovik.Api.AppServices.V6.Types.Media
{
    using System;

    /// <summary>
    /// Holds the viewbox information of a viewset instance.
    /// </summary>
    public class ViewboxInstanceInfo : ViewboxTemplateInfo
    {
        /// <summary>
        /// Gets or sets the image associated to the viewbox.
        /// </summary>
        public Guid? AssociatedImage { get; set; }
    }
}
