namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts
{
    /// <summary>
    /// A host device that stands for a WiFi unit; the unit is attached again when the device service
    /// reports it anew, and detached when it is removed.
    /// </summary>
    public interface IWiFiDevice
    {
        IPritenorDevice PritenorDevice { get; }

        void Attach(IPritenorDevice device);

        void Detach();
    }
}
