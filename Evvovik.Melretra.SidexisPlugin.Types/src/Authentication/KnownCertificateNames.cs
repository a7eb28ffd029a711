namespace Evvovik.Melretra.SidexisPlugin.Types.Authentication
{
    /// <summary>
    /// Common names of the certificates the plugin looks up in its certificate store.
    /// </summary>
    public static class KnownCertificateNames
    {
        /// <summary>
        /// The plugin's client certificate.
        /// </summary>
        public const string IntraoralSensors = "IntraoralSensors";

        /// <summary>
        /// The root the imaging host's certificates are pinned to.
        /// </summary>
        public const string SidexisRoot = "SidexisRoot";
    }
}
