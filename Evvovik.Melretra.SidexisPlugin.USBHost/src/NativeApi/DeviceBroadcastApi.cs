/*
 * Declares the Win32 calls, message and event codes, and marshalled filter classes needed to
 * receive device-change broadcasts for a window. A caller builds a DevBroadcastDeviceinterface,
 * whose constructors fill in the size and device type, and passes it to RegisterDeviceNotification
 * together with a window handle. The caller keeps the returned handle until it is released with
 * UnregisterDeviceNotification. Meanwhile the window procedure compares incoming messages and
 * their event and device-type codes against the constants here.
 */
namespace Evvovik.Melretra.SidexisPlugin.USBHost.NativeApi
{
  using System;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Native api to implement WM_DEVICECHANGE message handling.
  /// </summary>
  internal class DeviceBroadcastApi
  {
    /// <summary>
    /// WM_DEVICECHANGE.
    /// </summary>
    internal const ushort WM_DEVICECHANGE = 0x0219;

    /// <summary>
    /// DBT_DEVICEARRIVAL.
    /// </summary>
    internal const ushort DBT_DEVICEARRIVAL = 0x8000;

    /// <summary>
    /// DBT_DEVICEQUERYREMOVE.
    /// </summary>
    internal const ushort DBT_DEVICEQUERYREMOVE = 0x8001;

    /// <summary>
    /// DBT_DEVICEQUERYREMOVEFAILED.
    /// </summary>
    internal const ushort DBT_DEVICEQUERYREMOVEFAILED = 0x8002;

    /// <summary>
    /// DBT_DEVICEREMOVEPENDING.
    /// </summary>
    internal const ushort DBT_DEVICEREMOVEPENDING = 0x8003;

    /// <summary>
    /// DBT_DEVICEREMOVECOMPLETE.
    /// </summary>
    internal const ushort DBT_DEVICEREMOVECOMPLETE = 0x8004;

    /// <summary>
    /// DBT_DEVICETYPESPECIFIC.
    /// </summary>
    internal const ushort DBT_DEVICETYPESPECIFIC = 0x8005;

    /// <summary>
    /// DBT_DEVTYP_OEM.
    /// </summary>
    internal const ushort DBT_DEVTYP_OEM = 0x000;

    /// <summary>
    /// DBT_DEVTYP_DEVNODE.
    /// </summary>
    internal const ushort DBT_DEVTYP_DEVNODE = 0x00001;

    /// <summary>
    /// DBT_DEVTYP_VOLUME.
    /// </summary>
    internal const ushort DBT_DEVTYP_VOLUME = 0x00002;

    /// <summary>
    /// DBT_DEVTYP_PORT.
    /// </summary>
    internal const ushort DBT_DEVTYP_PORT = 0x00003;

    /// <summary>
    /// DBT_DEVTYP_NET.
    /// </summary>
    internal const ushort DBT_DEVTYP_NET = 0x00004;

    /// <summary>
    /// DBT_DEVTYP_DEVICEINTERFACE.
    /// </summary>
    internal const ushort DBT_DEVTYP_DEVICEINTERFACE = 0x00005;

    /// <summary>
    /// DBT_DEVTYP_HANDLE.
    /// </summary>
    internal const ushort DBT_DEVTYP_HANDLE = 0x00006;

    #region Methods

    /// <summary>
    /// AsAny marshals the filter object by its sequential field layout and passes a pointer to it.
    /// The flags are passed through unchanged. A zero return means failure, and because
    /// SetLastError is true, Marshal.GetLastWin32Error can read the cause.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    internal static extern IntPtr RegisterDeviceNotification(IntPtr hRecipient, [In, MarshalAs(UnmanagedType.AsAny)] object notificationFilter, int flags);

    /// <summary>
    /// Takes the handle returned by RegisterDeviceNotification and returns false if the system
    /// rejects it.
    /// </summary>
    [DllImport("user32.dll", SetLastError = true)]
    internal static extern bool UnregisterDeviceNotification(IntPtr handle);

    #endregion

    #region Structures

    /// <summary>
    /// This is a class rather than a struct so that the device-interface filter can inherit it.
    /// When marshalled, these three Int32 fields (12 bytes) therefore come first in the derived
    /// layout, matching the native header.
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    internal class DevBroadcastHdr
    {
      /// <summary>
      /// The size of this structure, in bytes.
      /// </summary>
      public Int32 Size;

      /// <summary>
      /// Device type, reference DBT_DEVTYP_ constants.
      /// </summary>
      public Int32 DeviceType;

      /// <summary>
      /// Reserved; do not use.
      /// </summary>
      public Int32 Rsrvd1;

      /// <summary>
      /// Initializes a new instance of the <see cref="DevBroadcastHdr"/> class.
      /// </summary>
      internal DevBroadcastHdr()
      {
        // Marshal.SizeOf(this) measures the object's runtime type, so a derived instance already
        // gets the full derived size here.
        this.Size = Marshal.SizeOf(this);
      }
    }

    /// <summary>
    /// CharSet.Unicode makes Name marshal as two-byte characters.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal class DevBroadcastDeviceinterface : DevBroadcastHdr
    {
      #region Fields

      /// <summary>
      /// The GUID for the interface device class.
      /// </summary>
      public Guid ClassGuid = Guid.Empty;

      /// <summary>
      /// The fixed inline length makes Marshal.SizeOf count all 255 characters whether or not Name
      /// is assigned.
      /// </summary>
      [MarshalAs(UnmanagedType.ByValArray, SizeConst = 255)]
      public char[] Name;

      #endregion

      #region Constructors

      /// <summary>
      /// Initializes a new instance of the <see cref="DevBroadcastDeviceinterface"/> class.
      /// </summary>
      internal DevBroadcastDeviceinterface()
      {
        // This gives the same value as the base constructor, because both measure the runtime
        // type.
        this.Size = Marshal.SizeOf(this);
        // Overwrites the header's default zero so the system reads this filter as a
        // device-interface filter.
        this.DeviceType = DBT_DEVTYP_DEVICEINTERFACE;
      }

      #endregion
    }

    #endregion
  }
}
