/*
 * Carries a window message id and its two parameters as 32-bit values, read-only after
 * construction.
 */
using System;

namespace Evvovik.Api.Common.V2.RemoteControl
{
    public class RemoteControlWindowMessage
    {
        public RemoteControlWindowMessage(UInt32 msg, Int32 wparam, Int32 lparam)
        {
            Msg = msg;
            WParam = wparam;
            LParam = lparam;
        }

        public UInt32 Msg { get; private set; }

        public Int32 WParam { get; private set; }

        public Int32 LParam { get; private set; }
    }
}
