namespace Evvovik.Api.AppServices.V6.Types.Media
{
    using System;

    /// <summary>
    /// Holds the viewbox information for viewboxinstance update.
    /// </summary>
    public class ViewboxInstanceUpdateInfo
    {
        /// <summary>
        /// Associates an image to a viewbox.
        /// When the payload Guid is Guid.Empty the image gets disassociated.
        /// When it is null, the setting is ignored.
        /// </summary>
        public Guid? AssociatedImage { get; set; }
    }
}
