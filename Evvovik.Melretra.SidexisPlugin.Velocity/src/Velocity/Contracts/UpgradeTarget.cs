namespace Evvovik.Melretra.SidexisPlugin.Velocity.Contracts
{
    /// <summary>
    /// The upgrade targets (Protocol.Constants PARAM_UPGRADE_TARGET_*); the device reports each target it supports as
    /// bit 1 &lt;&lt; target (CYPRESS_UPGRADE_SUPPORTED for Fx3).
    /// </summary>
    public enum UpgradeTarget
    {
        SensorOperational = 0,
        SensorUpgrade = 1,
        Fpga = 2,
        Fx3 = 3
    }
}
