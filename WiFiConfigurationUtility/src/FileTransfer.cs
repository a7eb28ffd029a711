using System;
using System.Windows.Forms;
using SYRAVIO.Comm;

namespace WiFiConfigurationUtility
{
    /// <summary>
    /// What received data raises the port's comm event. It is declared here and not in
    /// SYRAVIO.Comm because WiFiDeviceRecovery also imports System.Windows, whose TriggerAction
    /// would make the name ambiguous there.
    /// </summary>
    public enum TriggerAction
    {
        InQueuechar = 1
    }

    /// <summary>
    /// Sends one file over a COM port with a transfer protocol of SYRAVIO.Comm (Kermit for the
    /// firmware image, ZMODEM for certificates). The transfer runs as a job of the library; each
    /// file event sets m_comStatus to the action's name ("acQUEUFIN" when all is sent) and
    /// m_transferProgress to the part sent (0 to 1), and is passed on to OnFileInfo.
    /// </summary>
    public class FileTransfer : TSCom
    {
        public delegate void FileInfoDelegate(string status, double progress);

        public string m_comStatus;
        public double m_transferProgress;
        public FileInfoDelegate OnFileInfo;

        private EventOnFile m_eventOnFile;
        private int m_EventMask;
        private TriggerAction m_TriggerAction;
        private bool m_FileTransmit;
        private string m_OutputString = string.Empty;

        /// <summary>
        /// commPort is the number of the port as in "COM5"; the library counts ports from 0.
        /// </summary>
        public FileTransfer(int commPort, Form frm)
            : base(commPort - 1, frm)
        {
            FileName = string.Empty;
            InTimeOut = 1000;
            OutTimeOut = 1000;
        }

        public int CommPort
        {
            get { return CommId + 1; }
            set { CommId = value - 1; }
        }

        /// <summary>
        /// Per-character receive and send timeouts of the transfer, in milliseconds.
        /// </summary>
        public int InTimeOut { get; set; }
        public int OutTimeOut { get; set; }

        public Protocol Protocol { get; set; }
        public string FileName { get; set; }

        public int EventMask
        {
            get { return m_EventMask; }
            set
            {
                m_EventMask = value;
                SuperCom.ComSetEventMask(CommId, value);
            }
        }

        public TriggerAction TriggerAction
        {
            get { return m_TriggerAction; }
            set
            {
                m_TriggerAction = value;
                SuperCom.ComSetTrigger(CommId, (int)value);
            }
        }

        /// <summary>
        /// Setting true starts sending FileName with Protocol on the open port; false stops the
        /// transfer job.
        /// </summary>
        public bool FileTransmit
        {
            get { return m_FileTransmit; }
            set
            {
                m_FileTransmit = value;
                if (!value)
                {
                    JobProcessing = false;
                    return;
                }
                if (m_eventOnFile == null)
                    m_eventOnFile = new EventOnFile(CommId, IntPtr.Zero, OnFileEvent);
                m_transferProgress = 0;
                SuperCom.RS_TXFile(CommId, SuperCom.CopyStringToZeroTerminatedBuffer(FileName), (int)Protocol, InTimeOut, OutTimeOut);
            }
        }

        /// <summary>
        /// Setting a string sends it over the port, such as a shell command to the unit.
        /// </summary>
        public string OutputString
        {
            get { return m_OutputString; }
            set
            {
                m_OutputString = value;
                byte[] buffer = SuperCom.StringToByteArray(value);
                SuperCom.WriteBuffer(CommId, buffer, 0, OutTimeOut, buffer.Length);
            }
        }

        /// <summary>
        /// Line settings as "baud,parity,data bits,stop bits", e.g. "57600,N,8,1".
        /// </summary>
        public string Settings
        {
            get { return string.Format("{0},{1},{2},{3}", BaudRate, (char)Parity, DataBits, (int)StopBits); }
            set
            {
                string[] parts = value.Split(',');
                BaudRate = Int32.Parse(parts[0]);
                Parity = (Parity)(byte)Char.ToUpperInvariant(parts[1][0]);
                DataBits = Byte.Parse(parts[2]);
                StopBits = (StopBits)Byte.Parse(parts[3]);
            }
        }

        private void OnFileEvent(CommEventArgs e)
        {
            m_comStatus = ((FileAction)e.Action).ToString();
            m_transferProgress = e.wParam / 100.0;
            FileInfoDelegate onFileInfo = OnFileInfo;
            if (onFileInfo != null)
                onFileInfo(m_comStatus, m_transferProgress);
        }
    }
}
