/*
 * Describes a network folder by UNC path, drive letter, size in gigabytes and a remote flag.
 */
namespace Evvovik.Api.AppServices.V6.Types.Telemetry
{
    public class NetworkFolderInfo
    {
        public bool IsRemote { get; set; }
        public float SizeInGigabytes { get; set; }
        public string UncPath { get; set; }
        public string DriveLetter { get; set; }
    }
}
