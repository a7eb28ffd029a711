/*
 * Minimal container: interfaces are mapped to implementations plainly or as singletons, optionally
 * under a name, and resolved by type and name.
 */
namespace Evvovik.Melretra.SidexisPlugin.Contracts.Modularity
{
    public interface IContainer
    {
        T Resolve<T>(string name = null);
        void RegisterType<TInterface, TImplementation>(string name = null) where TImplementation : TInterface;
        void RegisterSingleton<T>(string name = null);
        void RegisterSingleton<TInterface, TImplementation>(string name = null) where TImplementation : TInterface;
    }
}
