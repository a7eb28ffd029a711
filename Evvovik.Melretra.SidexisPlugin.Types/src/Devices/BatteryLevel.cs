/*
 * Coarse battery level for BatteryInfo, numbered Low 0 to High 2.
 */
namespace Evvovik.Melretra.SidexisPlugin.Types.Devices
{
    public enum BatteryLevel
    {
        Low,
        Medium,
        High
    }
}
