/*
 * Plugin module that the host discovers through MEF. On construction it hooks assembly resolution
 * so that dependencies shipped beside this DLL can be found. In Initialize it registers the Select
 * and Supreme33 filter adapters by key and hands the package manager a zip package embedded in
 * this assembly. RegisterTypes and Uninitialize only log.
 */
using System;
using System.ComponentModel.Composition;
using log4net;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net.Config;
using Evvovik.Melretra.SidexisPlugin.Contracts.Filter;
using Evvovik.Melretra.SidexisPlugin.Contracts.Modularity;
using Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement;

namespace Evvovik.Melretra.SidexisPlugin.ImageFilters
{
    [Export(typeof(IModule))]
    public class ImageFiltersModule : IModule
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImageFiltersModule));

        public ImageFiltersModule()
        {
            // Hooking in the constructor makes the fallback active before Initialize runs, and it
            // stays subscribed for the app domain.
            AppDomain.CurrentDomain.AssemblyResolve += AssemblyResolveHandler;
        }

        private Assembly AssemblyResolveHandler(object sender, ResolveEventArgs args)
        {
            // try to see if the assembly is actually loaded to the app domain yet and return it if so
            var assembly = AppDomain.CurrentDomain
                .GetAssemblies()
                .FirstOrDefault(a => a.FullName == args.Name);

            if (assembly != null)
            {
                return assembly;
            }

            // derive dll filename from given argument and load it from the folder of the current executing assembly
            var assemblyName = $"{args.Name.Split(',')[0]}.dll";
            var assemblyPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), assemblyName);
            // Returning null leaves the load to fail as it would without this handler.
            return File.Exists(assemblyPath) ? Assembly.LoadFile(assemblyPath) : null;
        }

        public void RegisterTypes(IContainer containerProvider)
        {
            Log.Info("ImageFiltersModule is registering types.");
        }

        public void Initialize(IContainer containerProvider)
        {
            Log.Info("Registering ImageFilters Module");
            var filterManager = containerProvider.Resolve<IFilterRegistrar>();

            var packageManager = containerProvider.Resolve<IPackageManager>();
            // Each registration takes a factory, so the registrar can create a fresh adapter on
            // demand rather than sharing one instance.
            filterManager.RegisterFilter(SelectFilterAdapter.FILTER_KEY, () => new SelectFilterAdapter());
            filterManager.RegisterFilter(Supreme33FilterAdapter.FILTER_KEY, () => new Supreme33FilterAdapter());

            packageManager.RegisterPackage(new PackageResource
            {
                Assembly = Assembly.GetExecutingAssembly(),
                PackageName = "Evvovik.Melretra.Filters.ImageFilters.V1",
                ResourceName = "Evvovik.Melretra.SidexisPlugin.ImageFilters.Lib.Evvovik.Melretra.Filters.ImageFilters.V1.zip"
            });
        }

        public void Uninitialize()
        {
            Log.Info("Uninitialize ImageFilters Module...");
        }
    }
}
