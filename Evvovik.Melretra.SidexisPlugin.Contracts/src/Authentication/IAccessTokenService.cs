using Evvovik.Melretra.SidexisPlugin.Types.Authentication;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Authentication
{
    /// <summary>
    /// Provides functions to create and revoke access tokens.
    /// </summary>
    public interface IAccessTokenService
    {
        /// <summary>
        /// Creates a new access token.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="apiPermissions">List of granted permissions.</param>
        /// <param name="sidexisClientUid">UID of the claiming instance of evvovik.live.</param>
        /// <param name="sidexisServerUid">UID of the issuing instance of evvovik.live. This cannot be specified by the caller.</param>
        /// <returns>An access token.</returns>
        AccessTokenContainer CreateAccessToken(string user, string[] apiPermissions, string sidexisClientUid = null, string sidexisServerUid = null);

        /// <summary>
        /// Validates an access token.
        /// </summary>
        /// <param name="accessToken">The access token to be validated.</param>
        /// <returns>The ApiConsumer object describing the user and the functions he is allowed to use.</returns>
        AccessTokenContainer ValidateAccessToken(string accessToken);

        /// <summary>
        /// Revokes an access token.
        /// </summary>
        /// <param name="accessToken">The access token to be revoked.</param>
        void RevokeAccessToken(string accessToken);
    }
}
