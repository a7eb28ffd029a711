namespace Evvovik.Api.AppServices.V6.Types.Descriptor
{
    /// <summary>
    /// Immutable request to register a descriptor; every value is fixed at construction and none is
    /// validated here.
    /// </summary>
    public class DescriptorRegistrationRequest
    {
        /// <summary>
        /// ClassicTakeType and AnatomicRegions are plain strings here, not the ClassicTakeType
        /// enum, so a caller passing an enum value must convert it to the matching text itself.
        /// </summary>
        public DescriptorRegistrationRequest(
            string logicalName,
            RegistrationMediaClassification registrationMediaClassification,
            string classicTakeType,
            string anatomicRegions,
            DescriptorLocalizationConfiguration[] descriptorLocalizations,
            byte[] icon)
        {
            // LogicalName is the key echoed back in DescriptorRegistrationResult, so it should be
            // one of the dotted names in DescriptorLogicalNames or follow the same pattern.
            LogicalName = logicalName;
            RegistrationMediaClassification = registrationMediaClassification;
            ClassicTakeType = classicTakeType;
            AnatomicRegions = anatomicRegions;
            DescriptorLocalizations = descriptorLocalizations;
            Icon = icon;
        }

        /// <summary>
        /// Name of filter TRANSLATION KEY
        /// </summary>
        public string LogicalName { get; private set; }

        /// <summary>
        /// Generic classification of media, you can configure how media will be presented in the DentalChartApp user interface.
        /// </summary>
        public RegistrationMediaClassification RegistrationMediaClassification { get; private set; }

        /// <summary>
        /// Take Types are used to sort the media between different folders in the media tree, please refer to the official API documentation.
        /// Be sure to know the difference between ClassicTakeType and vTaketype. It is not guaranteed, that TakeType and vTakeType are identical in the source code,
        /// but as ClassicTakeType they are identical. TakeTypes will be used for internal filtering in the media tools like "current session" button.
        /// </summary>
        public string ClassicTakeType { get; private set; }

        /// <summary>
        /// All regions this filter should be active.
        /// </summary>
        public string AnatomicRegions { get; private set; }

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
