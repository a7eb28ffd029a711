/*
 * Trigger sources as integers; a default value is Internal.
 */
namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    public enum TriggerMode
    {
        Internal = 0,
        External = 1,
    }
}
