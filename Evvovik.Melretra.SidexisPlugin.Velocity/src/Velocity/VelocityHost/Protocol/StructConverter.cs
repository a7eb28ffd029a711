using System;
using System.Runtime.InteropServices;

namespace Evvovik.Melretra.SidexisPlugin.Velocity.VelocityHost.Protocol
{
    /// <summary>
    /// Converts the packed protocol structs to and from their bytes as they go over the wire (little-endian, the
    /// marshalled layout). Bytes shorter than the struct leave its last fields zero.
    /// </summary>
    internal static class StructConverter<T> where T : struct
    {
        public static int GetSize()
        {
            return Marshal.SizeOf(typeof(T));
        }

        public static T FromBytes(byte[] bytes)
        {
            var buffer = new byte[Math.Max(GetSize(), bytes.Length)];
            Buffer.BlockCopy(bytes, 0, buffer, 0, bytes.Length);
            var handle = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                return (T)Marshal.PtrToStructure(handle.AddrOfPinnedObject(), typeof(T));
            }
            finally
            {
                handle.Free();
            }
        }

        public static byte[] ToBytes(T value)
        {
            var bytes = new byte[GetSize()];
            var handle = GCHandle.Alloc(bytes, GCHandleType.Pinned);
            try
            {
                Marshal.StructureToPtr(value, handle.AddrOfPinnedObject(), false);
                return bytes;
            }
            finally
            {
                handle.Free();
            }
        }
    }
}
