using System;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Passes the DataPacket events of one port (a received data packet) to a handler.
    /// </summary>
    public class EventOnDataPacket : EventOnBase
    {
        public delegate void OnDataPacketEvent(CommEventArgs e);

        public EventOnDataPacket(int Com, IntPtr hWindowHandle, OnDataPacketEvent eventHandler)
            : base(Com, hWindowHandle, 0x10, eventHandler == null ? null : new Action<CommEventArgs>(eventHandler))
        {
        }
    }
}
