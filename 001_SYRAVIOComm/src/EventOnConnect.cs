using System;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Passes the Connect events of one port (a socket connection made or lost) to a handler.
    /// </summary>
    public class EventOnConnect : EventOnBase
    {
        public delegate void OnConnectEvent(CommEventArgs e);

        private OnConnectEvent m_eventHandler;

        public EventOnConnect(int Com, IntPtr hWindowHandle, OnConnectEvent eventHandler)
            : base(Com, hWindowHandle, 0x08)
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
