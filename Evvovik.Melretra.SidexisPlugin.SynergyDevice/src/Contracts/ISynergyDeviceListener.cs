/*
 * Declares a listener contract with only a parameterless Run and Stop pair.
 */
namespace Evvovik.Melretra.SidexisPlugin.SynergyDevice.Contracts
{
    public interface ISynergyDeviceListener
    {
        void Run();
        void Stop();
    }
}
