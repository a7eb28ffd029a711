/*
 * TSComS7 drives an S7 ISO-on-TCP session over a TSCom winsock client connection. A configuration
 * string of "key=value;" pairs supplies the IP and port, which use_config turns into
 * ConnectAddress as "ip:port". Every constructor sets the type and calls init, which sets
 * ConnectTimeout and then parses the configuration. Setting S7Connect to true runs do_connect: it
 * opens the port, connects, waits for the connect job to finish, then sends the configuration and
 * opens the session. Setting it to false runs do_disconnect.
 */
using System;
using System.Windows.Forms;

namespace SYRAVIO.Comm
{
    public class TSComS7 : TSCom
    {
        // Fields



        private int m_LastError;

        private string m_sConfig = "IP=host;Port=102;";

        // ctor
        public TSComS7(int Com, IntPtr hWindowHandle)
            : base(Com, hWindowHandle)
        {
            // The window-handle base constructor takes no type, so the winsock client type is
            // assigned here, before init computes the address.
            ComType = Comm.ComType.COMTYPE_WINSOCK_CLIENT;
            init();            
        }

        public TSComS7(int Com, IntPtr hWindowHandle, string sS7Config)
            : base(Com, hWindowHandle)
        {
            // The configuration is stored before init so that use_config parses the caller's
            // string instead of the default.
            m_sConfig = sS7Config;
            ComType = Comm.ComType.COMTYPE_WINSOCK_CLIENT;
            init();
        }



        public TSComS7(int Com, Form frm)
            : base(Com, frm, Comm.ComType.COMTYPE_WINSOCK_CLIENT)
        {
            init();
        }

        public TSComS7(int Com, Form frm, string sS7Config)
            : base(Com, frm, Comm.ComType.COMTYPE_WINSOCK_CLIENT)
        {
            m_sConfig = sS7Config;
            init();
        }


        string m_sIP;
        string m_sPort;

        /////
        private void use_config()
        {
            
            m_sIP = SuperCom.GetStrVal(m_sConfig, "IP=");
            if (m_sIP.Length == 0)
                m_sIP = "host";

            m_sPort = SuperCom.GetStrVal(m_sConfig, "Port=");
            if (m_sPort.Length == 0)
                m_sPort = "102";

            ConnectAddress = m_sIP + ":" + m_sPort;
            
        }

        /////
        private void init()
        {
            ConnectTimeout = 10000;         
            use_config();
        }

        // Methods
        private bool get_connected()
        {
          return SuperCom.ToBool(SuperCom.S7ISOonTCP.RS_S7Ready(CommId));
        }

        private void do_disconnect()
        { 
         // The session is closed only when the library reports it ready, but Connect and PortOpen
         // are cleared in either case.
         if(SuperCom.S7ISOonTCP.RS_S7Ready(CommId)==1)
             SuperCom.S7ISOonTCP.RS_S7CloseSession(CommId);
         Connect = false;
         PortOpen = false;
        }

        private bool do_connect()
        {
            // If a session is already ready, it returns at once without reconnecting or resending
            // the configuration.
            if (SuperCom.S7ISOonTCP.RS_S7Ready(CommId) == 1)
                return true;

            if (!PortOpen)
                PortOpen = true;
            if(PortOpen)
            {
               Connect = true;
               // Busy-waits, yielding through ThreadDelay(0), until the connect job ends, so
               // Connected reflects its outcome.
               do
               {
                   SuperCom.ThreadDelay(0);
               } while (JobProcessing);
               if (Connected)
               {
                   // The configuration goes to the library as a zero-terminated buffer before the
                   // session opens. A failed open stores -9050 for S7LastError.
                   SuperCom.S7ISOonTCP.RS_S7GetSetConfig(CommId, SuperCom.CopyStringToZeroTerminatedBuffer(m_sConfig));
                   if (SuperCom.S7ISOonTCP.RS_S7OpenSession(CommId) == 0)
                       m_LastError = -9050;
               }                   
            }
            return get_connected();
        }



        public int S7LastError
        {
            get
            {
                // Reading clears the stored error, so a second read returns 0 until another
                // failure.
                int Temp = m_LastError;
                m_LastError = 0;
                return Temp;
            }
        }
        public bool S7Connected
        {
            get
            {
                return get_connected();
            }
        }

        public bool S7Connect
        {
            get
            {
                return get_connected();
            }
            set
            {
                if (value)
                    do_connect();
                else
                    do_disconnect();
            }
        }

        public string S7Config
        {
            get
            {
                return m_sConfig;
            }
            set
            {
                // An empty string is ignored and the previous configuration is kept. A new value
                // updates ConnectAddress but does not reconnect an open session.
                if (value.Length > 0)
                {
                    m_sConfig = value;
                    use_config();
                }  
            }
        }
    }
}
