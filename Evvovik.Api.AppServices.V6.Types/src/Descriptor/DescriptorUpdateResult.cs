namespace Evvovik.Api.AppServices.V6.Types.Descriptor
{
    /// <summary>
    /// Returns the logical name of the updated descriptor.
    /// </summary>
    public class DescriptorUpdateResult
    {
        /// <summary>
        /// Stored as given, with no check.
        /// </summary>
        public DescriptorUpdateResult(string logicalName)
        {
            LogicalName = logicalName;
        }

        /// <summary>
        /// Name of filter TRANSLATION KEY
        /// </summary>
        public string LogicalName { get; private set; }
    }
}
