/*
 * Declares the kernel32 calls SynergyUsbDevice makes on the driver's file handle: opening it, overlapped
 * reads, writes and control requests, collecting their results, cancelling them, and the last-error helpers.
 */
namespace Evvovik.Melretra.SidexisPlugin.USBHost.NativeApi
{
  using System;
  using System.ComponentModel;
  using System.IO;
  using System.Runtime.InteropServices;
  using System.Threading;
  using Microsoft.Win32.SafeHandles;

  /// <summary>
  /// Native api for the device file handle.
  /// </summary>
  internal static class Kernel32Api
  {
    /// <summary>
    /// The managed enums carry the Win32 values: ReadWrite for read and write data access, Open for
    /// OPEN_EXISTING, and the attributes may hold FILE_FLAG_OVERLAPPED.
    /// </summary>
    [DllImport("kernel32.dll", CharSet = CharSet.Unicode, SetLastError = true)]
    internal static extern SafeFileHandle CreateFile(string fileName, FileAccess desiredAccess, FileShare shareMode, IntPtr securityAttributes,
      FileMode creationDisposition, FileAttributes flagsAndAttributes, IntPtr templateFile);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool CancelIo(SafeFileHandle file);

    /// <summary>
    /// With SetLastError the runtime keeps the value set here for Marshal.GetLastWin32Error.
    /// </summary>
    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern void SetLastError(int errorCode);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool DeviceIoControl(SafeFileHandle device, int ioControlCode, IntPtr inBuffer, int inBufferSize,
      IntPtr outBuffer, int outBufferSize, out uint bytesReturned, IntPtr overlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool GetOverlappedResult(SafeFileHandle file, IntPtr overlapped, out uint bytesTransferred, bool wait);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool GetOverlappedResult(SafeFileHandle file, ref NativeOverlapped overlapped, out uint bytesTransferred, bool wait);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool WriteFile(SafeFileHandle file, byte[] buffer, uint numberOfBytesToWrite, out uint numberOfBytesWritten,
      ref NativeOverlapped overlapped);

    [DllImport("kernel32.dll", SetLastError = true)]
    internal static extern bool ReadFile(SafeFileHandle file, byte[] buffer, uint numberOfBytesToRead, out uint numberOfBytesRead,
      ref NativeOverlapped overlapped);

    /// <summary>
    /// The system's text for a Win32 error code (FormatMessage).
    /// </summary>
    internal static string FormatSystemMessage(int errorCode)
    {
      return new Win32Exception(errorCode).Message;
    }
  }
}
