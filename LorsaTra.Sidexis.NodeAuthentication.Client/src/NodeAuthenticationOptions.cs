/*
 * Groups the settings a node needs to authenticate: instance identifier, client certificate,
 * pinned certificates, identity key and controller address. The constructor throws
 * ArgumentNullException naming the parameter for any null argument, and the values are exposed
 * through get-only properties.
 */
namespace LorsaTra.Sidexis.NodeAuthentication.Client
{
    using System;
    using System.Security.Cryptography.X509Certificates;

    public class NodeAuthenticationOptions
    {
        public NodeAuthenticationOptions(string uniqueInstanceIdentifier,
            X509Certificate2 clientCertificate, X509Certificate2Collection pinnedCertificates,
            byte[] identityKey, Uri authenticationController)
        {
            this.UniqueInstanceIdentifier = uniqueInstanceIdentifier ?? throw new ArgumentNullException(nameof(uniqueInstanceIdentifier));
            this.ClientCertificate = clientCertificate ?? throw new ArgumentNullException(nameof(clientCertificate));
            this.AuthenticationController = authenticationController ?? throw new ArgumentNullException(nameof(authenticationController));
            this.PinnedCertificates = pinnedCertificates ?? throw new ArgumentNullException(nameof(pinnedCertificates));
            // Only null is checked, so empty arrays or collections are accepted as given.
            this.IdentityKey = identityKey ?? throw new ArgumentNullException(nameof(identityKey));
        }

        public Uri AuthenticationController { get; }

        public string UniqueInstanceIdentifier { get; }

        public X509Certificate2Collection PinnedCertificates { get; }

        public X509Certificate2 ClientCertificate { get; }

        public byte[] IdentityKey { get; }
    }
}
