using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using System.Security.Cryptography.X509Certificates;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Authentication
{
    /// <summary>
    /// Defines methods to retrive a certificate from the certificate store
    /// </summary>
    public interface ISidexisApiCertificateStore
    {

        /// <summary>
        /// Gets a certificate by its common name
        /// </summary>
        X509Certificate2 GetCertificate(string commonName, CertificateType? certificateType = null);

        /// <summary>
        /// Gets the Api host certificate
        /// </summary>
        /// <returns></returns>
        X509Certificate2 GetSslHostCertificate();

        /// <summary>
        /// Gets an identity key defines by username
        /// </summary>
        /// <param name="identityName">Name of the identity</param>
        /// <param name="certificateType">The optional certificate type</param>
        /// <returns>The identity key</returns>
        byte[] GetIdentityKey(string identityName, CertificateType? certificateType = null);
    }
}
