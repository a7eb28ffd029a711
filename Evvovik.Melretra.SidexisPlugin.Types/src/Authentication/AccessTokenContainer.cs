using System;

namespace Evvovik.Melretra.SidexisPlugin.Types.Authentication
{
    /// <summary>
    /// An issued access token with the data it was computed from.
    /// </summary>
    public class AccessTokenContainer
    {
        public string AccessToken { get; set; }

        /// <summary>
        /// Lifetime in seconds, counted from Created.
        /// </summary>
        public int Expires { get; set; }

        public string User { get; set; }
        public string SidexisClientUid { get; set; }
        public string SidexisServerUid { get; set; }
        public DateTime Created { get; set; }
        public string[] ApiPermissions { get; set; }
        public int Nonce { get; set; }
    }
}
