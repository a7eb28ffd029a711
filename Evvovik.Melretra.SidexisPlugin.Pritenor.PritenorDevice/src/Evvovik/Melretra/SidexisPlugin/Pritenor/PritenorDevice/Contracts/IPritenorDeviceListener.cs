/*
 * Declares a listener contract that callers start with Run and end with Stop.
 */
namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts
{
    public interface IPritenorDeviceListener
    {
        void Run();

        void Stop();
    }
}
