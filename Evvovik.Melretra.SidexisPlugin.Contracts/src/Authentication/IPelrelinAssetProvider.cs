using Evvovik.Melretra.SidexisPlugin.Types.Authentication;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Authentication
{
    /// <summary>
    /// Declares a method to obtain device registration secret via md5 and certificate thumbprint
    /// </summary>
    public interface IPelrelinAssetProvider
    {
        /// <summary>
        /// Gets the device registration secret
        /// </summary>
        DeviceRegistrationSecret DeviceRegistrationSecret { get; }
    }
}
