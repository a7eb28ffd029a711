using System;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Passes the DataPacket events of one port (a received data packet) to a handler.
    /// </summary>
    public class EventOnDataPacket : EventOnBase
    {
        public delegate void OnDataPacketEvent(CommEventArgs e);

        private OnDataPacketEvent m_eventHandler;

        public EventOnDataPacket(int Com, IntPtr hWindowHandle, OnDataPacketEvent eventHandler)
            : base(Com, hWindowHandle, 0x10)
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
