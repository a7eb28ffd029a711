/*
 * Carries an identity key, an instance identifier and a certificate chain held as one byte array
 * per certificate.
 */
namespace LorsaTra.Sidexis.NodeAuthentication.Client.Contracts
{
    internal class ClientAuthenticationRequest
    {
        public byte[] IdentityKey { get; set; }

        public string UniqueInstanceIdentifier { get; set; }

        public byte[][] CertificateChain { get; set; }
    }
}
