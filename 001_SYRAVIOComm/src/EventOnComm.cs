using System;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Passes the Comm events of one port (state changes and received data of the port) to a handler.
    /// </summary>
    public class EventOnComm : EventOnBase
    {
        public delegate void OnCommEvent(CommEventArgs e);

        private OnCommEvent m_eventHandler;

        public EventOnComm(int Com, IntPtr hWindowHandle, OnCommEvent eventHandler)
            : base(Com, hWindowHandle, 0x01)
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
