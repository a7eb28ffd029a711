using System;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Passes the Plug events of one port (a port device plugged in or removed) to a handler.
    /// </summary>
    public class EventOnPlug : EventOnBase
    {
        public delegate void OnPlugEvent(CommEventArgs e);

        private OnPlugEvent m_eventHandler;

        public EventOnPlug(int Com, IntPtr hWindowHandle, OnPlugEvent eventHandler)
            : base(Com, hWindowHandle, 0x04)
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
