namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Authentication
{
    /// <summary>
    /// HTTP headers of the requests Sidexis sends to the plugin.
    /// </summary>
    public static class SidexisHeaderNames
    {
        public const string SidexisAccessToken = "Sidexis-Access-Token";
        public const string SidexisClientUid = "Sidexis-Client-Uid";
        public const string SidexisServerUid = "Sidexis-Server-Uid";
    }
}
