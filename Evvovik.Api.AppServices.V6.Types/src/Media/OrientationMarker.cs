namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Holds the orientation marker information.
    /// </summary>
    public class OrientationMarker
    {
        /// <summary>
        /// Gets or sets the orientation marker position (R or L)
        /// </summary>
        public string LRMark { get; set; }

        /// <summary>
        /// Gets or sets the initial orientation marker logical position.
        /// </summary>
        public Alignment2D LogicalPosition { get; set; }
    }
}
