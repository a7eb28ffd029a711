using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces
{
    /// <summary>
    /// Factory that creates a single image viewset for a viewset template
    /// </summary>
    public interface ISingleImageViewsetFactory
    {
        /// <summary>
        /// Gets the logical descriptor name.
        /// </summary>
        /// <value>
        /// The logical descriptor name.
        /// </value>
        string LogicalDescriptorName { get; }

        /// <summary>
        /// Determines whether the specified template is a single image viewset.
        /// </summary>
        /// <param name="template">The viewset template to check.</param>
        /// <returns>
        ///   <c>true</c> if it is a single image viewset template; otherwise, <c>false</c>.
        /// </returns>
        bool IsSingleImageViewset(ViewsetTemplate template);

        /// <summary>
        /// Creates the viewset template that is compatible to the requested locale.
        /// </summary>
        /// <param name="locale">The requested locale.</param>
        /// <returns>A viewset</returns>
        ViewsetTemplate CreateTemplate(string locale = "en-US");

        /// <summary>
        /// Create a Viewset Instance
        /// </summary>
        /// <param name="template">Viewset Template</param>
        /// <returns>A Viewset Instance, or null if not created</returns>
        ViewsetInstance CreateViewset(ViewsetTemplate template);
    }
}
