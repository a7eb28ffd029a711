/*
 * Pairs the current access token with its refresh token.
 */
namespace LorsaTra.Sidexis.NodeAuthentication.Client.Contracts
{
    internal class RefreshAuthenticationRequest
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }
}
