namespace Evvovik.Api.AppServices.V6.Types.Device
{
    using System.Collections.Generic;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Common device file name constants and helpers.
    /// </summary>
    public static class DeviceCommon
    {
        /// <summary>
        /// Each device file generation uses its own prefix; the V3 prefix has no version tag.
        /// Wildcards match the xml files of one generation.
        /// </summary>
        public const string V6DeviceFilePrefix = "V6_device_";
        public const string V6DeviceWildcardFileName = V6DeviceFilePrefix + "*.xml";
        public const string V5DeviceFilePrefix = "V5_device_";
        public const string V5DeviceWildcardFileName = V5DeviceFilePrefix + "*.xml";
        public const string V4DeviceFilePrefix = "V4_device_";
        public const string V4DeviceWildcardFileName = V4DeviceFilePrefix + "*.xml";
        public const string V3DeviceFilePrefix = "device_";
        public const string V3DeviceWildcardFileName = V3DeviceFilePrefix + "*.xml";

        /// <summary>
        /// Gets hashed connect device id.
        /// </summary>
        /// <param name="uid">Device uid as string.</param>
        /// <returns>MD5 Hash from device uid as string.</returns>
        public static string GetUidHash(string uid)
        {
            // Hashes the UTF-8 bytes of the uid with MD5 and returns 32 lowercase hex digits, two
            // per byte. For example, byte 10 becomes "0a". A null uid throws from GetBytes.
            IEnumerable<byte> inputBytes = Encoding.UTF8.GetBytes(uid);
            // The hasher is not disposed here; a new instance is created on every call.
            MD5 hasher = MD5.Create();
            byte[] hashedUidBytes = hasher.ComputeHash(inputBytes.ToArray());
            return hashedUidBytes.Aggregate(string.Empty, (curr, next) => curr + next.ToString("x2"));
        }
    }
}
