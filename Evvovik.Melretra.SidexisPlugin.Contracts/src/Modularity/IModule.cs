/*
 * Module lifecycle: register types, initialize with the container, then uninitialize.
 */
namespace Evvovik.Melretra.SidexisPlugin.Contracts.Modularity
{
    public interface IModule
    {
        void RegisterTypes(IContainer container);
        void Initialize(IContainer container);
        void Uninitialize();
    }
}
