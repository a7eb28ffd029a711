namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts
{
    /// <summary>
    /// Simple event argument class for an ImageStatus value.
    /// </summary>
    public class StatusChangedEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="status">new <see cref="ImageStatus"/></param>
        public StatusChangedEventArgs(ImageStatus status)
        {
            // The setter is public, so a handler can overwrite the status that later handlers of
            // the same event see.
            ImageStatus = status;
        }

        /// <summary>
        /// This property gets the current <see cref="ImageStatus"/>.
        /// </summary>
        public ImageStatus ImageStatus { get; set; }
    }
}
