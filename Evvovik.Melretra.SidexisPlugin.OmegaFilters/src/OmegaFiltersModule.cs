using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.Filter;
using Evvovik.Melretra.SidexisPlugin.Contracts.Modularity;
using Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement;
using System.ComponentModel.Composition;
using System.Reflection;

namespace Evvovik.Melretra.SidexisPlugin.OmegaFilters
{
    /// <summary>
    /// The module responsible for initializing and registering this filter with the SIDEXIS host.
    /// </summary>
    [Export(typeof(IModule))]
    public class OmegaFiltersModule : IModule
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OmegaFiltersModule));

        /// <summary>
        /// Called by the host to register types; this module only logs the call.
        /// </summary>
        /// <param name="containerProvider">The <see cref="IContainer"/> that provides
        /// registration for assemblies.</param>
        public void RegisterTypes(IContainer containerProvider)
        {
            Log.Info("OmegaFiltersModule is registering types.");
        }

        /// <summary>
        /// Initializes this filter so that it is usable and discoverable at SIDEXIS run-time.
        /// </summary>
        /// <remarks>
        /// SIDEXIS is authoritative, so <see cref="IModule.Initialize(IContainer)"/> will 
        /// be called by SIDEXIS.
        /// </remarks>
        /// <param name="containerProvider">The container that provides access to any
        /// registered assemblies.</param>
        public void Initialize(IContainer containerProvider)
        {
            Log.Info("Registering OmegaFilters Module");

            var filterRegistrar = containerProvider.Resolve<IFilterRegistrar>();
            var packageManager = containerProvider.Resolve<IPackageManager>();

            filterRegistrar.RegisterFilter(OmegaFilterAdapter.FILTER_KEY, () => { return new OmegaFilterAdapter(); });

            packageManager.RegisterPackage(new PackageResource()
            {
                Assembly = Assembly.GetExecutingAssembly(),
                PackageName = "Evvovik.Filters.Omega.V1",
                ResourceName = "Evvovik.Melretra.SidexisPlugin.OmegaFilters.Lib.Evvovik.Filters.Omega.V1.zip"
            });
        }

        /// <summary>
        /// Uninitializes this plugin.
        /// </summary>
        public void Uninitialize()
        {
            Log.Info("Uninitialize OmegaFilters Module...");
        }
    }
}
