using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows.Forms;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers
{
  /// <summary>
  /// A hidden window with a message loop on a thread of its own, for the Windows messages a service receives only
  /// through a window: device-change notifications (a message-only window will do) and power broadcasts (which go
  /// to top-level windows only). Windows only.
  /// </summary>
  internal sealed class MessageWindow : NativeWindow, IDisposable
  {
    private const int WM_CLOSE = 0x0010;
    private static readonly IntPtr HWND_MESSAGE = new IntPtr(-3);

    private readonly Action<Message> _onMessage;

    public MessageWindow(bool messageOnly, Action<Message> onMessage)
    {
      _onMessage = onMessage;
      var created = new ManualResetEventSlim();
      var thread = new Thread(() =>
      {
        CreateHandle(new CreateParams { Parent = messageOnly ? HWND_MESSAGE : IntPtr.Zero });
        created.Set();
        Application.Run();
      }) { IsBackground = true, Name = "MessageWindow" };
      thread.SetApartmentState(ApartmentState.STA);
      thread.Start();
      created.Wait();
    }

    protected override void WndProc(ref Message m)
    {
      if (m.Msg == WM_CLOSE)
      {
        DestroyHandle();
        Application.ExitThread();
        return;
      }
      _onMessage(m);
      base.WndProc(ref m);
    }

    /// <summary>
    /// Closes the window and ends its message loop.
    /// </summary>
    public void Dispose()
    {
      PostMessage(Handle, WM_CLOSE, IntPtr.Zero, IntPtr.Zero);
    }

    [DllImport("user32.dll")]
    private static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
  }
}
