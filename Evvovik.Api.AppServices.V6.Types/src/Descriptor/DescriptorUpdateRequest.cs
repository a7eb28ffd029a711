namespace Evvovik.Api.AppServices.V6.Types.Descriptor
{
    /// <summary>
    /// Updates localizations and icon of an existing descriptor, found by LogicalName.
    /// </summary>
    public class DescriptorUpdateRequest
    {
        /// <summary>
        /// Icon defaults to null, so callers can update only the localizations.
        /// </summary>
        public DescriptorUpdateRequest(
            string logicalName,
            DescriptorLocalizationConfiguration[] descriptorLocalizations,
            byte[] icon = null)
        {
            LogicalName = logicalName;
            DescriptorLocalizations = descriptorLocalizations;
            Icon = icon;
        }

        /// <summary>
        /// Name of filter TRANSLATION KEY
        /// </summary>
        public string LogicalName { get; private set; }

        /// <summary>
        /// Localizations for filter.
        /// </summary>
        public DescriptorLocalizationConfiguration[] DescriptorLocalizations { get; private set; }

        /// <summary>
        /// A filter icon as static resource byte array. Visible in thumbnail representations of filter
        /// </summary>
        public byte[] Icon { get; private set; }
    }
}
