namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Wraps raw JSON text as a string.
    /// </summary>
    public class DynamicJsonInformation
    {
        /// <summary>
        /// The content of the JSON file in the case of object query.
        /// </summary>
        public string Json { get; set; }
    }
}
