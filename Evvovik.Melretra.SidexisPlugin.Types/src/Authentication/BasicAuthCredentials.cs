namespace Evvovik.Melretra.SidexisPlugin.Types.Authentication
{
    /// <summary>
    /// A user id with its API key.
    /// </summary>
    public class BasicAuthCredentials
    {
        public BasicAuthCredentials(string userId, string apiKey)
        {
            UserId = userId;
            ApiKey = apiKey;
        }

        public string UserId { get; }
        public string ApiKey { get; }
    }
}
