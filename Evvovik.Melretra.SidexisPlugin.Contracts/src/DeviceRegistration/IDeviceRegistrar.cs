using System;
using System.Threading.Tasks;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration
{
    /// <summary>
    /// Device registration handler is handling all events regarding devices
    /// </summary>
    public interface IDeviceRegistrar
    {
        /// <summary>
        /// Registers OR updates a device on initialization of Acquisition Server.
        /// </summary>
        /// <param name="deviceState"></param>
        /// <returns></returns>
        Task RegisterOrUpdateDevice(DeviceState deviceState);

        /// <summary>
        /// Will be called when Acquisition Server is stopping
        /// </summary>
        /// <returns></returns>
        Task UnregisterDevice();

        /// <summary>
        /// Will be called when operator has pressed recover button
        /// </summary>
        /// <param name="deviceState"></param>
        /// <returns></returns>
        Task RecoverDeviceAndRegister(DeviceState deviceState);

        /// <summary>
        /// The state last published through the methods above.
        /// </summary>
        DeviceState DeviceState { get; }

        /// <summary>
        /// Raised when the device switches to the rescue state.
        /// </summary>
        event EventHandler RescueStateEntered;
    }
}
