namespace Evvovik.Api.Common.V2.Settings
{
    /// <summary>
    /// Where a setting is stored.
    /// </summary>
    public enum SettingsScope
    {
        User,
        Machine
    }
}
