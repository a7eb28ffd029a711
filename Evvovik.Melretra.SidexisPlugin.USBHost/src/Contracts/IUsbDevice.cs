namespace Evvovik.Melretra.SidexisPlugin.USBHost.Contracts
{
    /// <summary>
    /// Marks a USB device connection; nothing is called through it.
    /// </summary>
    public interface IUsbDevice
    {
    }
}
