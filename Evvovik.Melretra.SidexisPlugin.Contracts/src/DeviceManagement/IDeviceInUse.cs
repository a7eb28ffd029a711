namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement
{
    /// <summary>
    /// Represents a device that can be locked / grabbed by a client
    /// </summary>
    public interface IDeviceInUse
    {
        /// <summary>
        /// Name of the client using the device (eg: Client ClientName for AcquisitionApi)
        /// </summary>
        string ClientName { get; }
    }
}
