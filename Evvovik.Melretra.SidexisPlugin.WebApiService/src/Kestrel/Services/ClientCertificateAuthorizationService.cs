/*
 * Decides whether a client certificate is accepted by building its chain and requiring that the
 * chain end in one of two pinned root certificates. The pinned roots are loaded once from the
 * certificate store in the constructor and reused both as extra chain material and as the
 * comparison set. For certificates whose issuer mentions Sidexis, intermediates come from the
 * caller or, when absent, from the Sidexis API helper.
 */
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.Authentication;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Kestrel.Services
{
  public class ClientCertificateAuthorizationService
  {
    private readonly ISidexisApiHelper _sidexisApiHelper;
    private readonly ISidexisApiCertificateStore _sidexisApiCertificateStore;
    private readonly X509Certificate2Collection _pinnedCertificateAuthorities;
    /// <summary>
    /// Well-known extended key usage OID for TLS client authentication, which the chain policy
    /// requires the certificate to carry.
    /// </summary>
    private readonly Oid _clientCertificateOid = new Oid("1.3.6.1.5.5.7.3.2");

    private static readonly ILog Log = LogManager.GetLogger(
      System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public ClientCertificateAuthorizationService(ISidexisApiHelper sidexisApiHelper, ISidexisApiCertificateStore sidexisApiCertificateStore)
    {
      _sidexisApiHelper = sidexisApiHelper;
      _sidexisApiCertificateStore = sidexisApiCertificateStore;
      // Read once, so certificate store changes after construction are not seen by this instance.
      _pinnedCertificateAuthorities = GetPinnedRootCertificates();
    }

    public async Task<bool> ValidateCertificate(X509Certificate2 clientCertificate, X509Certificate2Collection intermediateCertificates)
    {
      if (clientCertificate == null)
      {
        Log.Error("No client certificate was supplied to ValidateCertificate");
        return false;
      }

      using var clientChain = new X509Chain
      {
        ChainPolicy = await BuildChainPolicy(clientCertificate, intermediateCertificates)
      };

      // The build can succeed with a root outside the machine trust store because the policy
      // allows unknown authorities; acceptance is then decided by the pinning check below.
      var chainBuilt = clientChain.Build(clientCertificate);

      if (chainBuilt)
      {
        // The last chain element is the top of the built chain, normally the self-signed root.
        var rootInChain = clientChain.ChainElements[clientChain.ChainElements.Count - 1].Certificate;

        if (IsPinnedAuthority(rootInChain))
        {
          Log.Info($"Certificate accepted, authorizing request for client certificate: {clientCertificate.SubjectName.Name}");
          return true;
        }

        Log.Error("Certificate is valid, but not from an accepted authority.");
      }
      else
      {
        Log.Error("Certificate chain is invalid");
      }

      return false;
    }

    /// <summary>
    /// Compares raw encoded bytes, so only an exact copy of a pinned certificate matches; another
    /// root with the same subject does not.
    /// </summary>
    private bool IsPinnedAuthority(X509Certificate2 rootInChain)
    {
      var rootData = rootInChain.RawData;
      return _pinnedCertificateAuthorities
        .Cast<X509Certificate2>()
        .Any(ca => ca != null && ca.RawData.SequenceEqual(rootData));
    }

    private X509Certificate2Collection GetPinnedRootCertificates()
    {
      return new X509Certificate2Collection
      {
        _sidexisApiCertificateStore.GetCertificate(KnownCertificateNames.IntraoralSensors),
        _sidexisApiCertificateStore.GetCertificate(KnownCertificateNames.SidexisRoot),
      };
    }

    private async Task<X509ChainPolicy> BuildChainPolicy(X509Certificate2 certificate, X509Certificate2Collection intermediateCertificates)
    {
      // With RevocationMode set to NoCheck, no revocation lists are consulted for any chain
      // element.
      var policy = new X509ChainPolicy
      {
        RevocationFlag = X509RevocationFlag.EntireChain,
        RevocationMode = X509RevocationMode.NoCheck,
      };

      // Lets a chain ending in a root outside the machine trust store still build, so the pinned
      // roots need not be installed there.
      policy.VerificationFlags |= X509VerificationFlags.AllowUnknownCertificateAuthority;
      policy.ApplicationPolicy.Add(_clientCertificateOid);
      policy.ExtraStore.AddRange(_pinnedCertificateAuthorities);

      //If Sidexis-issued cert, grab intermediaries:
      if (certificate.Issuer.Contains("Sidexis"))
      {
        // Intermediates are fetched from the Sidexis API only when the caller passed none; the
        // issuer test above is a case-sensitive substring match.
        if (intermediateCertificates == null)
        {
          Log.Info("Intermediate certificates not found, requesting from Sidexis...");
          intermediateCertificates = await _sidexisApiHelper.GetIntermediateCertificates();
        }

        // A null or empty result leaves the extra store holding just the pinned roots.
        if (intermediateCertificates?.Count > 0)
        {
          policy.ExtraStore.AddRange(intermediateCertificates);
        }
      }

      return policy;
    }
  }
}
