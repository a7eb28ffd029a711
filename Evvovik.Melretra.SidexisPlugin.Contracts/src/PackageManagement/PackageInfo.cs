/*
 * Describes a package by name and product description with an integer version.
 */
namespace Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement
{
    public class PackageInfo
    {
        public string PackageName { get; set; }
        public string ProductDescription { get; set; }
        public int Version { get; set; }
    }
}
