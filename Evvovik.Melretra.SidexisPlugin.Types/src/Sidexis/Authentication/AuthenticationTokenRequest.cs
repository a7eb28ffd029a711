namespace Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Authentication
{
    /// <summary>
    /// Sidexis asks for an access token; the intermediate certificates complete the chain of its
    /// client certificate.
    /// </summary>
    public class AuthenticationTokenRequest
    {
        public byte[] IntermediateCertificates { get; set; }
        public DeviceAuthenticationReason Reason { get; set; }
    }
}
