using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.IO;
using System.Linq;
using System.Reflection;
using log4net;
using Unity;
using Evvovik.Melretra.SidexisPlugin.Contracts.Modularity;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.App_Start
{
  /// <summary>
  /// Loads the plugin assemblies beside the exe (those built against the contracts), so that Web API finds their
  /// controllers, and runs the [Export(typeof(IModule))] modules they hold.
  /// </summary>
  public static class ModuleLoader
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(ModuleLoader));
    private static readonly List<IModule> Modules = new List<IModule>();
    private static CompositionContainer _composition;

    public static void LoadModules(IUnityContainer unityContainer)
    {
      var contractsName = typeof(IModule).Assembly.GetName().Name;
      var catalog = new AggregateCatalog();
      foreach (var path in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory, "*.dll"))
      {
        try
        {
          var assembly = Assembly.LoadFrom(path);
          if (assembly.GetReferencedAssemblies().Any(reference => reference.Name == contractsName))
          {
            // Only the classes marked [Export]: MEF reflects every member of the types it is given, and under Mono
            // a type with a WPF type in a member's signature (such as a filter adapter) can't be reflected.
            catalog.Catalogs.Add(new TypeCatalog(assembly.GetTypes().Where(type => type.IsDefined(typeof(ExportAttribute), false))));
          }
        }
        catch (Exception e)
        {
          Log.Debug($"Skipping {path}: {e.Message}");
        }
      }

      _composition = new CompositionContainer(catalog);
      var container = new UnityContainerAdapter(unityContainer);
      foreach (var module in _composition.GetExportedValues<IModule>())
      {
        Log.Info($"Loading module {module.GetType().FullName}");
        module.RegisterTypes(container);
        Modules.Add(module);
      }

      foreach (var module in Modules)
      {
        try
        {
          module.Initialize(container);
        }
        catch (Exception e)
        {
          Log.Error($"Exception while initializing module {module.GetType().FullName}", e);
        }
      }
    }

    public static void UninitializeModules()
    {
      foreach (var module in Modules)
      {
        try
        {
          module.Uninitialize();
        }
        catch (Exception e)
        {
          Log.Error($"Exception while uninitializing module {module.GetType().FullName}", e);
        }
      }

      Modules.Clear();
      _composition?.Dispose();
    }
  }
}
