/*
 * Forwards each resolve and registration from the modules' IContainer to the wrapped Unity
 * container, passing the optional name through, so modules given this adapter by ModuleLoader
 * register into and resolve from the service's own container.
 */
using Unity;
using Evvovik.Melretra.SidexisPlugin.Contracts.Modularity;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.App_Start
{
  /// <summary>
  /// The modules' view of the service's Unity container.
  /// </summary>
  public class UnityContainerAdapter : IContainer
  {
    private readonly IUnityContainer _container;

    public UnityContainerAdapter(IUnityContainer container)
    {
      _container = container;
    }

    /// <summary>
    /// A null name resolves the default, unnamed registration.
    /// </summary>
    public T Resolve<T>(string name = null) => _container.Resolve<T>(name);

    public void RegisterType<TInterface, TImplementation>(string name = null) where TImplementation : TInterface
      => _container.RegisterType<TInterface, TImplementation>(name);

    /// <summary>
    /// Registers T as its own singleton implementation.
    /// </summary>
    public void RegisterSingleton<T>(string name = null) => _container.RegisterSingleton<T>(name);

    public void RegisterSingleton<TInterface, TImplementation>(string name = null) where TImplementation : TInterface
      => _container.RegisterSingleton<TInterface, TImplementation>(name);
  }
}
