/*
 * Wraps one Win32 handle to the sensor driver, opened for overlapped I/O, behind blocking calls
 * with timeouts. Pipe reads and writes go through ReadFile and WriteFile, and every control
 * request goes through DoAsyncDeviceIOControl. Each of these resets the one shared manual-reset
 * event, starts the call, waits on the event up to the timeout, then collects the result with
 * GetOverlappedResult. Because the event and handle are shared, transfers on one instance must not
 * overlap. Open must succeed before any transfer, since the other public operations throw or
 * return a failure value while the device is closed.
 */
using log4net;
using Microsoft.Win32.SafeHandles;
using Evvovik.Melretra.SidexisPlugin.USBHost.Contracts;
using Evvovik.Melretra.SidexisPlugin.USBHost.NativeApi;
using Evvovik.Melretra.SidexisPlugin.USBHost.Melretra;
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Threading;

namespace Evvovik.Melretra.SidexisPlugin.USBHost.Melretra
{
    //The USBDevice interface should maintain these apis
    public class SynergyUsbDevice : ISynergyUsbDevice, IUsbDevice, IDisposable
    {
        #region field
        private static readonly ILog Log = LogManager.GetLogger(typeof(SynergyUsbDevice));

        private bool _disposed;
        private String _devicePath;
        private SafeFileHandle _fileHandle;
        /// <summary>
        /// Timeout used by the descriptor, lock and bulk-size control requests; WaitForStatus,
        /// ReadPipe and WritePipe take the caller's timeout instead.
        /// </summary>
        private const Int32 DEFAULT_TIMEOUT_MS = 200;
        /// <summary>
        /// Overlapped flag passed to CreateFile through its attributes parameter by casting to
        /// FileAttributes, so that reads, writes and control requests can be waited on with a
        /// timeout.
        /// </summary>
        private const Int32 FILE_FLAG_OVERLAPPED = 0x40000000;
        /// <summary>
        /// Last-error value meaning the overlapped call was queued and will signal the event when
        /// it completes; only this case leads to the wait.
        /// </summary>
        private const Int32 ERROR_IO_PENDING = 997;
        private const Int32 ERROR_OPERATION_ABORTED = 1223;
        /// <summary>
        /// Written as the last error after a wait expires, so GetLastError and GetLastErrorMessage
        /// report a timeout to the caller.
        /// </summary>
        private const Int32 WAIT_TIMEOUT = 258;
        /// <summary>
        /// One event shared by every overlapped call on this instance; it is created in Open,
        /// disposed in Close, and reset before each call.
        /// </summary>
        private ManualResetEvent _manualResetEvent;
        private static readonly ObjectIDGenerator _objectIdGenerator = new ObjectIDGenerator();
        #endregion

        #region ctor
        public SynergyUsbDevice() { }

        public SynergyUsbDevice(String devicePath)
        {
            DevicePath = devicePath;
        }

        /// <summary>
        /// Finalizer path: runs the same cancel-and-close sequence when Dispose was never called.
        /// </summary>
        ~SynergyUsbDevice()
        {
            Dispose(false);
        }
        #endregion Public Methods
        #region IDisposable
        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            Dispose(true);
            // This object will be cleaned up by the Dispose method.
            GC.SuppressFinalize(this);
        }

        // Cancels pending I/O and closes the device handle, both when called
        // by user code and when called from the finalizer.
        private void Dispose(Boolean disposing)
        {
            // The flag makes repeated Dispose calls, or a Dispose followed by finalization, cancel
            // and close only once.
            if (!this._disposed)
            {
                // Pending I/O is cancelled before the handle and event are released.
                CancelIO();
                Close();
                this._disposed = true;
            }
        }
        #endregion IDisposable

        #region ISynergyUsbDevice

        public String DevicePath
        {
            get { return _devicePath; }
            private set { _devicePath = value; }
        }

        public Boolean IsOpen
        {
            // A handle counts as open only when it exists, has not been closed and is not the
            // invalid-handle value that CreateFile returns on failure.
            get { return (_fileHandle != null) && (!_fileHandle.IsClosed) && (!_fileHandle.IsInvalid); }
        }

        public Boolean Open(String devicePath)
        {
            // Reopening the same path while open is a no-op returning true; a different path
            // closes the current handle first.
            if (IsOpen && DevicePath == devicePath)
            {
                return true;
            }

            Log.Debug("Opening new file handle with path " + devicePath);

            //file is ovelapped (asynchronous), finish all operations using overlapped structure
            Close();
            // Read/write access with shared read/write, opening an existing device path; the
            // overlapped flag makes every later call asynchronous.
            _fileHandle = Kernel32Api.CreateFile(devicePath, FileAccess.ReadWrite, FileShare.ReadWrite, IntPtr.Zero, FileMode.Open, (FileAttributes)FILE_FLAG_OVERLAPPED, IntPtr.Zero);

            if (_fileHandle != null)
            {
                // Created in the signaled state; each operation resets it before issuing its
                // request.
                _manualResetEvent = new ManualResetEvent(initialState: true);
                DevicePath = devicePath;
            }

            // The result reflects whether CreateFile produced a usable handle, not merely a
            // non-null one.
            return IsOpen;
        }

        public void Close()
        {
            // We need to close the manual reset event first, else we get a GLE 6 (invalid handle)
            Log.Debug("Closing file handle");
            // Both fields are nulled after release, so Close can be called repeatedly and IsOpen
            // becomes false.
            if (_manualResetEvent != null)
            {
                _manualResetEvent.Dispose();
                _manualResetEvent = null;
            }
            if (_fileHandle != null)
            {
                _fileHandle.Close();
                _fileHandle = null;
            }
        }

        public void CancelIO()
        {
            if (_fileHandle!= null)
            {
                if (null != _manualResetEvent)
                {
                    // Signalling the event wakes any thread blocked in WaitOne, so it goes on to
                    // GetOverlappedResult instead of running out its timeout.
                    _manualResetEvent.Set();
                }
                try
                {
                    // we dont care what errror occured, it is not important, what is important that the coomand is terminate with error 
                    if (_fileHandle != null )
                    {
                        Kernel32Api.CancelIo(_fileHandle);
                    }
                    // Leaves ERROR_OPERATION_ABORTED (1223) as the last error, so a caller
                    // checking GetLastError afterwards sees an aborted operation.
                    Kernel32Api.SetLastError(ERROR_OPERATION_ABORTED);
                }
                catch (Exception)
                {
                    // it can happen and it is not important
                }
            }
        }

        /// <summary>
        /// Throws when the device is not open; otherwise pins a new descriptor and asks the driver
        /// to fill UsbDeviceDescriptor.Size bytes of it with a 200 ms timeout.
        /// </summary>
        public UsbDeviceDescriptor GetDeviceDescriptor()
        {
            if (!IsOpen)
            {
                throw new Exception("Device is not open.");
            }

            var deviceDescriptor = new UsbDeviceDescriptor();
            GCHandle pinnedHandle = new GCHandle();

            try
            {
                pinnedHandle = GCHandle.Alloc(deviceDescriptor, GCHandleType.Pinned);

                UInt32 bytesReturned = 0;
                if (!DoAsyncDeviceIOControl(_fileHandle, MelretraTypes.SynergyDriver.IOCTL_GetDeviceDescriptor, IntPtr.Zero, 0,
                     pinnedHandle.AddrOfPinnedObject(), UsbDeviceDescriptor.Size, out bytesReturned, DEFAULT_TIMEOUT_MS))
                {
                    String errorMessage = Kernel32Api.FormatSystemMessage(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                if (pinnedHandle.IsAllocated)
                {
                    pinnedHandle.Free();
                }
            }

            return deviceDescriptor;
        }

        /// <summary>
        /// Sends any control code with optional byte buffers and returns the byte count the driver
        /// reported. A null buffer is passed as a zero pointer with size 0. For example, a null
        /// inBuffer and a 64-byte outBuffer send nothing and allow up to 64 bytes back.
        /// </summary>
        public Int32 DeviceIOControl(Int32 ioctl, Byte[] inBuffer, ref Byte[] outBuffer, Int32 timeoutMs)
        {
            if (!IsOpen)
            {
                throw new Exception("Device is not open.");
            }

            //pinnedh is the address of the input data, outh the address of the output data
            IntPtr pinnedh = IntPtr.Zero;
            IntPtr outh = IntPtr.Zero;

            Int32 inBufferSize = 0;
            Int32 outBufferSize = 0;
            UInt32 bytesReturned = 0;

            GCHandle pinnedInHandle = new GCHandle();
            GCHandle pinnedOutHandle = new GCHandle();

            try
            {
                if (inBuffer != null)
                {
                    inBufferSize = inBuffer.Length;

                    // Pinning keeps the array from moving while the driver may still be writing
                    // into it during the overlapped wait.
                    pinnedInHandle = GCHandle.Alloc(inBuffer, GCHandleType.Pinned);
                    pinnedh = pinnedInHandle.AddrOfPinnedObject();
                }

                if (outBuffer != null)
                {
                    outBufferSize = outBuffer.Length;

                    pinnedOutHandle = GCHandle.Alloc(outBuffer, GCHandleType.Pinned);
                    outh = pinnedOutHandle.AddrOfPinnedObject();
                }

                // The success flag is not returned; callers see only bytesReturned, which stays 0
                // when the event is missing or the wait times out.
                DoAsyncDeviceIOControl(_fileHandle, ioctl, pinnedh, inBufferSize, outh, outBufferSize, out bytesReturned, timeoutMs);

            }
            finally
            {
                if (pinnedInHandle.IsAllocated)
                {
                    pinnedInHandle.Free();
                }

                if (pinnedOutHandle.IsAllocated)
                {
                    pinnedOutHandle.Free();
                }
            }

            return (Int32)bytesReturned;
        }

        /// <summary>
        /// Throws when not open and returns false when no event exists. It returns true only when
        /// the count written equals the buffer length, so a 512-byte buffer with 512 bytes written
        /// gives true, and with 256 written gives false.
        /// </summary>
        public Boolean WritePipe(Byte[] buffer, Int32 timeoutMs)
        {
            if (!IsOpen)
            {
                throw new Exception("Device is not open.");
            }
            if (_manualResetEvent == null)
            {
                return false;
            }

            // As we're doing overlapped I/O, we need to pass an event
            // handle in the OVERLAPPED structure, and wait on the handle.
            NativeOverlapped overlapped = new NativeOverlapped();
            // Raw event handle, valid only while the event is not disposed, so Close must not run
            // while a transfer is waiting.
            overlapped.EventHandle = _manualResetEvent.SafeWaitHandle.DangerousGetHandle();

            // Both handles are released in the finally block on every exit path, including the
            // early timeout return.
            GCHandle pinnedHandle1 = GCHandle.Alloc(buffer, GCHandleType.Pinned);         // pinned buffer
            GCHandle pinnedHandle2 = GCHandle.Alloc(overlapped, GCHandleType.Pinned);     // pinned overlapped

            bool result = false;
            UInt32 bytesWritten = 0;
            try
            {
                // Toggle the Event Handle to the Reset / Non-Signaling State
                _manualResetEvent.Reset();
                // Write the transfer data to the Response Pipe
                if(!Kernel32Api.WriteFile(_fileHandle,buffer, (UInt32) buffer.Length, out bytesWritten, ref overlapped) // true value when the write is completed normally !!!
                    && (Marshal.GetLastWin32Error() == ERROR_IO_PENDING ))

                { 
                    // Wait for response from the device, or time-out.
                    if (!_manualResetEvent.WaitOne(timeoutMs))
                    {
                        // On timeout the request is cancelled and the last error set to
                        // WAIT_TIMEOUT (258), so the caller can tell a timeout from a device
                        // error.
                        Kernel32Api.CancelIo(_fileHandle);    // TimeOut
                        Kernel32Api.SetLastError(WAIT_TIMEOUT);
                        return false;
                    }
                    // GetOverlappedResult gets data overlapped structure.
                    // With the bWait parameter set to false, all operations need to have been completed before calling the method.
                    // If it were true, the method would stay until the process is complet.
                    if (!Kernel32Api.GetOverlappedResult(_fileHandle, ref overlapped, out bytesWritten, false))
                    {
                        // The event is already signaled here, so GetOverlappedResult is called
                        // without waiting; failure means the write itself failed.
                        Kernel32Api.CancelIo(_fileHandle);
                        return false;
                    }
                }

                // When WriteFile completes at once, bytesWritten comes from that call; otherwise
                // it comes from GetOverlappedResult.
                result = (bytesWritten == buffer.Length);
            }
            finally
            {
                if (pinnedHandle1.IsAllocated) { pinnedHandle1.Free(); }
                if (pinnedHandle2.IsAllocated) { pinnedHandle2.Free(); }
            }

            return result;
        }

        /// <summary>
        /// Returns the number of bytes read into buffer, 0 when no event exists, or -1 on timeout
        /// or failed completion. It throws when the device is not open.
        /// </summary>
        public Int32 ReadPipe(ref Byte[] buffer, Int32 timeoutMs)
        {
            if (!IsOpen)
            {
                throw new Exception("Device is not open.");
            }

            if (null == _manualResetEvent)
            {
                return 0;
            }

            // As we're doing overlapped I/O, we need to pass an event
            // handle in the OVERLAPPED structure, and wait on the handle.
            NativeOverlapped overlapped = new NativeOverlapped();
            // Same shared event as writes and control requests, so a read must not run at the same
            // time as another operation on this instance.
            overlapped.EventHandle = _manualResetEvent.SafeWaitHandle.DangerousGetHandle();

            GCHandle pinnedHandle1 = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            GCHandle pinnedHandle2 = GCHandle.Alloc(overlapped, GCHandleType.Pinned);
            UInt32 uBytesRead = 0;
            try
            {
                // Toggle the Event Handle to the Reset / Non-Signaling State
                _manualResetEvent.Reset();

                // Reads at most buffer.Length bytes; a read that finishes at once skips the wait
                // and returns uBytesRead directly.
                if (!Kernel32Api.ReadFile(_fileHandle, buffer, (UInt32)buffer.Length, out uBytesRead, ref overlapped))
                {
                    if (Marshal.GetLastWin32Error() != ERROR_IO_PENDING)
                    {
                        return -1;
                    }
                    // Wait for response from the device, or time-out.
                    if (!_manualResetEvent.WaitOne(timeoutMs))
                    {
                        // A timeout cancels the read, records WAIT_TIMEOUT and returns -1, which
                        // is distinct from a valid zero-length read.
                        Kernel32Api.CancelIo(_fileHandle);    // TimeOut
                        Kernel32Api.GetOverlappedResult(_fileHandle, ref overlapped, out uBytesRead, true);
                        Kernel32Api.SetLastError(WAIT_TIMEOUT);
                        return (-1);
                    }

                    // With the bWait parameter set to false, all operations need to have been completed before calling the method. If it were true, the method would stay until the process is complet.
                    if (!Kernel32Api.GetOverlappedResult(_fileHandle, ref overlapped, out uBytesRead, false))
                    {
                        Kernel32Api.CancelIo(_fileHandle);
                        return -1;
                    }
                }
             }
            finally
            {
                if (pinnedHandle1.IsAllocated) { pinnedHandle1.Free(); }
                if (pinnedHandle2.IsAllocated) { pinnedHandle2.Free(); }
            }
            // Count of bytes actually received, which may be less than the buffer length.
            return (Int32)uBytesRead;
        }

        /// <summary>
        /// Returns LockOther whenever the request fails, so a failed query cannot be told apart
        /// from a device locked by someone else.
        /// </summary>
        public MelretraTypes.DEVICE_LOCK_STATUS GetLockStatus()
        {
            if (!IsOpen)
            {
                throw new Exception("Device is not open.");
            }

            MelretraTypes.DEVICE_LOCK_STATUS lockStatus = MelretraTypes.DEVICE_LOCK_STATUS.LockOther;
            IntPtr hDest = IntPtr.Zero;
            try
            {
                // The driver returns the status as one 4-byte value in unmanaged memory, freed in
                // the finally block.
                Int32 size = sizeof(UInt32);
                hDest = Marshal.AllocHGlobal(size);
                UInt32 bytesWritten = 0;
                if (DoAsyncDeviceIOControl(_fileHandle, MelretraTypes.SynergyDriver.IOCTL_GetLockStatus, IntPtr.Zero, 0,
                         hDest, size, out bytesWritten, DEFAULT_TIMEOUT_MS))
                {
                    // The four bytes are read as a signed integer, then reinterpreted as unsigned
                    // before the enum cast.
                    lockStatus = (MelretraTypes.DEVICE_LOCK_STATUS)(UInt32)Marshal.ReadInt32(hDest);
                }
                else
                {
                    String errorMessage = Kernel32Api.FormatSystemMessage(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                if (hDest != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(hDest);
                    hDest = IntPtr.Zero;
                }
            }

            return lockStatus;
        }

        /// <summary>
        /// Sends a lock request with no data in either direction; failure is not reported by return
        /// value or exception.
        /// </summary>
        public void LockDevice()
        {
            if (!IsOpen)
            {
                throw new Exception("Device is not open.");
            }

            UInt32 bytesWritten = 0;
            if (!DoAsyncDeviceIOControl(_fileHandle, MelretraTypes.SynergyDriver.IOCTL_LockDevice, IntPtr.Zero, 0,
                    IntPtr.Zero, 0, out bytesWritten, DEFAULT_TIMEOUT_MS))
            {
                String errorMessage = Kernel32Api.FormatSystemMessage(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// Counterpart to LockDevice with the same empty request and silent failure.
        /// </summary>
        public void UnlockDevice()
        {
            if (!IsOpen)
            {
                throw new Exception("Device is not open.");
            }

            UInt32 bytesWritten = 0;
            if (!DoAsyncDeviceIOControl(_fileHandle, MelretraTypes.SynergyDriver.IOCTL_UnlockDevice, IntPtr.Zero, 0,
                       IntPtr.Zero, 0, out bytesWritten, DEFAULT_TIMEOUT_MS))
            {
                String errorMessage = Kernel32Api.FormatSystemMessage(Marshal.GetLastWin32Error());
            }
        }

        /// <summary>
        /// Sends the size as four bytes of input with no output; failure is silent.
        /// </summary>
        public void SetMaximumBulkTransferSize(UInt32 maxSize)
        {
            if (!IsOpen)
            {
                throw new Exception("Device is not open.");
            }

            IntPtr pData = IntPtr.Zero;
            try
            {
                pData = Marshal.AllocHGlobal(sizeof(UInt32));
                // The cast keeps the bit pattern, so 0x80000000 is written as Int32 -2147483648
                // and the driver still receives the same four bytes.
                Marshal.WriteInt32(pData, 0, (Int32)maxSize);

                UInt32 bytesWritten = 0;
                if (!DoAsyncDeviceIOControl(_fileHandle, MelretraTypes.SynergyDriver.IOCTL_SetMaxBulkTransferSize, pData, sizeof(UInt32),
                        IntPtr.Zero, 0, out bytesWritten, DEFAULT_TIMEOUT_MS))
                {
                    String errorMessage = Kernel32Api.FormatSystemMessage(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                if (pData != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pData);
                    pData = IntPtr.Zero;
                }
            }
        }

        /// <summary>
        /// Returns 0 when the request fails, so 0 doubles as the failure value.
        /// </summary>
        public UInt32 GetMaximumBulkTransferSize()
        {
            if (!IsOpen)
            {
                throw new Exception("Device is not open.");
            }

            UInt32 maxSize = 0;
            IntPtr pDest = IntPtr.Zero;
            try
            {
                Int32 size = Marshal.SizeOf(typeof(Int32));
                pDest = Marshal.AllocHGlobal(size);
                UInt32 bytesWritten = 0;

                if (DoAsyncDeviceIOControl(_fileHandle, MelretraTypes.SynergyDriver.IOCTL_GetMaxBulkTransferSize, IntPtr.Zero, 0,
                        pDest, size, out bytesWritten, DEFAULT_TIMEOUT_MS))
                {
                    // The reverse cast restores the unsigned value written by the driver, e.g. -1
                    // read back becomes 0xFFFFFFFF.
                    maxSize = (UInt32)Marshal.ReadInt32(pDest);
                }
                else
                {
                    String errorMessage = Kernel32Api.FormatSystemMessage(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                if (pDest != IntPtr.Zero)
                {
                    Marshal.FreeHGlobal(pDest);
                    pDest = IntPtr.Zero;
                }
            }

            return maxSize;
        }

        /// <summary>
        /// Waits up to timeoutMs for an interrupt-IN status from the driver. It updates status and
        /// returns true only when exactly USB_STATUS.Size bytes arrived; otherwise status keeps its
        /// prior value.
        /// </summary>
        public Boolean WaitForStatus(ref MelretraTypes.USB_STATUS status, Int32 timeoutMs)
        {
            if (!IsOpen)
            {
                throw new Exception("Device is not open.");
            }

            Boolean result = false;
            GCHandle pinnedHandle = new GCHandle();
            try
            {
                // The struct is boxed and the box is pinned, so the driver writes into the boxed
                // copy and the value is read back from addr.
                pinnedHandle = GCHandle.Alloc(status, GCHandleType.Pinned);
                IntPtr addr = pinnedHandle.AddrOfPinnedObject();

                UInt32 bytesReturned = 0;
                result = DoAsyncDeviceIOControl(_fileHandle, MelretraTypes.SynergyDriver.IOCTL_InterruptIN, IntPtr.Zero, 0,
                        addr, MelretraTypes.USB_STATUS.Size, out bytesReturned, timeoutMs);

                // A short reply counts as failure; for instance, if the size is 8 and 4 bytes
                // arrive, this logs 4 against 8 and returns false.
                if (result && bytesReturned != MelretraTypes.USB_STATUS.Size)
                {
                    Log.ErrorFormat("USB Device IO returned {0} bytes, where {1} bytes were expected.",
                           bytesReturned, MelretraTypes.USB_STATUS.Size);
                    result = false;
                }

                if (result)
                {
                    status = (MelretraTypes.USB_STATUS)Marshal.PtrToStructure(addr, typeof(MelretraTypes.USB_STATUS));
                }
                else
                {
                    String errorMessage = Kernel32Api.FormatSystemMessage(Marshal.GetLastWin32Error());
                }
            }
            finally
            {
                if (pinnedHandle.IsAllocated)
                {
                    pinnedHandle.Free();
                }
            }
            return result;
        }

        /// <summary>
        /// Serializes the request struct to USB_REQUEST.Size bytes through a temporary unmanaged
        /// block, then sends them with WritePipe. It carries WritePipe's exception when not open
        /// and its true-only-on-full-write result.
        /// </summary>
        public Boolean WriteRequest(MelretraTypes.USB_REQUEST request, Int32 timeoutMs)
        {
            Int32 requestLength = MelretraTypes.USB_REQUEST.Size;
            Byte[] buffer = new Byte[requestLength];
            IntPtr tmpPtr = Marshal.AllocHGlobal(requestLength);
            // Marshalling through unmanaged memory lays the fields out as the struct's marshalling
            // attributes define, which is the byte layout the device receives.
            Marshal.StructureToPtr(request, tmpPtr, true);
            Marshal.Copy(tmpPtr, buffer, 0, requestLength);
            Marshal.FreeHGlobal(tmpPtr);

            return WritePipe(buffer, timeoutMs);
        }

        /// <summary>
        /// Last Win32 error from the latest marshaled call, including the WAIT_TIMEOUT or
        /// ERROR_OPERATION_ABORTED values set here; read it right after the failing call, before
        /// other calls overwrite it.
        /// </summary>
        public Int32 GetLastError()
        {
            return Marshal.GetLastWin32Error();
        }

        public String GetLastErrorMessage()
        {
            return Kernel32Api.FormatSystemMessage(GetLastError());
        }

        #endregion

        #region Private utility methods

        //function for DeviceIO write/read operations using overlapped writes and reads
        private Boolean DoAsyncDeviceIOControl(SafeFileHandle handle, Int32 ioControlCode, IntPtr inBuffer,
            Int32 nInBufferSize, IntPtr outBuffer, Int32 nOutBufferSize, out UInt32 pBytesReturned, Int32 timeoutMs)
        {
            pBytesReturned = 0;
            if (_manualResetEvent == null)
            {
                return false;
            }

            // The overlapped struct is pinned and passed by address, and the same address goes to
            // GetOverlappedResult so both calls see one structure.
            NativeOverlapped overlapped = new NativeOverlapped();
            overlapped.EventHandle = _manualResetEvent.SafeWaitHandle.DangerousGetHandle();

            GCHandle pinnedHandle = GCHandle.Alloc(overlapped, GCHandleType.Pinned);
            try
            {
                // Reset before the call so the wait below cannot be satisfied by an earlier
                // operation's signal.
                _manualResetEvent.Reset();
                if (!Kernel32Api.DeviceIoControl(handle, ioControlCode, inBuffer, nInBufferSize,
                    outBuffer, nOutBufferSize, out pBytesReturned, pinnedHandle.AddrOfPinnedObject()))
                {
                    if (Marshal.GetLastWin32Error() != ERROR_IO_PENDING)
                    {
                        return false;
                    }
                    // Wait for the operation to complete before continuing.
                    if (!_manualResetEvent.WaitOne(timeoutMs))
                    {
                        Kernel32Api.CancelIo(handle);    //cancel operation
                        Kernel32Api.GetOverlappedResult(handle, pinnedHandle.AddrOfPinnedObject(), out pBytesReturned, true);
                        pBytesReturned = 0;
                        Kernel32Api.SetLastError(WAIT_TIMEOUT);
                        return false;
                    }

                    // Called without waiting because the event already reports completion; this
                    // also fills in the final byte count.
                    Boolean result = Kernel32Api.GetOverlappedResult(handle, pinnedHandle.AddrOfPinnedObject(), out pBytesReturned, false);
                    // This will fail if the device isn't connected or the operation wasn't successful.
                    if (!result)
                    {
                        Kernel32Api.CancelIo(handle);
                        return false;
                    }
                }

            }
            finally
            {
                if (pinnedHandle.IsAllocated)
                {
                    pinnedHandle.Free();
                }
            }

            return true;
        }

        /// <summary>
        /// Builds a comma-separated list of calling method names, skipping frame 0 (this method
        /// itself), e.g. "Open,Connect," with a trailing comma.
        /// </summary>
        private String GetSimpleStackInfo()
        {
            var stackTrace = new StackTrace(true);
            String stackInfo = "";
            for (Int32 i = 1; i < stackTrace.FrameCount; i++)
            {
                StackFrame frame = stackTrace.GetFrame(i);
                stackInfo += frame.GetMethod().Name + ",";
            }

            return stackInfo;
        }
        #endregion
    }
}
