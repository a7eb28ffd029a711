/*
 * Sends terminal-event callbacks from the SuperCom native library to managed handlers, with one
 * handler slot per port. All instances share one static callback, stUserTerminalProc. It is turned
 * into a function pointer once and registered for each port through SuperCom.GetCallBackPtr. Calls
 * from native code look up the handler stored for the calling port in stEvArray and invoke it.
 * csOnTerminal serializes all access to the shared statics. stUseCount tracks live registrations
 * so the native delegate is removed only when the last one disconnects.
 */
using System;

namespace SYRAVIO.Comm
{
    public class EventOnTerminal
    {
        /// <summary>
        /// Guards stEvArray, the shared callback fields, stUseCount and each instance's
        /// m_UserEventProc.
        /// </summary>
        private static object csOnTerminal = new object();
        /// <summary>
        /// Only the first non-zero window handle passed to any constructor is kept, and every later
        /// registration uses it.
        /// </summary>
        private static IntPtr stm_wndHandle = new IntPtr(0);

        /// <summary>
        /// Held in a static field so the delegate stays reachable while native code holds the
        /// function pointer made from it.
        /// </summary>
        private static SuperCom.PTERMPROC stcbUserEventProc = null;
        private static IntPtr stintUserEventProc = new IntPtr(0);
        /// <summary>
        /// Number of instances whose ReConnectEvent has registered and not yet been undone by
        /// DisConnectEvent.
        /// </summary>
        private static int stUseCount = 0;
        /// <summary>
        /// Indexed by port id and read by stUserTerminalProc on every callback; created with 255
        /// entries by the first constructor.
        /// </summary>
        private static OnTerminalEvent[] stEvArray = null;


        public delegate void OnTerminalEvent(OnTerminalEventArgs e);

        private int m_CommId;
        /// <summary>
        /// Added handlers are combined into l and republished to this port's slot only while that
        /// slot is non-null, which ReConnectEvent arranges; before that, add and remove do nothing.
        /// </summary>
        public event OnTerminalEvent OnTerminal
        {
            add
            {
                lock (csOnTerminal)
                {
                    if (stEvArray[m_CommId] != null)
                    {
                        l += value;
                        stEvArray[m_CommId] = l;
                    }
                }
            }
            remove
            {
                lock (csOnTerminal)
                {
                    if ((stEvArray[m_CommId] != null) && (l != null))
                    {
                        l -= value;
                        stEvArray[m_CommId] = l;
                    }
                }
            }
        }

        /// <summary>
        /// This instance's combined handler; stEvArray holds the copy that callbacks actually use.
        /// </summary>
        private OnTerminalEvent l;
        private event OnTerminalEvent m_eventHandler
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                //在本类中这个方法体中的事件处理代码称为 'add handler'
                l += value;
            }
            //删除注册的事件的回调方法
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                //在本类中这个方法体中的事件处理代码称为 'remove handler'
                l -= value;
            }
        }

        /// <summary>
        /// Runs under the lock so that creating the array, capturing the handle and subscribing
        /// happen together with respect to other instances.
        /// </summary>
        public EventOnTerminal(int Com, IntPtr hWindowHandle, OnTerminalEvent eventHandler)
        {
            m_CommId = Com;
            int i;
            lock (csOnTerminal)
            {
                if (stEvArray == null)
                {
                    stEvArray = new OnTerminalEvent[255];
                    for (i = 0; i < 255; i++)
                    {
                        stEvArray[i] = null;
                    }
                }

                if (stm_wndHandle == IntPtr.Zero)
                {
                    stm_wndHandle = hWindowHandle;
                }
                Subscribe(eventHandler);
            }
        }


        //关闭事件
        ~EventOnTerminal()
        {
            UnSubscribe();
        }

        //订阅事件 提供外部订阅的事件，并对内部事件进行订阅。
        private void Subscribe(OnTerminalEvent eventHandler)
        {
            l = eventHandler;
            // Registration happens at once, but only if the port is valid at construction time.
            ReConnectEvent();
        }
        private void UnSubscribe()
        {
            DisConnectEvent();
            l = null;
        }
        /// <summary>
        /// Registers at most once per instance (m_UserEventProc stays non-zero until
        /// DisConnectEvent), yet always republishes l so a later call refreshes the slot.
        /// </summary>
        public void ReConnectEvent()
        {
            lock (csOnTerminal)
            {
                if ((l != null) && (SuperCom.ComValid(m_CommId) == 1))
                {
                    if (m_UserEventProc == IntPtr.Zero)
                    {
                        stUseCount++;
                        if (stcbUserEventProc == null)
                        {
                            stcbUserEventProc = new SuperCom.PTERMPROC(stUserTerminalProc);
                            stintUserEventProc = System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(stcbUserEventProc);
                        }
                        // 0x80 is passed as given together with the shared window handle and the
                        // single static function pointer.
                        m_UserEventProc = SuperCom.GetCallBackPtr(m_CommId, 0x80, stm_wndHandle, stintUserEventProc);
                    }
                    stEvArray[m_CommId] = l;
                }
            }
        }
        /// <summary>
        /// Drops the count without going below zero; the native delegate for 0x80 is cleared only
        /// when the count reaches zero and the port is still valid.
        /// </summary>
        public void DisConnectEvent()
        {
            lock (csOnTerminal)
            {
                if (m_UserEventProc != IntPtr.Zero)
                {
                    if (stUseCount > 0)
                    {
                        stUseCount--;
                    }
                    if ((stUseCount == 0) && (SuperCom.ComValid(m_CommId) == 1))
                    {
                        unsafe
                        {
                            SuperCom.ComDelegate(m_CommId, 0x80 + SuperCom.ExtraBitsForDelegates, (IntPtr)0, (IntPtr)0);
                        }
                    }
                    m_UserEventProc = IntPtr.Zero;
                }
            }
        }
        /// <summary>
        /// Zero means this instance currently has no registration.
        /// </summary>
        public IntPtr UserEventProc { get { lock (csOnTerminal) { return m_UserEventProc; } } }


        /// <summary>
        /// The handler is copied under the lock and invoked outside it, so a handler that
        /// subscribes or disconnects does not deadlock.
        /// </summary>
        private static int stUserTerminalProc(byte Com, byte Action, Int16 wParam, IntPtr pParam)
        {
            int retval = 0;
            OnTerminalEvent l;
            lock (csOnTerminal)
            {
                l = stEvArray[(int)Com];
            }
            if (l != null)
            {
                OnTerminalEventArgs e = new OnTerminalEventArgs(Com, Action, wParam, pParam);
                l(e);
                // A RetCode of -1 makes the callback return 0 without copying structure data back;
                // any other value is written back and returned.
                if (e.RetCode != -1)
                {
                    e.ReturnStructureDataBackToSuperCom();
                    retval = e.RetCode;
                }
            }
            return retval;
        }
        private IntPtr m_UserEventProc = IntPtr.Zero;
    }
}
