namespace Evvovik.Melretra.SidexisPlugin.Velocity.Contracts
{
    /// <summary>
    /// The upgrade status of a target (Protocol.Constants STATUS_UPGRADE_*): a finished upgrade leaves the target ready
    /// again; 0xFF is an error.
    /// </summary>
    public enum UpgradeState
    {
        Success = 0
    }
}
