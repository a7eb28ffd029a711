/*
 * Bundles the running version string, whether a newer release exists, and that release.
 */
namespace Evvovik.Melretra.SidexisPlugin.Contracts.Application
{
    public class ApplicationUpdateInfo
    {
        public bool IsNewerVersionAvailable { get; set; }
        public string CurrentVersion { get; set; }
        public ApplicationRelease Release { get; set; }
    }
}
