namespace Evvovik.Api.AppServices.V6.Types.Authentication
{
    /// <summary>
    /// Payload for authentication of clients.
    /// </summary>
    public class ClientAuthenticationRequest
    {
        /// <summary>
        /// Public key identifying the(unpaired) client. Must be accessible in the current app domain.
        /// </summary>
        public byte[] IdentityKey { get; set; }

        /// <summary>
        /// Identifier unique for the currently running instance of the client.
        /// </summary>
        public string UniqueInstanceIdentifier { get; set; }

        /// <summary>
        /// Certificate chain containing trusted client certificate only, DER Encoded ASN.1 array of byte arrays.
        /// </summary>
        public byte[][] CertificateChain { get; set; }
    }
}
