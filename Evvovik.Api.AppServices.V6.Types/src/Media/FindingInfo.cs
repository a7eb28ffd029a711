namespace Evvovik.Api.AppServices.V6.Types.Media
{
    using System;

    /// <summary>
    /// This class provides information about a media finding.
    /// </summary>
    public class FindingInfo
    {
        /// <summary>
        /// Gets or sets the finding title.
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the finding description.
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// Gets or sets an array of anatomic regions.
        /// </summary>
        public string[] AnatomicRegions { get; set; }

        /// <summary>
        /// Gets time stamp information.
        /// </summary>
        public DateTime CreationTimeStamp { get; set; }
    }
}
