using System;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Passes the File events of one port (file transfer progress) to a handler.
    /// </summary>
    public class EventOnFile : EventOnBase
    {
        public delegate void OnFileEvent(CommEventArgs e);

        public EventOnFile(int Com, IntPtr hWindowHandle, OnFileEvent eventHandler)
            : base(Com, hWindowHandle, 0x02, eventHandler == null ? null : new Action<CommEventArgs>(eventHandler))
        {
        }
    }
}
