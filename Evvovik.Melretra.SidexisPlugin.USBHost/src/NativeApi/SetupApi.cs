/*
 * Declares the setupapi calls that list the present devices of a device interface class, and gives their
 * device paths, the names CreateFile opens.
 */
namespace Evvovik.Melretra.SidexisPlugin.USBHost.NativeApi
{
  using System;
  using System.Collections.Generic;
  using System.Runtime.InteropServices;

  /// <summary>
  /// Native api to enumerate device interfaces.
  /// </summary>
  internal static class SetupApi
  {
    private const int DIGCF_PRESENT = 0x02;
    private const int DIGCF_DEVICEINTERFACE = 0x10;

    [StructLayout(LayoutKind.Sequential)]
    private struct DeviceInterfaceData
    {
      public int Size;
      public Guid InterfaceClassGuid;
      public int Flags;
      public IntPtr Reserved;
    }

    [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern IntPtr SetupDiGetClassDevs(ref Guid classGuid, IntPtr enumerator, IntPtr hwndParent, int flags);

    [DllImport("setupapi.dll", SetLastError = true)]
    private static extern bool SetupDiEnumDeviceInterfaces(IntPtr deviceInfoSet, IntPtr deviceInfoData, ref Guid interfaceClassGuid,
      int memberIndex, ref DeviceInterfaceData deviceInterfaceData);

    [DllImport("setupapi.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    private static extern bool SetupDiGetDeviceInterfaceDetail(IntPtr deviceInfoSet, ref DeviceInterfaceData deviceInterfaceData,
      IntPtr deviceInterfaceDetailData, int deviceInterfaceDetailDataSize, out int requiredSize, IntPtr deviceInfoData);

    [DllImport("setupapi.dll", SetLastError = true)]
    private static extern bool SetupDiDestroyDeviceInfoList(IntPtr deviceInfoSet);

    /// <summary>
    /// The device paths of the present devices of the interface class.
    /// </summary>
    internal static List<string> GetDevicePaths(Guid interfaceClassGuid)
    {
      var paths = new List<string>();
      var deviceInfoSet = SetupDiGetClassDevs(ref interfaceClassGuid, IntPtr.Zero, IntPtr.Zero, DIGCF_PRESENT | DIGCF_DEVICEINTERFACE);
      if (deviceInfoSet == new IntPtr(-1))
      {
        return paths;
      }

      try
      {
        var interfaceData = new DeviceInterfaceData { Size = Marshal.SizeOf(typeof(DeviceInterfaceData)) };
        for (var index = 0; SetupDiEnumDeviceInterfaces(deviceInfoSet, IntPtr.Zero, ref interfaceClassGuid, index, ref interfaceData); index++)
        {
          SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, IntPtr.Zero, 0, out var requiredSize, IntPtr.Zero);
          var detailData = Marshal.AllocHGlobal(requiredSize);
          try
          {
            // SP_DEVICE_INTERFACE_DETAIL_DATA_W: a DWORD size (the struct's size, 8 on 64-bit and 6 on 32-bit)
            // followed by the path.
            Marshal.WriteInt32(detailData, IntPtr.Size == 8 ? 8 : 6);
            if (SetupDiGetDeviceInterfaceDetail(deviceInfoSet, ref interfaceData, detailData, requiredSize, out requiredSize, IntPtr.Zero))
            {
              paths.Add(Marshal.PtrToStringUni(detailData + 4));
            }
          }
          finally
          {
            Marshal.FreeHGlobal(detailData);
          }
        }
      }
      finally
      {
        SetupDiDestroyDeviceInfoList(deviceInfoSet);
      }

      return paths;
    }
  }
}
