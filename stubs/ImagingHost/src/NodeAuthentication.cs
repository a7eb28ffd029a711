// Part of the imaging host stand-in: the host's node authentication. A node proves itself with its TLS client
// certificate, which must chain to the host's root through the CertificateChain it sends, and names itself with
// an identity key: the DER of an identity certificate issued under the same root, whose common name up to '['
// is the first part of the node's UniqueInstanceIdentifier. It then gets an access token (valid for the token
// lifetime) and a refresh token that trades the pair for a new one until the session is revoked.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Evvovik.Api.AppServices.V6.Types.Authentication;

namespace ImagingHost
{
    internal sealed class NodeAuthentication
    {
        private readonly X509Certificate2 _root;
        private readonly TimeSpan _tokenLifetime;
        private readonly bool _issuesRefreshTokens;
        private readonly List<Session> _sessions = new List<Session>();

        public NodeAuthentication(X509Certificate2 root, X509Certificate2 intermediate, TimeSpan tokenLifetime, bool issuesRefreshTokens)
        {
            _root = root;
            _tokenLifetime = tokenLifetime;
            _issuesRefreshTokens = issuesRefreshTokens;
            IntermediateCertificates = intermediate.RawData;
        }

        /// <summary>The DER of the certificate that issued the host's TLS certificate.</summary>
        public byte[] IntermediateCertificates { get; }

        /// <summary>Returns the tokens of a new session, or null when the node is not accepted.</summary>
        public AuthenticationResult Authenticate(ClientAuthenticationRequest request, X509Certificate2 clientCertificate)
        {
            try
            {
                var chain = (request?.CertificateChain ?? new byte[0][]).Select(data => new X509Certificate2(data)).ToArray();
                if (string.IsNullOrEmpty(request?.UniqueInstanceIdentifier) || clientCertificate == null
                    || !ChainsToRoot(clientCertificate, chain) || !IsIdentityOf(request.IdentityKey, request.UniqueInstanceIdentifier))
                {
                    return null;
                }
            }
            catch (CryptographicException)
            {
                return null;
            }

            return Issue(new Session());
        }

        /// <summary>Returns new tokens for the session that holds both tokens, or null.</summary>
        public AuthenticationResult Refresh(RefreshAuthenticationRequest request)
        {
            lock (_sessions)
            {
                var session = _sessions.FirstOrDefault(s => request != null && s.AccessToken == request.AccessToken && s.RefreshToken == request.RefreshToken);
                return session == null ? null : Issue(session);
            }
        }

        /// <summary>Ends the session of the access token, expired or not.</summary>
        public bool Revoke(string accessToken)
        {
            lock (_sessions)
            {
                return _sessions.RemoveAll(s => s.AccessToken == accessToken) > 0;
            }
        }

        public bool IsValid(string accessToken)
        {
            lock (_sessions)
            {
                return _sessions.Any(s => s.AccessToken == accessToken && s.AccessTokenExpires > DateTime.UtcNow);
            }
        }

        private AuthenticationResult Issue(Session session)
        {
            lock (_sessions)
            {
                session.AccessToken = NewToken();
                session.RefreshToken = NewToken();
                session.AccessTokenExpires = DateTime.UtcNow + _tokenLifetime;
                if (!_sessions.Contains(session))
                {
                    _sessions.Add(session);
                }

                return new AuthenticationResult { AccessToken = session.AccessToken, RefreshToken = _issuesRefreshTokens ? session.RefreshToken : null, Expires = (int)_tokenLifetime.TotalSeconds };
            }
        }

        private bool IsIdentityOf(byte[] identityKey, string uniqueInstanceIdentifier)
        {
            if (identityKey == null || identityKey.Length == 0)
            {
                return false;
            }

            var identity = new X509Certificate2(identityKey);
            return ChainsToRoot(identity, new X509Certificate2[0])
                && identity.GetNameInfo(X509NameType.SimpleName, false).Split('[')[0] == uniqueInstanceIdentifier.Split('.')[0];
        }

        private bool ChainsToRoot(X509Certificate2 certificate, X509Certificate2[] intermediates)
        {
            using (var chain = new X509Chain())
            {
                chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                chain.ChainPolicy.VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority;
                chain.ChainPolicy.ExtraStore.Add(_root);
                chain.ChainPolicy.ExtraStore.AddRange(intermediates);
                return chain.Build(certificate)
                    && chain.ChainElements[chain.ChainElements.Count - 1].Certificate.RawData.SequenceEqual(_root.RawData);
            }
        }

        private static string NewToken()
        {
            var bytes = new byte[32];
            using (var random = RandomNumberGenerator.Create())
            {
                random.GetBytes(bytes);
            }

            return Convert.ToBase64String(bytes);
        }

        private sealed class Session
        {
            public string AccessToken;
            public string RefreshToken;
            public DateTime AccessTokenExpires;
        }
    }
}
