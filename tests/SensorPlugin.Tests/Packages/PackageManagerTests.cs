using System.Linq;
using Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement;
using Evvovik.Melretra.SidexisPlugin.ImageFilters;
using Evvovik.Melretra.SidexisPlugin.OmegaFilters;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Services;
using Xunit;

namespace SensorPlugin.Tests.Packages
{
    /// <summary>
    /// The packages the filter modules register for upload (their Initialize names IFilterAdapter, which Mono can't
    /// load, so the resources are registered here as they do it), read back as api/application lists them. Uploading
    /// needs the imaging-host helper, which Mono can't load either, so the manager gets none here.
    /// </summary>
    public class PackageManagerTests
    {
        private sealed class NoHelperFactory : ISidexisApiFactory
        {
            public ISidexisApiHelper CreateSidexisApiHelper() => null;
        }

        [Fact]
        public void FilterModulePackages_AreEmbedded_AndListedByTheirManifests()
        {
            var packageManager = new PackageManager(new NoHelperFactory(), new SettingsManager());
            Assert.True(packageManager.RegisterPackage(new PackageResource { Assembly = typeof(OmegaFiltersModule).Assembly, PackageName = "Evvovik.Filters.Omega.V1",
                ResourceName = "Evvovik.Melretra.SidexisPlugin.OmegaFilters.Lib.Evvovik.Filters.Omega.V1.zip" }));
            Assert.True(packageManager.RegisterPackage(new PackageResource { Assembly = typeof(ImageFiltersModule).Assembly, PackageName = "Evvovik.Melretra.Filters.ImageFilters.V1",
                ResourceName = "Evvovik.Melretra.SidexisPlugin.ImageFilters.Lib.Evvovik.Melretra.Filters.ImageFilters.V1.zip" }));

            var packages = packageManager.GetAllPackages().OrderBy(p => p.PackageName).ToList();
            Assert.Equal(new[] { 1, 1 }, packages.Select(p => p.Version));
            Assert.Equal(new[] { "Omega image filters", "Select and Supreme33 image filters" }, packages.Select(p => p.ProductDescription));
        }
    }
}
