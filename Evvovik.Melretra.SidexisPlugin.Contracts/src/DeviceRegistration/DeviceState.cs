namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration
{
    /// <summary>
    /// Defines device state to publish for static registration
    /// </summary>
    public enum DeviceState
    {
        /// <summary>
        /// Ready to use
        /// </summary>
        available,
        /// <summary>
        /// Device in error state waiting to be recovered
        /// </summary>
        error,
        /// <summary>
        /// Processing a task, blocking all requests
        /// </summary>
        inProgress,
        /// <summary>
        /// Device in maintenance state
        /// </summary>
        rescue,
        /// <summary>
        /// not ready (not initialized)
        /// </summary>
        unavailable
    }
}
