/*
 * Registers package resources, uploads them asynchronously, and lists known packages.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement
{
    public interface IPackageManager
    {
        bool RegisterPackage(PackageResource resource);

        Task<bool> UploadPackages();
        IEnumerable<PackageInfo> GetAllPackages();
    }
}
