/*
 * Helpers that confirm a certificate's private key can actually be opened, used before the
 * certificate is handed to the web server. Only EC and RSA keys are handled; failures surface as
 * CryptographicException and other algorithms as NotSupportedException.
 */
using System;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Kestrel
{
  public static class X509Certificate2Extensions
  {
    public static string GetSimpleName(this X509Certificate2 certificate)
    {
      return certificate.GetNameInfo(X509NameType.SimpleName, forIssuer: false);
    }

    public static void AssertAccessiblePrivateKey(this X509Certificate2 certificate)
    {
      // The key is loaded only to prove access and is disposed at once.
      certificate.GetPrivateKeyWithAccessibilityCheck().Dispose();
    }

    public static AsymmetricAlgorithm GetPrivateKeyWithAccessibilityCheck(this X509Certificate2 certificate)
    {
      if (!certificate.HasPrivateKey)
      {
        throw new CryptographicException("The certificate " + certificate.GetSimpleName() + " does not have a private key.");
      }

      AsymmetricAlgorithm key;

      // Dispatches on the public key algorithm OID: the first case is the standard EC public key
      // OID, the second RSA encryption.
      switch (certificate.PublicKey.Oid.Value)
      {
        case "1.2.840.10045.2.1":
          // Any failure opening the key is replaced by a CryptographicException naming the
          // certificate.
          try
          {
            key = certificate.GetECDsaPrivateKey();
          }
          catch
          {
            throw new CryptographicException("The certificate " + certificate.GetSimpleName() + " does not have an accessible private key.");
          }
          break;
        case "1.2.840.113549.1.1.1":
          try
          {
            key = certificate.GetRSAPrivateKey();
          }
          catch
          {
            throw new CryptographicException("The certificate " + certificate.GetSimpleName() + " does not have an accessible private key.");
          }
          break;
        default:
          throw new NotSupportedException("The key algorithm of the " + certificate.GetSimpleName() + " certificate is not supported.");
      }

      // A null return also means the key could not be loaded, and is reported the same way.
      if (key == null)
      {
        throw new CryptographicException("The certificate " + certificate.GetSimpleName() + " does not have an accessible private key.");
      }

      return key;
    }
  }
}
