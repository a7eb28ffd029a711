namespace Evvovik.Api.AppServices.V6.Types.Configuration
{
    /// <summary>
    /// Tooth numbering scheme; Fdi is value 0 and so the default.
    /// </summary>
    public enum DentalChart
    {
        /// <summary>
        /// FDI enumeration of teeth
        /// </summary>
        Fdi,

        /// <summary>
        /// ADA enumeration of teeth
        /// </summary>
        Ada,
    }
}
