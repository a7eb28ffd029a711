using System;
using System.Windows.Forms;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// One port of the communication library: a serial line or, by ComType, a socket. Line
    /// settings made while the port is closed are kept and applied when it opens; while it is
    /// open they go to the library at once.
    /// </summary>
    public class TSCom
    {
        private int m_Com;
        private IntPtr m_hWindowHandle;
        private ComType m_ComType = ComType.COMTYPE_RS232;
        private int m_BaudRate = 9600;
        private byte m_DataBits = 8;
        private StopBits m_StopBits = StopBits.One;
        private Parity m_Parity = Parity.None;
        private Handshaking m_Handshaking = Handshaking.None;
        private int m_RThreshold;
        private bool m_Break;
        private bool m_Connect;
        private string m_ConnectAddress = "";
        private int m_ConnectTimeout;

        /// <summary>
        /// Com is the zero-based port index ("COM1" is 0).
        /// </summary>
        public TSCom(int Com, IntPtr hWindowHandle)
        {
            m_Com = Com;
            m_hWindowHandle = hWindowHandle;
        }

        public TSCom(int Com, Form frm)
            : this(Com, frm == null ? IntPtr.Zero : frm.Handle)
        {
        }

        public TSCom(int Com, Form frm, ComType comType)
            : this(Com, frm)
        {
            m_ComType = comType;
        }

        public int CommId
        {
            get { return m_Com; }
            protected set { m_Com = value; }
        }

        /// <summary>
        /// Takes effect at the next open.
        /// </summary>
        public ComType ComType
        {
            get { return m_ComType; }
            set { m_ComType = value; }
        }

        public bool PortOpen
        {
            get { return SuperCom.ComValid(m_Com) == 1; }
            set
            {
                if (value == PortOpen)
                    return;
                if (!value)
                {
                    SuperCom.ComReset(m_Com);
                    return;
                }
                if (SuperCom.ComInit(m_Com, (int)m_ComType, m_hWindowHandle) == 1)
                {
                    SetState();
                    SuperCom.ComSetRThreshold(m_Com, m_RThreshold);
                }
            }
        }

        private void SetState()
        {
            if (PortOpen && (m_ComType == ComType.COMTYPE_RS232 || m_ComType == ComType.COMTYPE_RS485))
                SuperCom.ComSetState(m_Com, m_BaudRate, m_DataBits, (byte)m_StopBits, (byte)m_Parity, (int)m_Handshaking);
        }

        public int BaudRate
        {
            get { return m_BaudRate; }
            set { m_BaudRate = value; SetState(); }
        }

        public byte DataBits
        {
            get { return m_DataBits; }
            set { m_DataBits = value; SetState(); }
        }

        public StopBits StopBits
        {
            get { return m_StopBits; }
            set { m_StopBits = value; SetState(); }
        }

        public Parity Parity
        {
            get { return m_Parity; }
            set { m_Parity = value; SetState(); }
        }

        public Handshaking Handshaking
        {
            get { return m_Handshaking; }
            set { m_Handshaking = value; SetState(); }
        }

        /// <summary>
        /// Bytes waiting in the receive buffer; setting 0 discards them.
        /// </summary>
        public int InBufferCount
        {
            get { return SuperCom.ComBufCount(m_Com, SuperCom.RS_RXD); }
            set
            {
                if (value == 0)
                    SuperCom.ComBufClear(m_Com, SuperCom.RS_RXD);
            }
        }

        /// <summary>
        /// Bytes waiting in the transmit buffer; setting 0 discards them.
        /// </summary>
        public int OutBufferCount
        {
            get { return SuperCom.ComBufCount(m_Com, SuperCom.RS_TXD); }
            set
            {
                if (value == 0)
                    SuperCom.ComBufClear(m_Com, SuperCom.RS_TXD);
            }
        }

        public bool Break
        {
            get { return m_Break; }
            set
            {
                m_Break = value;
                SuperCom.ComSetBreak(m_Com, value ? 1 : 0);
            }
        }

        public bool CDHolding
        {
            get { return SuperCom.ToBool(SuperCom.ComStateDCD(m_Com)); }
        }

        public bool DSRHolding
        {
            get { return SuperCom.ToBool(SuperCom.ComStateDSR(m_Com)); }
        }

        /// <summary>
        /// Number of received bytes that raises a comm event.
        /// </summary>
        public int RThreshold
        {
            get { return m_RThreshold; }
            set
            {
                m_RThreshold = value;
                if (PortOpen)
                    SuperCom.ComSetRThreshold(m_Com, value);
            }
        }

        /// <summary>
        /// "host:port" of the socket types.
        /// </summary>
        public string ConnectAddress
        {
            get { return m_ConnectAddress; }
            set { m_ConnectAddress = value; }
        }

        /// <summary>
        /// Milliseconds a connect may take.
        /// </summary>
        public int ConnectTimeout
        {
            get { return m_ConnectTimeout; }
            set { m_ConnectTimeout = value; }
        }

        /// <summary>
        /// Setting true starts a connect to ConnectAddress as a job (JobProcessing stays true
        /// until it ends, then Connected tells the outcome); false disconnects.
        /// </summary>
        public bool Connect
        {
            get { return m_Connect; }
            set
            {
                m_Connect = value;
                if (value)
                    SuperCom.ComConnect(m_Com, SuperCom.CopyStringToZeroTerminatedBuffer(m_ConnectAddress), m_ConnectTimeout, (int)ConnectMode.NonBlocking);
                else
                    SuperCom.ComDisconnect(m_Com);
            }
        }

        public bool Connected
        {
            get { return SuperCom.ToBool(SuperCom.ComConnected(m_Com)); }
        }

        /// <summary>
        /// True while a connect or file transfer job runs; setting false aborts it.
        /// </summary>
        public bool JobProcessing
        {
            get { return SuperCom.ToBool(SuperCom.ComJobProcessing(m_Com)); }
            set
            {
                if (!value)
                    SuperCom.ComJobAbort(m_Com);
            }
        }
    }
}
