namespace Evvovik.Melretra.SidexisPlugin.Velocity.Contracts
{
    /// <summary>
    /// The LED codes sent with SET_LED_CONTROL (Protocol.Constants LED_*): off when the interface is let go, host not
    /// configured, host configured, and ready to acquire.
    /// </summary>
    public enum UsbLedStatus
    {
        OffState = 0,
        OffInternal = 3,
        OffSoftwareControlled = 4,
        OnSoftwareControlled = 5
    }
}
