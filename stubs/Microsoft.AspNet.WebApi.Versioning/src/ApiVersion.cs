// Stand-in for the Microsoft.AspNet.WebApi.Versioning package, which no registry here serves: an API version
// "major[.minor]" as the controllers declare it and the URLs carry it.
using System;

namespace Microsoft.Web.Http
{
    public sealed class ApiVersion : IEquatable<ApiVersion>
    {
        public ApiVersion(int majorVersion, int minorVersion)
        {
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
        }

        public int MajorVersion { get; }

        public int MinorVersion { get; }

        /// <summary>
        /// Parses only "major" or "major.minor" with non-negative whole numbers, so "1" gives 1.0
        /// and "2.1" gives 2.1; the package's ApiVersion also accepts a group date and a status
        /// suffix such as "1.0-beta", which this stub rejects.
        /// </summary>
        public static bool TryParse(string text, out ApiVersion version)
        {
            version = null;
            var parts = (text ?? string.Empty).Split('.');
            if (parts.Length > 2 || !int.TryParse(parts[0], out var major) || major < 0)
            {
                return false;
            }

            var minor = 0;
            if (parts.Length == 2 && (!int.TryParse(parts[1], out minor) || minor < 0))
            {
                return false;
            }

            version = new ApiVersion(major, minor);
            return true;
        }

        public static ApiVersion Parse(string text)
        {
            if (!TryParse(text, out var version))
            {
                throw new FormatException("'" + text + "' is not an API version.");
            }

            return version;
        }

        public bool Equals(ApiVersion other) => other != null && other.MajorVersion == MajorVersion && other.MinorVersion == MinorVersion;

        public override bool Equals(object obj) => Equals(obj as ApiVersion);

        public override int GetHashCode() => MajorVersion * 397 ^ MinorVersion;

        public override string ToString() => MajorVersion + "." + MinorVersion;
    }
}
