/*
 * Holds the access token, refresh token and integer expiry from authentication.
 */
namespace Evvovik.Api.AppServices.V6.Types.Authentication
{
    public class AuthenticationResult
    {
        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public int Expires { get; set; }
    }
}
