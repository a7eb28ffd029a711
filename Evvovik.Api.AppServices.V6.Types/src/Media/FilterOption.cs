namespace Evvovik.Api.AppServices.V6.Types.Media
{
    using System.Collections.Generic;

    /// <summary>
    /// This class specifies available image filter options and their display information.
    /// </summary>
    public class FilterOption
    {
        /// <summary>
        /// List of parameter names and default values. Specify null if no parameters are required for this filter.
        /// </summary>
        public List<FilterParameterBase> FilterParameters { get; set; } = new List<FilterParameterBase>();

        /// <summary>
        /// Initializes new instance of the <see cref="FilterOption"/>.
        /// </summary>
        /// <param name="filterKey">Key identifier for this filter.</param>
        public FilterOption(string filterKey)
        {
            // The key is fixed here and has a private setter, so it identifies the filter for the
            // object's whole lifetime; a null key is stored as given.
            this.FilterKey = filterKey;
        }

        /// <summary>
        /// Key identifier for this filter.
        /// </summary>
        public string FilterKey { get; private set; }

        /// <summary>
        /// Optional display text for this filter. Specify null for no display text or an empty string to use the filter key as display text.
        /// </summary>
        public string FilterDisplayText { get; set; }

        /// <summary>
        /// Optional description text for this filter. Specify null for no description.
        /// </summary>
        public string FilterDescription { get; set; }
    }
}
