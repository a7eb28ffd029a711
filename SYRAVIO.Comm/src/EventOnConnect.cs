using System;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Passes the Connect events of one port (a socket connection made or lost) to a handler.
    /// </summary>
    public class EventOnConnect : EventOnBase
    {
        public delegate void OnConnectEvent(CommEventArgs e);

        public EventOnConnect(int Com, IntPtr hWindowHandle, OnConnectEvent eventHandler)
            : base(Com, hWindowHandle, 0x08, eventHandler == null ? null : new Action<CommEventArgs>(eventHandler))
        {
        }
    }
}
