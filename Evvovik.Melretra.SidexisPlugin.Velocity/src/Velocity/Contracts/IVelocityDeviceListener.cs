namespace Evvovik.Melretra.SidexisPlugin.Velocity.Contracts
{
    /// <summary>
    /// Finds the Velocity devices that are plugged in and follows them being plugged and unplugged.
    /// </summary>
    public interface IVelocityDeviceListener
    {
        /// <summary>
        /// Starts or stops following device arrivals and removals; returns whether it is listening afterwards.
        /// </summary>
        bool EnableListener(bool bEnable);

        /// <summary>
        /// Adds the devices that are plugged in now.
        /// </summary>
        void AddConnectedDevices();
    }
}
