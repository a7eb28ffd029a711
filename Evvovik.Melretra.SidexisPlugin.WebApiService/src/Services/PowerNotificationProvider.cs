using System;
using System.Windows.Forms;
using Evvovik.Melretra.SidexisPlugin.Contracts.PowerManagement;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers;
using log4net;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
  /// <summary>
  /// Passes the system's power broadcasts (WM_POWERBROADCAST, whose event codes PowerEvents holds) to subscribers,
  /// through a hidden top-level window. Only Windows sends them; elsewhere no event is raised.
  /// </summary>
  public class PowerNotificationProvider : IPowerNotificationProvider, IDisposable
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(PowerNotificationProvider));

    private const int WM_POWERBROADCAST = 0x0218;

    private readonly MessageWindow _window;

    public event EventHandler<PowerEventArgs> PowerEventReceived = (s, e) => { };

    public PowerNotificationProvider()
    {
      if (Environment.OSVersion.Platform == PlatformID.Win32NT)
      {
        _window = new MessageWindow(false, OnWindowMessage);
      }
    }

    public void Dispose()
    {
      _window?.Dispose();
    }

    private void OnWindowMessage(Message m)
    {
      if (m.Msg == WM_POWERBROADCAST)
      {
        var powerEvent = (PowerEvents)m.WParam.ToInt32();
        Log.Info($"Power event {powerEvent} received");
        PowerEventReceived(this, new PowerEventArgs { PowerEvent = powerEvent });
      }
    }
  }
}
