using Evvovik.Melretra.SidexisPlugin.Velocity.VelocityHost.Protocol;

namespace Evvovik.Melretra.SidexisPlugin.Velocity.Contracts
{
    /// <summary>
    /// The state byte of the device status, by the protocol's state codes of the same meaning. Their order is the
    /// order of the states: a device is initialized once its state is above Idle, and event detection takes an
    /// Enabled device to Running.
    /// </summary>
    public enum VelocityState
    {
        Disabled = Constants.STATUS_STATE_UNINITIALIZED,
        Idle = Constants.STATUS_STATE_INITIALIZING,
        Enabled = Constants.STATUS_STATE_NOT_READY,
        Running = Constants.STATUS_STATE_READY,
        ExposureError = Constants.STATUS_STATE_ERROR,
        Busy = Constants.STATUS_STATE_ACQUIRING
    }
}
