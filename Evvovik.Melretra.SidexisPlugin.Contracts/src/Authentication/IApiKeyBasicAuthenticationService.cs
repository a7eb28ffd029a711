using Evvovik.Melretra.SidexisPlugin.Types.Authentication;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Authentication
{
    /// <summary>
    /// Provides authentication services using a user id and an API key
    /// </summary>
    public interface IApiKeyBasicAuthenticationService
    {

        /// <summary>
        /// Verifies the given api key and returns an ApiConsumer with the resulting permissions
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="apiKey"></param>
        /// <returns>ApiConsumer</returns>
        ApiConsumer AuthenticateKey(string userId, string apiKey);
    }
}
