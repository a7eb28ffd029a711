/*
 * Sends both current tokens together to request a renewed authentication.
 */
namespace Evvovik.Api.AppServices.V6.Types.Authentication
{
    public class RefreshAuthenticationRequest
    {
        public string AccessToken { get; set; }

        public string RefreshToken { get; set; }
    }
}
