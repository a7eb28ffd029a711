namespace Evvovik.Melretra.SidexisPlugin.Types.Subscriptions
{
    /// <summary>
    /// Kind of a server-sent event. Heartbeat goes out as the "heartbeat" event, all others as the
    /// "message" event.
    /// </summary>
    public enum EventType
    {
        Heartbeat,
        Data,
        DeviceData,
        MessageEvent
    }
}
