namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Authentication
{
    public class AuthenticationTokenResponse
    {
        public string AccessToken { get; set; }

        /// <summary>
        /// Lifetime of the token in seconds.
        /// </summary>
        public int Expires { get; set; }
    }
}
