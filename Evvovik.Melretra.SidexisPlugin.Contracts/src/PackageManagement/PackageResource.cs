/*
 * Points to a package as a named resource inside an assembly. ManifestInfo holds an integer
 * version and a product description.
 */
using System.Reflection;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement
{
    public class PackageResource
    {
        public string PackageName { get; set; }
        public Assembly Assembly { get; set; }
        public string ResourceName { get; set; }
    }

    public class ManifestInfo
    {
        public int Version { get; set; }
        public string ProductDescription { get; set; }
    }
}
