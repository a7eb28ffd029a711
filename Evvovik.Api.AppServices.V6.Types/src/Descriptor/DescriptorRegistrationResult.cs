namespace Evvovik.Api.AppServices.V6.Types.Descriptor
{
    /// <summary>
    /// Carries only the logical name, which identifies the registered descriptor.
    /// </summary>
    public class DescriptorRegistrationResult
    {
        /// <summary>
        /// Stored as given, with no check.
        /// </summary>
        public DescriptorRegistrationResult(string logicalName)
        {
            LogicalName = logicalName;
        }

        /// <summary>
        /// Name of filter TRANSLATION KEY
        /// </summary>
        public string LogicalName { get; private set; }
    }
}
