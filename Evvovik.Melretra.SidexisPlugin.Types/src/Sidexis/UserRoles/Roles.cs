namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.UserRoles
{
    /// <summary>
    /// Cast by number from the V6 RoleInfo, so the order must stay the same.
    /// </summary>
    public enum Roles
    {
        Doctor,
        DentalAssistant,
        RadiologyTech,
        Unknown
    }
}
