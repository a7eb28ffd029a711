namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Authentication
{
    /// <summary>
    /// What Sidexis wants the token for; it decides the permissions granted.
    /// </summary>
    public enum DeviceAuthenticationReason
    {
        Unspecified,
        Acquisition,
        DeviceSettings,
        DeviceStatus
    }
}
