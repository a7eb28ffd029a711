namespace Evvovik.Api.AppServices.V6.Types.Environment
{
    /// <summary>
    /// This class contains information to be sent as HTTP request header to the apiserver.
    /// It informs of the API client's properties.
    /// </summary>
    public class ClientInformation
    {
        /// <summary>
        /// Client app id.
        /// Submitted in http header id.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Client app version.
        /// submitted in http header version.
        /// </summary>
        public string Version { get; set; }

        /// <summary>
        /// Client machine hostname.
        /// Submitted in http header hostname.
        /// </summary>
        public string HostName { get; set; }
    }
}
