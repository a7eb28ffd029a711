/*
 * Declares the managed view of a COM device object and a callback signature for data arrival. Each
 * interface member is bound by its DispId. Strings cross as BSTRs, and methods return an int
 * beside their out values. Data fetches are keyed by an int dataID, and the delegate reports the
 * same kind of ID with byte counts.
 */
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace PritenorServiceLib
{
    /// <summary>
    /// ComImport with this Guid makes the runtime bind to a COM object exposing this interface ID.
    /// The InternalCall members have no managed bodies and are dispatched through COM.
    /// </summary>
    [ComImport]
    [Guid("E43AE360-5E76-4C8A-A99E-BA8DA24F300E")]
    // Not embedded ([TypeIdentifier] dropped here and on the delegate): the service's stand-in implements these.
    public interface IPritenorDevice
    {
        /// <summary>
        /// PreserveSig is absent, so a failing HRESULT surfaces as a COMException and the int is
        /// the method's own result value.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(505)]
        int InitializeSensor();

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(506)]
        int UninitializeSensor();

        /// <summary>
        /// The out BSTR is copied into a managed string by the marshaler, and status text is
        /// returned only this way.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(511)]
        int RequestStatus([MarshalAs(UnmanagedType.BStr)] out string status);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(513)]
        int ReadSensorInfo([MarshalAs(UnmanagedType.BStr)] out string sensorInfo);

        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(517)]
        int ReadParameters([MarshalAs(UnmanagedType.BStr)] out string xmlData);

        /// <summary>
        /// The input string is marshaled to a BSTR for the duration of the call only.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(518)]
        int WriteParameters([MarshalAs(UnmanagedType.BStr), In] string xmlData);

        /// <summary>
        /// Getter and setter share DispId 519, and both carry BStr marshaling for the value.
        /// </summary>
        [DispId(519)]
        string DeviceUUID { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(519)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(519)] [param: MarshalAs(UnmanagedType.BStr), In] set; }

        [DispId(520)]
        string PATSerial { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(520)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(520)] [param: MarshalAs(UnmanagedType.BStr), In] set; }

        [DispId(521)]
        string SensorSerial { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(521)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(521)] [param: MarshalAs(UnmanagedType.BStr), In] set; }

        [DispId(523)]
        string BatteryStrength { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(523)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(523)] [param: MarshalAs(UnmanagedType.BStr), In] set; }

        [DispId(524)]
        string Client { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(524)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(524)] [param: MarshalAs(UnmanagedType.BStr), In] set; }

        [DispId(525)]
        string PATIPAddress { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(525)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(525)] [param: MarshalAs(UnmanagedType.BStr), In] set; }

        /// <summary>
        /// Read-only. Without MarshalAs, the bool uses default COM marshaling as VARIANT_BOOL.
        /// </summary>
        [DispId(528)]
        bool IsInUseByAnyClient { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(528)] get; }

        [DispId(529)]
        bool IsPairedToUs { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(529)] get; }

        [DispId(536)]
        string LastKnownClient { [MethodImpl(MethodImplOptions.InternalCall)] [DispId(536)] [return: MarshalAs(UnmanagedType.BStr)] get; [MethodImpl(MethodImplOptions.InternalCall)] [DispId(536)] [param: MarshalAs(UnmanagedType.BStr), In] set; }

        /// <summary>
        /// The int dataID passed here uses the same key type that ReadData and the event delegate
        /// use.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(537)]
        int RequestData([In] int dataID);

        /// <summary>
        /// UnmanagedType.Struct on object marshals data as a VARIANT, so callers must check its
        /// runtime type before use.
        /// </summary>
        [MethodImpl(MethodImplOptions.InternalCall)]
        [DispId(538)]
        int ReadData([In] int dataID, [MarshalAs(UnmanagedType.Struct)] out object data, [MarshalAs(UnmanagedType.BStr)] out string metaData);
    }

    /// <summary>
    /// Progress can be derived as numBytesReceived / totalBytes; for example, 512 and 2048 give
    /// 0.25.
    /// </summary>
    public delegate void _IPritenorDeviceEvents_OnDataReceivedEventHandler([In] int dataID, [In] int numBytesReceived, [In] int totalBytes);
}
