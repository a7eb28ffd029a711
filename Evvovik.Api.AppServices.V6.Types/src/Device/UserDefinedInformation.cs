namespace Evvovik.Api.AppServices.V6.Types.Device
{
    /// <summary>
    /// Holds a custom (key,value) pair for a device information.
    /// </summary>
    public class UserDefinedInformation
    {
        /// <summary>
        /// The key.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// The value.
        /// </summary>
        public string Value { get; set; }
    }
}
