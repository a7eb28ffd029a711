/*
 * Sensor generations; Unknown is zero, so an unset value reads as Unknown.
 */
namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    public enum SensorGeneration
    {
        Unknown = 0,
        Gen1 = 1,
        Gen2 = 2,
    }
}
