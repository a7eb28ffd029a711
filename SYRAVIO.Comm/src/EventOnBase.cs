using System;
using System.Runtime.InteropServices;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Shared part of the comm, file, plug, connect and data packet event wrappers: each
    /// registers one native callback for its event kind on its port and passes every call on to
    /// its handler. Unlike EventOnTerminal, which serves all ports with one static callback, the
    /// callback here belongs to the instance.
    /// </summary>
    public abstract class EventOnBase
    {
        private object m_Lock = new object();
        private int m_CommId;
        private IntPtr m_hWindowHandle;
        private int m_EventKind;
        // Held in a field so it is not collected while the library holds its function pointer.
        private SuperCom.PEVENTPROC m_cbEventProc;
        private IntPtr m_UserEventProc = IntPtr.Zero;
        private Action<CommEventArgs> m_eventHandler;

        protected EventOnBase(int Com, IntPtr hWindowHandle, int EventKind, Action<CommEventArgs> eventHandler)
        {
            m_CommId = Com;
            m_hWindowHandle = hWindowHandle;
            m_EventKind = EventKind;
            m_eventHandler = eventHandler;
            m_cbEventProc = new SuperCom.PEVENTPROC(EventProc);
            ReConnectEvent();
        }

        ~EventOnBase()
        {
            DisConnectEvent();
        }

        private int EventProc(byte Com, byte Action, Int16 wParam, IntPtr pParam)
        {
            CommEventArgs e = new CommEventArgs(Com, Action, wParam, pParam);
            m_eventHandler(e);
            return e.RetCode;
        }

        /// <summary>
        /// Registers the callback unless it already is; needs a handler and a valid port.
        /// </summary>
        public void ReConnectEvent()
        {
            lock (m_Lock)
            {
                if ((m_eventHandler != null) && (m_UserEventProc == IntPtr.Zero) && (SuperCom.ComValid(m_CommId) == 1))
                {
                    m_UserEventProc = SuperCom.GetCallBackPtr(m_CommId, m_EventKind, m_hWindowHandle,
                        Marshal.GetFunctionPointerForDelegate(m_cbEventProc));
                }
            }
        }

        public void DisConnectEvent()
        {
            lock (m_Lock)
            {
                if (m_UserEventProc != IntPtr.Zero)
                {
                    if (SuperCom.ComValid(m_CommId) == 1)
                        SuperCom.ComDelegate(m_CommId, m_EventKind + SuperCom.ExtraBitsForDelegates, IntPtr.Zero, IntPtr.Zero);
                    m_UserEventProc = IntPtr.Zero;
                }
            }
        }
    }
}
