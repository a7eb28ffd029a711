namespace Evvovik.Api.AppServices.V6.Types.Environment
{
    /// <summary>
    /// Holds the site information.
    /// </summary>
    public class SiteInformation
    {
        /// <summary>
        /// Gets or sets a value indicating whether the site uses FDI tooth numbering.
        /// </summary>
        public bool IsFdi { get; set; }
    }
}
