using System;

namespace Evvovik.Melretra.SidexisPlugin.Types
{
    /// <summary>
    /// Turns cipher bytes into text that can stand in an XML element, and back (Base64).
    /// </summary>
    public static class Encoder
    {
        public static string ToString(byte[] data)
        {
            return Convert.ToBase64String(data);
        }

        public static byte[] ToByteArray(string text)
        {
            return Convert.FromBase64String(text);
        }
    }
}
