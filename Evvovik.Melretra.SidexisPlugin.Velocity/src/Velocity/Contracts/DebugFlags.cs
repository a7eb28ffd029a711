using System;

namespace Evvovik.Melretra.SidexisPlugin.Velocity.Contracts
{
    /// <summary>
    /// The kinds of messages the device's debug log sends; both together make the log's default level 3.
    /// </summary>
    [Flags]
    public enum DebugFlags
    {
        FirmwareDebugMessages = 1,
        ApplicationDebugMessages = 2
    }
}
