using System;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.Authentication;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;

namespace Evvovik.Melretra.SidexisPlugin.Cryptography
{
    /// <summary>
    /// Finds the plugin's certificates in the machine's X509 certificate stores by common name: the current user's
    /// Personal (My), Trusted Root and Intermediate stores, then the local machine's. Where several match, the newest
    /// certificate valid today wins. No caller names a certificate type, so one name stands for one certificate.
    /// </summary>
    public class SidexisApiCertificateStore : ISidexisApiCertificateStore
    {
        /// <summary>
        /// Common name of the certificate the plugin's own HTTPS host (api/sidexis-auth on the loopback address)
        /// serves; it must come with its private key.
        /// </summary>
        public const string SslHostName = "localhost";

        private static readonly ILog Log = LogManager.GetLogger(typeof(SidexisApiCertificateStore));

        private static readonly SidexisApiCertificateStore Instance = new SidexisApiCertificateStore();

        private static readonly StoreName[] StoreNames = { StoreName.My, StoreName.Root, StoreName.CertificateAuthority };

        /// <summary>
        /// Gets the store.
        /// </summary>
        public static SidexisApiCertificateStore GetInstance()
        {
            return Instance;
        }

        /// <inheritdoc />
        public X509Certificate2 GetCertificate(string commonName, CertificateType? certificateType = null)
        {
            return Find(commonName, false);
        }

        /// <inheritdoc />
        public X509Certificate2 GetSslHostCertificate()
        {
            return Find(SslHostName, true);
        }

        /// <summary>
        /// The identity key is the DER encoding of the identity's certificate, the form in which the node
        /// authentication client also sends its certificate chain.
        /// </summary>
        public byte[] GetIdentityKey(string identityName, CertificateType? certificateType = null)
        {
            return GetCertificate(identityName, certificateType)?.Export(X509ContentType.Cert);
        }

        private static X509Certificate2 Find(string commonName, bool withPrivateKey)
        {
            var now = DateTime.Now;
            foreach (var location in new[] { StoreLocation.CurrentUser, StoreLocation.LocalMachine })
            {
                foreach (var storeName in StoreNames)
                {
                    using (var store = new X509Store(storeName, location))
                    {
                        try
                        {
                            store.Open(OpenFlags.ReadOnly | OpenFlags.OpenExistingOnly);
                        }
                        catch (CryptographicException)
                        {
                            // A store this user or machine does not have holds nothing.
                            continue;
                        }

                        var certificate = store.Certificates.Cast<X509Certificate2>()
                            .Where(c => c.GetNameInfo(X509NameType.SimpleName, false) == commonName
                                        && c.NotBefore <= now && now <= c.NotAfter && (!withPrivateKey || c.HasPrivateKey))
                            .OrderByDescending(c => c.NotBefore)
                            .FirstOrDefault();
                        if (certificate != null)
                        {
                            return certificate;
                        }
                    }
                }
            }

            Log.ErrorFormat("Certificate {0} was not found in the certificate stores", commonName);
            return null;
        }
    }
}
