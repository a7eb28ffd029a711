using System;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Passes the Comm events of one port (state changes and received data of the port) to a handler.
    /// </summary>
    public class EventOnComm : EventOnBase
    {
        public delegate void OnCommEvent(CommEventArgs e);

        public EventOnComm(int Com, IntPtr hWindowHandle, OnCommEvent eventHandler)
            : base(Com, hWindowHandle, 0x01, eventHandler == null ? null : new Action<CommEventArgs>(eventHandler))
        {
        }
    }
}
