/*
 * Feeds two notification sources into one filter: window messages parsed in OnWindowMessage, or
 * DeviceInterfaceBroadcasts handlers, both end in OnDeviceArrived or OnDeviceRemoved, which raise
 * events only when IsRegisteredDevice accepts the class and path. RegisterDeviceNotification tears
 * down any earlier setup first, so calling it again replaces the filter.
 * UnregisterDeviceNotification and Dispose release both sources.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using DeviceBroadcasts;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceNotification;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers;
using log4net;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
  /// <summary>
  /// Raises DeviceAdded and DeviceRemoved with the device path when a device of the registered interface class, whose
  /// path holds the registered hardware id, arrives or is removed. On Windows it registers a message-only window for
  /// the class's WM_DEVICECHANGE messages; elsewhere the system sends none, and it listens to the device-interface
  /// broadcasts of the simulated devices. Each instance holds one registration, so every listener gets its own.
  /// </summary>
  public class DeviceNotificationProvider : IDeviceNotificationProvider, IDisposable
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(DeviceNotificationProvider));

    private const int WM_DEVICECHANGE = 0x0219;
    /// <summary>
    /// WParam codes of WM_DEVICECHANGE that are acted on; any other code, such as a removal query,
    /// is ignored.
    /// </summary>
    private const int DBT_DEVICEARRIVAL = 0x8000;
    private const int DBT_DEVICEREMOVECOMPLETE = 0x8004;
    private const int DBT_DEVTYP_DEVICEINTERFACE = 5;
    private const int DEVICE_NOTIFY_WINDOW_HANDLE = 0;
    // DEV_BROADCAST_DEVICEINTERFACE: size, device type, reserved, class guid, then the device path.
    private const int DeviceInterfaceNameOffset = 28;

    private Guid _interfaceClassGuid;
    /// <summary>
    /// Matched case-insensitively as a substring of the path; an empty id, also used for null,
    /// matches every path of the class.
    /// </summary>
    private string _hardwareId;
    private MessageWindow _window;
    private IntPtr _notificationHandle;

    /// <summary>
    /// Starting with an empty handler lets the raise sites call the event without a null check.
    /// </summary>
    public event EventHandler<DeviceEventArgs> DeviceAdded = (s, e) => { };
    public event EventHandler<DeviceEventArgs> DeviceRemoved = (s, e) => { };

    public bool IsRegistered { get; private set; }

    public bool RegisterDeviceNotification(Guid interfaceClassGuid, string hardwareId)
    {
      // Without this, a second call would leak the earlier window and handle and subscribe the
      // broadcast handlers twice.
      UnregisterDeviceNotification();
      _interfaceClassGuid = interfaceClassGuid;
      _hardwareId = hardwareId ?? string.Empty;

      if (Environment.OSVersion.Platform == PlatformID.Win32NT)
      {
        _window = new MessageWindow(true, OnWindowMessage);
        // The filter asks only for interface notifications of this class; Size is the managed
        // layout size, including the one-char Name field.
        var filter = new DevBroadcastDeviceInterface
        {
          Size = Marshal.SizeOf(typeof(DevBroadcastDeviceInterface)),
          DeviceType = DBT_DEVTYP_DEVICEINTERFACE,
          ClassGuid = interfaceClassGuid
        };
        // The flag tells the system that the recipient is a window handle; zero is returned on
        // failure.
        _notificationHandle = RegisterDeviceNotification(_window.Handle, ref filter, DEVICE_NOTIFY_WINDOW_HANDLE);
        IsRegistered = _notificationHandle != IntPtr.Zero;
        if (!IsRegistered)
        {
          // The error code is meaningful because the import sets SetLastError.
          Log.Error($"RegisterDeviceNotification failed with error {Marshal.GetLastWin32Error()}");
        }
      }
      else
      {
        DeviceInterfaceBroadcasts.Arrived += OnDeviceArrived;
        DeviceInterfaceBroadcasts.Removed += OnDeviceRemoved;
        IsRegistered = true;
      }

      Log.Info($"Device notification for {interfaceClassGuid} / {hardwareId} registered: {IsRegistered}");
      return IsRegistered;
    }

    public void UnregisterDeviceNotification()
    {
      if (_notificationHandle != IntPtr.Zero)
      {
        UnregisterDeviceNotification(_notificationHandle);
        _notificationHandle = IntPtr.Zero;
      }
      _window?.Dispose();
      _window = null;
      // Removing handlers that were never added does nothing, so this also runs after a Windows
      // registration.
      DeviceInterfaceBroadcasts.Arrived -= OnDeviceArrived;
      DeviceInterfaceBroadcasts.Removed -= OnDeviceRemoved;
      IsRegistered = false;
    }

    public void Dispose()
    {
      UnregisterDeviceNotification();
    }

    private void OnWindowMessage(Message m)
    {
      // LParam points to a broadcast header whose second int, at offset 4, is the device type;
      // only interface broadcasts are parsed further.
      if (m.Msg != WM_DEVICECHANGE || m.LParam == IntPtr.Zero ||
          Marshal.ReadInt32(m.LParam, 4) != DBT_DEVTYP_DEVICEINTERFACE)
      {
        return;
      }

      // The path starts after size, type and reserved (3 × 4 = 12 bytes) and the 16-byte GUID, at
      // 12 + 16 = 28, as a null-terminated UTF-16 string.
      var devicePath = Marshal.PtrToStringUni(m.LParam + DeviceInterfaceNameOffset);
      // The class GUID sits right after the three ints, at offset 12.
      var classGuid = (Guid)Marshal.PtrToStructure(m.LParam + 12, typeof(Guid));
      switch (m.WParam.ToInt32())
      {
        case DBT_DEVICEARRIVAL:
          OnDeviceArrived(classGuid, devicePath);
          break;
        case DBT_DEVICEREMOVECOMPLETE:
          OnDeviceRemoved(classGuid, devicePath);
          break;
      }
    }

    private void OnDeviceArrived(Guid interfaceClass, string devicePath)
    {
      if (IsRegisteredDevice(interfaceClass, devicePath))
      {
        Log.Info($"Device arrived: {devicePath}");
        DeviceAdded(this, new DeviceEventArgs { DeviceIdentifier = devicePath });
      }
    }

    private void OnDeviceRemoved(Guid interfaceClass, string devicePath)
    {
      if (IsRegisteredDevice(interfaceClass, devicePath))
      {
        Log.Info($"Device removed: {devicePath}");
        DeviceRemoved(this, new DeviceEventArgs { DeviceIdentifier = devicePath });
      }
    }

    private bool IsRegisteredDevice(Guid interfaceClass, string devicePath)
    {
      // Example: hardware id "VID_1234" accepts a path containing "vid_1234&pid_..." regardless of
      // case, but only for the registered class GUID.
      return interfaceClass == _interfaceClassGuid && devicePath != null &&
             devicePath.IndexOf(_hardwareId, StringComparison.OrdinalIgnoreCase) >= 0;
    }

    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    private struct DevBroadcastDeviceInterface
    {
      public int Size;
      public int DeviceType;
      public int Reserved;
      public Guid ClassGuid;
      /// <summary>
      /// Stands for the first character of the path; the registration filter leaves it empty.
      /// </summary>
      public char Name;
    }

    [DllImport("user32.dll", SetLastError = true)]
    private static extern IntPtr RegisterDeviceNotification(IntPtr recipient, ref DevBroadcastDeviceInterface filter, int flags);

    [DllImport("user32.dll", SetLastError = true)]
    private static extern bool UnregisterDeviceNotification(IntPtr handle);
  }
}
