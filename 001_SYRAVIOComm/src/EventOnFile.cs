using System;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Passes the File events of one port (file transfer progress) to a handler.
    /// </summary>
    public class EventOnFile : EventOnBase
    {
        public delegate void OnFileEvent(CommEventArgs e);

        private OnFileEvent m_eventHandler;

        public EventOnFile(int Com, IntPtr hWindowHandle, OnFileEvent eventHandler)
            : base(Com, hWindowHandle, 0x02)
        {
            m_eventHandler = eventHandler;
            ReConnectEvent();
        }

        protected override bool HasHandler
        {
            get { return m_eventHandler != null; }
        }

        protected override int EventProc(byte Com, byte Action, Int16 wParam, IntPtr pParam)
        {
            CommEventArgs e = new CommEventArgs(Com, Action, wParam, pParam);
            m_eventHandler(e);
            return e.RetCode;
        }
    }
}
