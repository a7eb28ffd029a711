namespace Evvovik.Melretra.SidexisPlugin.Types.Authentication
{
    /// <summary>
    /// A caller authenticated by user id and API key, with the roles it was granted.
    /// </summary>
    public class ApiConsumer
    {
        public string UserId { get; set; }
        public string[] Roles { get; set; }
    }
}
