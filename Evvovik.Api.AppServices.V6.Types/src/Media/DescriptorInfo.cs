namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Class that holds media descriptor information.
    /// </summary>
    public class DescriptorInfo
    {
        /// <summary>
        /// Gets or sets media logical name, as in "arch_ret".
        /// </summary>
        public string LogicalName { get; set; }

        /// <summary>
        /// Gets or sets media classic taketype.
        /// </summary>
        public string ClassicTakeType { get; set; }

        /// <summary>
        /// Gets or sets media short name.
        /// </summary>
        public string ShortName { get; set; }

        /// <summary>
        /// Gets or sets media default verbose name.
        /// </summary>
        public string VerboseName { get; set; }
    }
}
