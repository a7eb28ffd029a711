/*
 * Adds mutual-TLS pinning and bearer-token handling to an intercepting HTTP client for a node
 * authentication service. The constructor checks that the client certificate chains under the
 * pinned certificates and keeps the DER bytes of its issuer chain. InitializeAsync must then fetch
 * the server's intermediate certificates: until that succeeds, the server-certificate callback
 * lets only that one request through, and only on a connection that is not reused. After that, a
 * server certificate is accepted only if its built chain ends in a root that is byte-identical to
 * a pinned certificate. Authenticate, refresh and revoke share one token container guarded by a
 * single-slot semaphore. Requests without an Authorization header get the current access token
 * attached, with at most one re-authentication retry on a 401.
 */
namespace LorsaTra.Sidexis.NodeAuthentication.Client
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Net.Security;
    using System.Security;
    using System.Security.Cryptography.X509Certificates;
    using System.Text;
    using System.Text.Json;
    using System.Threading;
    using System.Threading.Tasks;
    using Contracts;

    /// <summary>
    /// Expected order of use is construct, await InitializeAsync until it returns a success status,
    /// then AuthenticateAsync. Ordinary requests sent before authenticating do not log in by
    /// themselves. They go out without a bearer header, and a 401 comes back unchanged because no
    /// token container exists yet.
    /// </summary>
    public class NodeAuthenticationHttpClient : InterceptingHttpClient
    {
        private const string BEARER_TOKEN_SCHEME = "Bearer";
        /// <summary>
        /// DER encodings of the client certificate's chain above the leaf, in leaf-to-root order,
        /// so the direct issuer comes first and the root last. They are sent with every
        /// authenticateClient request.
        /// </summary>
        private readonly byte[][] _clientCertificateValidationChain;
        /// <summary>
        /// Single-slot async lock guarding all token operations. SemaphoreSlim is not reentrant, so
        /// code that holds it must call the Try* helpers and DoSendAsync directly. Going through
        /// the public methods or OnSendAsync would make it wait on itself.
        /// </summary>
        private readonly SemaphoreSlim _authenticationMutex = new SemaphoreSlim(1);
        /// <summary>
        /// Current tokens; null means not authenticated. It is replaced whole on a successful
        /// authenticate or refresh, and set to null on a 401 from refresh or on a successful or 401
        /// revoke.
        /// </summary>
        private SecurityTokenContainer _securityTokenContainer;
        /// <summary>
        /// Volatile because the certificate callback may read it on another thread. It is true only
        /// while InitializeAsync runs, and it opens the pre-initialization path in the callback.
        /// </summary>
        private volatile bool _isInitializing;
        /// <summary>
        /// Set once intermediate certificates have loaded. From then on the callback performs full
        /// pinned validation and DoSendAsync enforces _isValidCertificate.
        /// </summary>
        private volatile bool _isInitialized;
        /// <summary>
        /// Set by the callback when a server certificate passes validation. It is only ever set,
        /// never cleared, for the life of the instance.
        /// </summary>
        private volatile bool _isValidCertificate;
        private volatile bool _isDisposed;

        public NodeAuthenticationHttpClient(NodeAuthenticationOptions options)
            : this(options, new HttpClientHandler())
        {
        }

        /// <summary>
        /// The client certificate is validated before the handler is configured. A certificate
        /// whose chain does not build with an acceptable status therefore throws
        /// InvalidOperationException from the constructor.
        /// </summary>
        public NodeAuthenticationHttpClient(NodeAuthenticationOptions options, HttpMessageHandler handler)
            : base(handler)
        {
            Options = options ?? throw new ArgumentNullException(nameof(options));
            EnsureValidClientCertificate(
                options.ClientCertificate /* in */,
                options.PinnedCertificates /* in */,
                out this._clientCertificateValidationChain /* out */);
            this.ClientHandler.ClientCertificates.Add(Options.ClientCertificate);
            // Manual mode makes the handler present the certificate added above instead of
            // choosing one from the user's store.
            this.ClientHandler.ClientCertificateOptions = ClientCertificateOption.Manual;
            // Sends every server certificate the handler receives through
            // OnServerCertificateValidation, which makes the accept or reject decision.
            this.ClientHandler.ServerCertificateCustomValidationCallback += OnServerCertificateValidation;
        }

        protected NodeAuthenticationOptions Options { get; }

        /// <summary>
        /// Filled by InitializeAsync and added to the extra store whenever a server chain is built.
        /// </summary>
        protected virtual X509Certificate2Collection ServerIntermediateCertificates { get; set; }

        public virtual bool IsAuthenticated => _securityTokenContainer != null;

        /// <summary>
        /// Treats the token as expired 10 seconds before its nominal end. For example, a validity
        /// of 300 s makes this true from an age of 290 s. It is also true when no tokens are held.
        /// </summary>
        public virtual bool IsAccessTokenExpired =>
            _securityTokenContainer == null || _securityTokenContainer.Age >=
            _securityTokenContainer.ValidityPeriod.Subtract(TimeSpan.FromSeconds(10));

        /// <summary>
        /// Returns a synthetic response that carries only the status and reason of the
        /// intermediateCertificates call. On failure the instance stays uninitialized, and the
        /// method can be called again.
        /// </summary>
        public virtual async Task<HttpResponseMessage> InitializeAsync(CancellationToken cancellationToken = default)
        {
            CheckDisposed();
            try
            {
                // Must be set before the request goes out so the callback accepts the
                // not-yet-validated server for this one request. The finally block closes that
                // window again, including on exceptions or cancellation.
                _isInitializing = true;
                (X509Certificate2Collection certificateCollection, HttpStatusCode statusCode, string message) =
                    await TryLoadServerIntermediateCertificates(cancellationToken)
                        .ConfigureAwait(continueOnCapturedContext: false);
                if (certificateCollection != null)
                {
                    ServerIntermediateCertificates = certificateCollection;
                    _isInitialized = true;
                }

                return new HttpResponseMessage(statusCode)
                {
                    ReasonPhrase = message
                };
            }
            finally
            {
                _isInitializing = false;
            }
        }

        /// <summary>
        /// Holding the mutex keeps a fresh login exclusive with refresh, revoke and the token read
        /// in SendAuthenticatedAsync.
        /// </summary>
        public virtual async Task<HttpResponseMessage> AuthenticateAsync(
            CancellationToken cancellationToken = default)
        {
            CheckDisposed();
            await _authenticationMutex.WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                return await TryAuthenticateClientAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                _authenticationMutex.Release();
            }
        }

        /// <summary>
        /// Locks in the same way as AuthenticateAsync; TryRevokeAuthenticationAsync decides which
        /// outcomes clear the tokens.
        /// </summary>
        public virtual async Task<HttpResponseMessage> RevokeAuthenticationAsync(
            CancellationToken cancellationToken = default)
        {
            CheckDisposed();
            await _authenticationMutex.WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                return await TryRevokeAuthenticationAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                _authenticationMutex.Release();
            }
        }

        /// <summary>
        /// Locks in the same way as AuthenticateAsync. It returns 401 or 501 without any request
        /// when there is nothing to refresh.
        /// </summary>
        public virtual async Task<HttpResponseMessage> RefreshAuthenticationAsync(
            CancellationToken cancellationToken = default)
        {
            CheckDisposed();
            await _authenticationMutex.WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                return await TryRefreshAuthenticationAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            }
            finally
            {
                _authenticationMutex.Release();
            }
        }

        /// <summary>
        /// Requests that already carry an Authorization header skip the token logic and reach the
        /// base path unchanged.
        /// </summary>
        protected override Task<HttpResponseMessage> OnSendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            if (IsAuthenticationHandlingRequiredForRequest(request))
            {
                return SendAuthenticatedAsync(request, cancellationToken);
            }

            return base.OnSendAsync(request, cancellationToken);
        }

        /// <summary>
        /// The default test looks only at whether an Authorization header is present; overrides can
        /// exempt other requests.
        /// </summary>
        protected virtual bool IsAuthenticationHandlingRequiredForRequest(HttpRequestMessage request)
        {
            return request.Headers.Authorization == null;
        }

        /// <summary>
        /// Returns true to accept the handshake. Before initialization it throws unless
        /// InitializeAsync is running. In that phase it accepts only the intermediateCertificates
        /// path, without examining the certificate.
        /// </summary>
        protected virtual bool OnServerCertificateValidation(HttpRequestMessage request,
            X509Certificate2 serverCertificate, X509Chain chain, SslPolicyErrors policyErrors)
        {
            X509Certificate2[] pinnedCertificates = Options.PinnedCertificates.Cast<X509Certificate2>().ToArray();
            X509Certificate2Collection serverIntermediateCertificates = ServerIntermediateCertificates;
            if (!_isInitialized)
            {
                if (!_isInitializing)
                {
                    throw new InvalidOperationException($"The instance is not properly initialized.");
                }
                else
                {
                    // ConnectionClose is a nullable bool, so only an explicit false is rejected.
                    // DoSendAsync sets it to true on every request before initialization, so
                    // requests sent through it pass this check.
                    if (request.Headers.ConnectionClose == false)
                    {
                        throw new InvalidOperationException($"The request is not properly configured. During early initialization phase connections cannot be re-used.");
                    }

                    // Only the request for the intermediate certificates goes out before they are known.
                    return request.RequestUri.AbsolutePath.EndsWith("/intermediateCertificates");
                }
            }
            // Simulate pinning for a certificate chain ...:
            X509ChainPolicy chainPolicy = new X509ChainPolicy
            {
                RevocationMode = X509RevocationMode.NoCheck,
                VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority
                // Expect that the certificate chain will contain an ambient/local root certificate (typically in the Cert:\CurrentUser\Root or in Cert:\LocalMachine\Root); 
            };
            chainPolicy.ExtraStore.AddRange(pinnedCertificates /* we trust these certificates */);
            chainPolicy.ExtraStore.AddRange(serverIntermediateCertificates /* the server told us to trust these certificates */);
            // Certificates the platform already chained from the handshake are also offered,
            // except the pinned ones (added above) and the leaf itself. They only help the builder
            // find a path; the root comparison below still decides.
            X509Certificate2[] additionalCertificates = chain.ChainElements.Cast<X509ChainElement>().Select(element => element.Certificate).Except(pinnedCertificates).Where(certificate => !certificate.Equals(serverCertificate)).ToArray();
            chainPolicy.ExtraStore.AddRange(additionalCertificates);
            using (X509Chain certificateValidationChain = new X509Chain {ChainPolicy = chainPolicy})
            {
                bool isValidCertificate = certificateValidationChain.Build(serverCertificate);
                // With unknown authorities allowed, Build succeeds for a chain whose root is not
                // in the machine store, but ChainStatus still reports UntrustedRoot. That single
                // status is the only one tolerated: UntrustedRoot plus NotTimeValid makes two
                // entries and is rejected.
                isValidCertificate = isValidCertificate && (certificateValidationChain.ChainStatus.Length == 0
                                     || certificateValidationChain.ChainStatus.Length == 1 && certificateValidationChain.ChainStatus[0].Status == X509ChainStatusFlags.UntrustedRoot);

                // ChainElements runs from leaf to root, so the last element is the top of the
                // built chain. If building stopped early, this is an intermediate, and the pinned
                // comparison below fails.
                X509Certificate2 chainRootCertificate = certificateValidationChain.ChainElements[certificateValidationChain.ChainElements.Count - 1].Certificate;
                // RawData compares the full encoded certificate byte for byte. Only a pinned
                // certificate itself matches, not another certificate that happens to share issuer
                // and serial.
                isValidCertificate = isValidCertificate && pinnedCertificates.Any(pinnedCertificate => pinnedCertificate.RawData.SequenceEqual(chainRootCertificate.RawData));
                if (isValidCertificate)
                {
                    // DoSendAsync reads this after every send.
                    _isValidCertificate = true;
                }
                return isValidCertificate;
            }
        }

        /// <summary>
        /// Before initialization every request is forced to close its connection. That satisfies
        /// the callback's ConnectionClose check, and the connection accepted without validation is
        /// not kept for later requests.
        /// </summary>
        protected override async Task<HttpResponseMessage> DoSendAsync(HttpRequestMessage request,
            CancellationToken cancellationToken)
        {
            if (!_isInitialized)
            {
                request.Headers.ConnectionClose = true;
            }

            HttpResponseMessage result = await base.DoSendAsync(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            // After initialization a response is refused unless some handshake on this instance
            // has passed pinned validation. A plain http URI, for example, involves no TLS
            // handshake and so throws here.
            if (_isInitialized && !_isValidCertificate)
            {
                throw new SecurityException($"Certificate validation was not performed properly. Connection must be assumed as tampered.");
            }

            return result;
        }

        /// <summary>
        /// Only the first call with disposing true marks the instance disposed and disposes the
        /// mutex. Later calls, and calls with disposing false, only reach the base.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && !_isDisposed)
            {
                _isDisposed = true;
                _authenticationMutex.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Sets the header under the mutex, then releases it before the network call so other
        /// requests are not serialized behind this one. A forced pass refreshes if a refresh token
        /// exists and otherwise logs in again. A failed refresh or login is returned as it is.
        /// </summary>
        private async Task<HttpResponseMessage> SendAuthenticatedAsync(HttpRequestMessage request,
            CancellationToken cancellationToken, bool forceReAuthentication = false)
        {
            await _authenticationMutex.WaitAsync(cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            try
            {
                if (forceReAuthentication)
                {
                    // First tear down the authentication context:
                    if (!string.IsNullOrEmpty(_securityTokenContainer?.RefreshToken))
                    {
                        HttpResponseMessage refreshResult = await TryRefreshAuthenticationAsync(cancellationToken)
                            .ConfigureAwait(continueOnCapturedContext: false);
                        // A failed refresh, including a 401 that has just cleared the tokens, is
                        // returned without falling back to a full login.
                        if (refreshResult.IsSuccessStatusCode == false)
                        {
                            return refreshResult;
                        }
                    }
                    else
                    {
                        HttpResponseMessage authenticationResult = await TryAuthenticateClientAsync(cancellationToken)
                            .ConfigureAwait(continueOnCapturedContext: false);
                        if (authenticationResult.IsSuccessStatusCode == false)
                        {
                            return authenticationResult;
                        }
                    }
                }

                // Set auth bearer on outgoing request:
                if (!string.IsNullOrEmpty(_securityTokenContainer?.AccessToken))
                {
                    // Overwrites any header left from the first attempt, so the retry carries the
                    // new token. With no tokens the request goes out unauthenticated.
                    request.Headers.Authorization = new AuthenticationHeaderValue(BEARER_TOKEN_SCHEME,
                        _securityTokenContainer.AccessToken);
                }
            }
            finally
            {
                _authenticationMutex.Release();
            }

            HttpResponseMessage response =
                await DoSendAsync(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

            // Detect expired Access Token and use refresh/re-creation flow if needed:
            if (response.StatusCode == HttpStatusCode.Unauthorized && forceReAuthentication == false &&
                _securityTokenContainer != null)
            {
                // Reached only when tokens were held, so a 401 on an unauthenticated request is
                // returned unchanged. Because the nested call has forceReAuthentication set, the
                // retry happens at most once.
                response.Dispose();
                return await SendAuthenticatedAsync(request, cancellationToken, forceReAuthentication: true).ConfigureAwait(continueOnCapturedContext: false);
            }

            return response;
        }

        /// <summary>
        /// Posts the identity key, instance identifier and issuer-chain bytes to
        /// authenticateClient. Its DoSendAsync call bypasses OnSendAsync, which would wait on the
        /// mutex the caller already holds. The returned response carries only status and reason,
        /// not the body with the tokens.
        /// </summary>
        private async Task<HttpResponseMessage> TryAuthenticateClientAsync(CancellationToken cancellationToken)
        {
            Debug.Assert(_authenticationMutex.CurrentCount == 0, "This method is only allowed when used in appropriate locked context!");

            var authenticationRequest = new ClientAuthenticationRequest
            {
                IdentityKey = Options.IdentityKey,
                UniqueInstanceIdentifier = Options.UniqueInstanceIdentifier,
                CertificateChain = _clientCertificateValidationChain
            };
            var request = new HttpRequestMessage(HttpMethod.Post,
                    $"{Options.AuthenticationController}/authenticateClient")
            {
                Content = new StringContent(JsonSerializer.Serialize(authenticationRequest), Encoding.UTF8,
                    mediaType: "application/json")
            };
            // Started before the request is sent and passed to the new token container, so any
            // timing it provides begins before the server issued the token.
            var watch = new Stopwatch();
            watch.Start();
            HttpResponseMessage result =
                await DoSendAsync(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            if (result.IsSuccessStatusCode)
            {
                string authenticationResponseContent =
                    await result.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);

                var clientAuthenticationResult =
                    JsonSerializer.Deserialize<AuthenticationResult>(authenticationResponseContent);

                // Expires is read as seconds; for example, 3600 gives a one-hour validity period.
                _securityTokenContainer = new SecurityTokenContainer(clientAuthenticationResult.AccessToken,
                    clientAuthenticationResult.RefreshToken, TimeSpan.FromSeconds(clientAuthenticationResult.Expires),
                    watch);
            }

            return new HttpResponseMessage(result.StatusCode)
            {
                ReasonPhrase = result.ReasonPhrase
            };
        }

        /// <summary>
        /// Returns 401 when no tokens are held and 501 when there is no refresh token, in both
        /// cases without a network call. Success replaces both tokens, a 401 clears them so
        /// IsAuthenticated turns false, and any other failure keeps the old tokens.
        /// </summary>
        private async Task<HttpResponseMessage> TryRefreshAuthenticationAsync(CancellationToken cancellationToken)
        {
            Debug.Assert(_authenticationMutex.CurrentCount == 0, "This method is only allowed when used in appropriate locked context!");

            if (_securityTokenContainer == null)
            {
                return new HttpResponseMessage(HttpStatusCode.Unauthorized)
                {
                    ReasonPhrase = "Not authorized."
                };
            }

            if (string.IsNullOrEmpty(_securityTokenContainer.RefreshToken))
            {
                return new HttpResponseMessage(HttpStatusCode.NotImplemented)
                {
                    ReasonPhrase = "Authentication refresh not supported."
                };
            }

            // Both tokens travel in the JSON body; this request gets no Authorization header.
            var authenticationRequest = new RefreshAuthenticationRequest
            {
                AccessToken = _securityTokenContainer.AccessToken,
                RefreshToken = _securityTokenContainer.RefreshToken
            };
            var request = new HttpRequestMessage(HttpMethod.Post,
                    $"{Options.AuthenticationController}/refreshAuthentication")
            {
                Content = new StringContent(JsonSerializer.Serialize(authenticationRequest), Encoding.UTF8,
                    mediaType: "application/json")
            };
            var watch = new Stopwatch();
            watch.Start();
            HttpResponseMessage result =
                await DoSendAsync(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            if (result.IsSuccessStatusCode)
            {
                string authenticationResponseContent =
                    await result.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);

                var clientAuthenticationResult =
                    JsonSerializer.Deserialize<AuthenticationResult>(authenticationResponseContent);

                _securityTokenContainer = new SecurityTokenContainer(clientAuthenticationResult.AccessToken,
                    clientAuthenticationResult.RefreshToken, TimeSpan.FromSeconds(clientAuthenticationResult.Expires),
                    watch);
            }
            else if (result.StatusCode == HttpStatusCode.Unauthorized)
            {
                _securityTokenContainer = null;
            }

            return new HttpResponseMessage(result.StatusCode)
            {
                ReasonPhrase = result.ReasonPhrase
            };
        }

        /// <summary>
        /// Treats having nothing to revoke as success. No container returns 200 at once. An empty
        /// access token also returns 200 without a request but leaves the container in place. A 401
        /// from the server clears the tokens just as success does.
        /// </summary>
        private async Task<HttpResponseMessage> TryRevokeAuthenticationAsync(CancellationToken cancellationToken)
        {
            Debug.Assert(_authenticationMutex.CurrentCount == 0, "This method is only allowed when used in appropriate locked context!");

            if (_securityTokenContainer == null)
            {
                return new HttpResponseMessage(HttpStatusCode.OK);
            }

            if (!string.IsNullOrEmpty(_securityTokenContainer?.AccessToken))
            {
                var request = new HttpRequestMessage(HttpMethod.Post,
                    $"{Options.AuthenticationController}/revokeAuthentication");
                // Set by hand because DoSendAsync is called directly and attaches no token.
                request.Headers.Authorization = new AuthenticationHeaderValue(BEARER_TOKEN_SCHEME,
                    _securityTokenContainer.AccessToken);

                HttpResponseMessage result =
                    await DoSendAsync(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);

                if (result.IsSuccessStatusCode ||
                    result.StatusCode == HttpStatusCode.Unauthorized)
                {
                    _securityTokenContainer = null;
                    return new HttpResponseMessage(HttpStatusCode.OK);
                }

                return new HttpResponseMessage(result.StatusCode)
                {
                    ReasonPhrase = result.ReasonPhrase
                };
            }

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// Sent without a token. During InitializeAsync this is the request the callback lets
        /// through. The body is a JSON byte array, which System.Text.Json reads from a base64
        /// string. Import accepts formats such as a single encoded certificate or a PKCS#7 bundle.
        /// </summary>
        private async Task<(X509Certificate2Collection intermediateCertificateCollection, HttpStatusCode status,
            string message)> TryLoadServerIntermediateCertificates(CancellationToken cancellationToken)
        {
            var request = new HttpRequestMessage(HttpMethod.Get,
                $"{Options.AuthenticationController}/intermediateCertificates");
            HttpResponseMessage result =
                await DoSendAsync(request, cancellationToken).ConfigureAwait(continueOnCapturedContext: false);
            if (result.IsSuccessStatusCode)
            {
                string authenticationResponseContent =
                    await result.Content.ReadAsStringAsync().ConfigureAwait(continueOnCapturedContext: false);

                var intermediateCertificateData =
                    JsonSerializer.Deserialize<byte[]>(authenticationResponseContent);

                var intermediateCertificateCollection = new X509Certificate2Collection();
                intermediateCertificateCollection.Import(intermediateCertificateData);
                return (intermediateCertificateCollection, result.StatusCode, result.ReasonPhrase);
            }

            // A null collection leaves InitializeAsync uninitialized.
            return (null, result.StatusCode, result.ReasonPhrase);
        }

        /// <summary>
        /// Builds the client certificate's chain with the pinned certificates as extra material. It
        /// accepts only an empty status list or a lone UntrustedRoot, and otherwise throws.
        /// </summary>
        private static void EnsureValidClientCertificate(X509Certificate2 clientCertificate,
            X509Certificate2Collection pinnedCertificates, out byte[][] clientCertificateValidationChain)
        {
            // Simulate pinning for a certificate chain ...:
            X509ChainPolicy chainPolicy = new X509ChainPolicy
            {
                RevocationMode = X509RevocationMode.NoCheck,
                VerificationFlags = X509VerificationFlags.AllowUnknownCertificateAuthority
                // Expect that the certificate chain will contain an ambient/local root certificate (typically in the Cert:\CurrentUser\Root or in Cert:\LocalMachine\Root); 
            };
            chainPolicy.ExtraStore.AddRange(pinnedCertificates /* we trust these certificates */);
            using (X509Chain certificateValidationChain = new X509Chain {ChainPolicy = chainPolicy})
            {
                bool isClientCertificate = certificateValidationChain.Build(clientCertificate);
                isClientCertificate = isClientCertificate && (certificateValidationChain.ChainStatus.Length == 0
                                          || certificateValidationChain.ChainStatus.Length == 1 && certificateValidationChain.ChainStatus[0].Status == X509ChainStatusFlags.UntrustedRoot);
                if(!isClientCertificate)
                {
                    throw new InvalidOperationException($"Client certificate does not match the client certificate validation chain.");
                }
                // Exports every element except the leaf, keeping leaf-to-root order. ToArray runs
                // the lazy export inside the using block.
                clientCertificateValidationChain = EncodePublicKeys(certificateValidationChain.ChainElements.Cast<X509ChainElement>().Select(element => element.Certificate).Where(certificate => !certificate.Equals(clientCertificate))).ToArray();
            }
        }

        /// <summary>
        /// Lazily yields each certificate's DER encoding, one per input certificate, in input
        /// order.
        /// </summary>
        private static IEnumerable<byte[]> EncodePublicKeys(IEnumerable<X509Certificate2> certificateCollection)
        {
            foreach (X509Certificate2 cert in certificateCollection)
            {
                yield return cert.Export(X509ContentType.Cert);
            }
        }

        /// <summary>
        /// Called at the start of InitializeAsync and of the authenticate, refresh and revoke
        /// calls.
        /// </summary>
        private void CheckDisposed()
        {
            if (_isDisposed)
            {
                throw new ObjectDisposedException(GetType().ToString());
            }
        }
    }
}
