/*
 * Groups up to six event wrappers (comm, file, plug, connect, data packet, terminal) that all
 * belong to one port. It creates them together and connects or disconnects them together. A
 * wrapper exists only if its handler was supplied and the port was valid when the object was
 * constructed. Connect and DisConnect forward to each existing wrapper in a fixed order and skip
 * the null ones.
 */
using System;

namespace SYRAVIO.Comm
{
    public class Events
    {
        /// <summary>
        /// Public and possibly null: each stays null when its handler was null or the port was
        /// invalid at construction.
        /// </summary>
        public EventOnComm m_eventOnComm;
        public EventOnFile m_eventOnFile;
        public EventOnPlug m_eventOnPlug;
        public EventOnConnect m_eventOnConnect;
        public EventOnDataPacket m_eventOnDataPacket;
        public EventOnTerminal m_eventOnTerminal;

        private int cid;
        /// <summary>
        /// Each wrapper receives the same port id and window handle; as EventOnTerminal shows, a
        /// wrapper's constructor may register with the native library immediately.
        /// </summary>
        public Events(int Com, IntPtr hWindowHandle,
            EventOnComm.OnCommEvent OnCommHandler,
            EventOnFile.OnFileEvent OnFileHandler,
            EventOnPlug.OnPlugEvent OnPlugHandler,
            EventOnConnect.OnConnectEvent OnConnectHandler,
            EventOnDataPacket.OnDataPacketEvent OnDataPacketHandler,
            EventOnTerminal.OnTerminalEvent OnTerminalHandler)
        {
            cid = Com;
            // If the port is invalid here, no wrapper is ever created, and Connect and DisConnect
            // do nothing for this object's whole life.
            if (SuperCom.ComValid(cid) == 1)
            {
                if (OnCommHandler != null)
                {
                    m_eventOnComm = new EventOnComm(cid, hWindowHandle, OnCommHandler);
                }
                if (OnFileHandler != null)
                {
                    m_eventOnFile = new EventOnFile(cid, hWindowHandle, OnFileHandler);
                }
                if (OnPlugHandler != null)
                {
                    m_eventOnPlug = new EventOnPlug(cid, hWindowHandle, OnPlugHandler);
                }
                if (OnConnectHandler != null)
                {
                    m_eventOnConnect = new EventOnConnect(cid, hWindowHandle, OnConnectHandler);
                }
                if (OnDataPacketHandler != null)
                {
                    m_eventOnDataPacket = new EventOnDataPacket(cid, hWindowHandle, OnDataPacketHandler);
                }
                if (OnTerminalHandler != null)
                {
                    m_eventOnTerminal = new EventOnTerminal(cid, hWindowHandle, OnTerminalHandler);
                }
            }
        }

        /// <summary>
        /// Calls ReConnectEvent on every existing wrapper, so events can be registered again after
        /// DisConnect or once the port becomes valid.
        /// </summary>
        public void Connect()
        {
            if (m_eventOnComm != null)
            {
                m_eventOnComm.ReConnectEvent();
            }
            if (m_eventOnFile != null)
            {
                m_eventOnFile.ReConnectEvent();
            }
            if (m_eventOnPlug != null)
            {
                m_eventOnPlug.ReConnectEvent();
            }
            if (m_eventOnConnect != null)
            {
                m_eventOnConnect.ReConnectEvent();
            }
            if (m_eventOnDataPacket != null)
            {
                m_eventOnDataPacket.ReConnectEvent();
            }
            if (m_eventOnTerminal != null)
            {
                m_eventOnTerminal.ReConnectEvent();
            }
        }

        /// <summary>
        /// Undoes registrations in the same order as Connect; the wrappers stay alive, so Connect
        /// can restore them later.
        /// </summary>
        public void DisConnect()
        {
            if (m_eventOnComm != null)
            {
                m_eventOnComm.DisConnectEvent();
            }
            if (m_eventOnFile != null)
            {
                m_eventOnFile.DisConnectEvent();
            }
            if (m_eventOnPlug != null)
            {
                m_eventOnPlug.DisConnectEvent();
            }
            if (m_eventOnConnect != null)
            {
                m_eventOnConnect.DisConnectEvent();
            }
            if (m_eventOnDataPacket != null)
            {
                m_eventOnDataPacket.DisConnectEvent();
            }
            if (m_eventOnTerminal != null)
            {
                m_eventOnTerminal.DisConnectEvent();
            }
        }
    }
}
