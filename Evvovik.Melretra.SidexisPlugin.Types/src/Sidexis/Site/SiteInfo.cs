namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Site
{
    public class SiteInfo
    {
        /// <summary>
        /// Whether the site numbers teeth by the FDI scheme.
        /// </summary>
        public bool IsFdi { get; set; }
    }
}
