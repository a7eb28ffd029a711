namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement
{
    /// <summary>
    /// Describes the delegated methods for constructing an IDevice instance.
    /// </summary>
    /// <param name="id"></param>
    /// <returns></returns>
    public delegate IDevice DeviceFactory(string id);
}
