using System;

namespace SYRAVIO.Comm
{
    /// <summary>
    /// Arguments of a comm, file, plug, connect or data packet event as the library's callback
    /// gives them. For file events Action is a FileAction and wParam the percentage sent.
    /// </summary>
    public class CommEventArgs
    {
        public CommEventArgs(byte Com, byte Action, short wParam, IntPtr pParam)
        {
            this.ComId = Com;
            this.Action = Action;
            this.wParam = wParam;
            this.Param = pParam;
        }

        public int ComId { get; private set; }
        public int Action { get; private set; }
        public short wParam { get; private set; }
        public IntPtr Param { get; private set; }

        /// <summary>
        /// Returned to the library; 0 unless a handler sets it.
        /// </summary>
        public int RetCode { get; set; }
    }
}
