/*
 * Splits a version into integer Major, Minor and Build parts.
 */
namespace Evvovik.Api.AppServices.V6.Types.ServerInfo
{
    public class VersionInfo
    {
        public int Major { get; set; }
        public int Minor { get; set; }
        public int Build { get; set; }
    }
}
