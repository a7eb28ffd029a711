namespace Evvovik.Api.Common.V2.UiControls
{
    /// <summary>
    /// Represents an item in the SIDEXIS 4 Toolbar
    /// </summary>
    public class AccordionItem
    {
        /// <summary>
        /// Gets or sets the group header
        /// </summary>
        public string Heading { get; set; }

        /// <summary>
        /// Content placed into the group
        /// </summary>
        public object Content { get; set; }
    }
}
