using System;
using System.Runtime.InteropServices;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// One terminal event. pParam points at the screen position, followed for a user action by
    /// wParam bytes of message. A handler changes ScrPos and sets RetCode; the dispatcher then
    /// writes ScrPos back with ReturnStructureDataBackToSuperCom.
    /// </summary>
    public class OnTerminalEventArgs
    {
        private IntPtr m_pParam;

        public OnTerminalEventArgs(byte Com, byte Action, short wParam, IntPtr pParam)
        {
            this.ComId = Com;
            this.EventCode = Action;
            this.wParam = wParam;
            m_pParam = pParam;
            if (pParam != IntPtr.Zero)
                ScrPos = (SuperCom.TSCRPOS)Marshal.PtrToStructure(pParam, typeof(SuperCom.TSCRPOS));
        }

        public int ComId { get; private set; }
        public int EventCode { get; private set; }
        public short wParam { get; private set; }
        public SuperCom.TSCRPOS ScrPos { get; set; }
        public int RetCode { get; set; }

        public byte[] Msg
        {
            get
            {
                byte[] msg = new byte[Math.Max((int)wParam, 0)];
                if (m_pParam != IntPtr.Zero)
                    Marshal.Copy(m_pParam + Marshal.SizeOf(typeof(SuperCom.TSCRPOS)), msg, 0, msg.Length);
                return msg;
            }
        }

        public void ReturnStructureDataBackToSuperCom()
        {
            if (m_pParam != IntPtr.Zero)
                Marshal.StructureToPtr(ScrPos, m_pParam, false);
        }
    }
}
