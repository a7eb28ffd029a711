namespace Evvovik.Melretra.SidexisPlugin.Velocity.Contracts
{
    /// <summary>
    /// The state byte of the device status. Numbered in the order of the states: a device is initialized once its state
    /// is above Idle, and event detection takes an Enabled device to Running.
    /// </summary>
    public enum VelocityState
    {
        Disabled = 0,
        Idle = 1,
        Enabled = 2,
        Running = 3,
        ExposureError = 4,
        Busy = 5
    }
}
