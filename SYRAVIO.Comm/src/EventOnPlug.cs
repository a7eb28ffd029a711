using System;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Passes the Plug events of one port (a port device plugged in or removed) to a handler.
    /// </summary>
    public class EventOnPlug : EventOnBase
    {
        public delegate void OnPlugEvent(CommEventArgs e);

        public EventOnPlug(int Com, IntPtr hWindowHandle, OnPlugEvent eventHandler)
            : base(Com, hWindowHandle, 0x04, eventHandler == null ? null : new Action<CommEventArgs>(eventHandler))
        {
        }
    }
}
