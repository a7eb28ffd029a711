/*
 * Maps the JSON fields AccessToken, RefreshToken and Expires onto properties, with Expires held as
 * an integer.
 */
namespace LorsaTra.Sidexis.NodeAuthentication.Client.Contracts
{
    using System.Text.Json.Serialization;

    internal class AuthenticationResult
    {
        [JsonPropertyName("AccessToken")]
        public string AccessToken { get; set; }

        [JsonPropertyName("RefreshToken")]
        public string RefreshToken { get; set; }

        [JsonPropertyName("Expires")]
        public int Expires { get; set; }
    }
}
