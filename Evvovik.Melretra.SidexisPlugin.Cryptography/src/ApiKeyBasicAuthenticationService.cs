using System.Linq;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.Authentication;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;

namespace Evvovik.Melretra.SidexisPlugin.Cryptography
{
  /// <summary>
  /// Checks a user id and API key against the two credential pairs of PelrelinAsset.config. The acquisition pair
  /// gets the roles of an acquisition client, the configuration pair those of the device settings and the dose
  /// estimation settings.
  /// </summary>
  public class ApiKeyBasicAuthenticationService : IApiKeyBasicAuthenticationService
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(ApiKeyBasicAuthenticationService));

    private static readonly string[] AcquisitionRoles =
      { "pelrelin.devices", "pelrelin.images", "pelrelin.filters", "s4sp.sidexis", "s4sp.rescue", "s4sp.devices" };

    private static readonly string[] ConfigurationRoles =
      { "s4sp.sidexis", "s4sp.devices", "s4sp.rescue", "s4sp.upgrade", "s4sp.dose" };

    private readonly PelrelinAssetConfiguration _configuration = new PelrelinAssetConfiguration();

    public ApiKeyBasicAuthenticationService()
    {
      _configuration.LoadConfiguration();
    }

    public ApiConsumer AuthenticateKey(string userId, string apiKey)
    {
      if (Matches(_configuration.AcquisitionCredentials, userId, apiKey))
        return new ApiConsumer { UserId = userId, Roles = AcquisitionRoles.ToArray() };
      if (Matches(_configuration.ConfigurationCredentials, userId, apiKey))
        return new ApiConsumer { UserId = userId, Roles = ConfigurationRoles.ToArray() };
      log.WarnFormat("Invalid API key for user {0}", userId);
      return null;
    }

    private static bool Matches(BasicAuthCredentials credentials, string userId, string apiKey)
    {
      return !string.IsNullOrEmpty(credentials.ApiKey) && credentials.UserId == userId && credentials.ApiKey == apiKey;
    }
  }
}
