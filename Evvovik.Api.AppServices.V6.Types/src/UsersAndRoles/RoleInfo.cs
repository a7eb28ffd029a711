namespace Evvovik.Api.AppServices.V6.Types.UsersAndRoles
{
    /// <summary>
    /// SIDEXIS user role information.
    /// </summary>
    //// ReSharper disable once InconsistentNaming
    public enum RoleInfo
    {
        /// <summary>
        /// User is a doctor.
        /// </summary>
        Doctor,

        /// <summary>
        /// Technical assistant.
        /// </summary>
        DentalAssistant,

        /// <summary>
        /// Radiology technican.
        /// </summary>
        RadiologyTech,

        /// <summary>
        /// Unknown role.
        /// </summary>
        Unknown
    }
}
