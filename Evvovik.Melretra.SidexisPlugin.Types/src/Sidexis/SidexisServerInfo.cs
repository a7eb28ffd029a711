namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis
{
    /// <summary>
    /// A Sidexis server found by the network scan. Two infos with the same host name, URL and IP
    /// address are equal, so a server found again by a later scan is kept once in a set.
    /// </summary>
    public class SidexisServerInfo
    {
        public string Hostname { get; set; }
        public string Url { get; set; }
        public string IpAddress { get; set; }

        public override bool Equals(object obj)
        {
            return obj is SidexisServerInfo other && Hostname == other.Hostname && Url == other.Url && IpAddress == other.IpAddress;
        }

        public override int GetHashCode()
        {
            return (Hostname + "|" + Url + "|" + IpAddress).GetHashCode();
        }
    }
}
