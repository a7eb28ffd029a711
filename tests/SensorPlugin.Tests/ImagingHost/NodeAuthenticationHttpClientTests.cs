/*
 * Tests a node-authentication HTTP client against a separate imaging host process that issues
 * short-lived tokens. CreateClient builds every client from the certificate store, an identity key
 * and the host's base URL. The client must be initialized before it authenticates, and it must
 * authenticate before API requests such as "package" succeed. One test holds the
 * intermediate-certificate request to catch the client mid-initialization. The second class uses a
 * host without refresh tokens, where an expired token has to be replaced by a fresh
 * authentication.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Melretra.SidexisPlugin.Cryptography;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using LorsaTra.Sidexis.NodeAuthentication.Client;
using Xunit;

namespace SensorPlugin.Tests.ImagingHost
{
    /// <summary>
    /// Classes in the same xUnit collection never run in parallel with each other, so the host
    /// fixtures do not overlap.
    /// </summary>
    [Collection(ImagingHostCollection.Name)]
    public class NodeAuthenticationHttpClientTests : IClassFixture<NodeAuthenticationHttpClientTests.ShortTokenHost>
    {
        /// <summary>
        /// xUnit creates the fixture once per class and shares it across the class's tests, so
        /// Output holds the host's log from every test in the class.
        /// </summary>
        private readonly ShortTokenHost _host;

        public NodeAuthenticationHttpClientTests(ShortTokenHost host)
        {
            _host = host;
        }

        [Fact]
        public async Task AuthenticatesRefreshesAnExpiredTokenAndRevokes()
        {
            var store = SidexisApiCertificateStore.GetInstance();
            using (var client = CreateClient(store.GetIdentityKey("S4SensorPlugin[Identity]")))
            {
                Assert.True((await client.InitializeAsync()).IsSuccessStatusCode);
                Assert.True((await client.AuthenticateAsync()).IsSuccessStatusCode);
                Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("package")).StatusCode);

                // The host issues tokens for 2 seconds: the next request is refused, refreshed and sent again.
                await Task.Delay(TimeSpan.FromSeconds(3));
                Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("package")).StatusCode);
                // SpinUntil polls the host's captured output for up to 5000 ms, because the
                // refresh line may appear in the log after the response has reached the client.
                Assert.True(SpinWait.SpinUntil(() => _host.Output.Any(line => line.Contains("/authentication/refreshAuthentication -> 200")), 5000));

                Assert.True((await client.RevokeAuthenticationAsync()).IsSuccessStatusCode);
                // After revocation the client counts as unauthenticated, and the next request gets
                // its 401 instead of being refreshed and retried.
                Assert.False(client.IsAuthenticated);
                Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("package")).StatusCode);
            }
        }

        [Fact]
        public async Task WhileInitializing_OnlyTheIntermediateCertificatesAreFetched()
        {
            var gate = new InitializationGate();
            var store = SidexisApiCertificateStore.GetInstance();
            // The gate is the client's message handler, so every request the client sends passes
            // through it.
            using (var client = CreateClient(store.GetIdentityKey("S4SensorPlugin[Identity]"), gate))
            {
                var initializing = client.InitializeAsync();
                // Awaiting Reached makes sure InitializeAsync is parked inside the
                // intermediate-certificate request before the test tries the API call.
                await gate.Reached.Task;
                // The server is not yet checked: nothing else may be sent to it.
                await Assert.ThrowsAsync<HttpRequestException>(() => client.GetAsync("package"));
                // Completing Released lets the held request continue; without it, initializing
                // would never finish.
                gate.Released.SetResult(true);
                Assert.True((await initializing).IsSuccessStatusCode);
                Assert.True((await client.AuthenticateAsync()).IsSuccessStatusCode);
            }
        }

        /// <summary>
        /// Holds the request for the intermediate certificates until released; other requests pass.
        /// </summary>
        private sealed class InitializationGate : DelegatingHandler
        {
            /// <summary>
            /// The inner HttpClientHandler sends the requests for real once the gate lets them
            /// pass.
            /// </summary>
            public InitializationGate() : base(new HttpClientHandler())
            {
            }

            /// <summary>
            /// Completed with TrySetResult, so a second matching request does not throw on an
            /// already-set result.
            /// </summary>
            public TaskCompletionSource<bool> Reached { get; } = new TaskCompletionSource<bool>();

            public TaskCompletionSource<bool> Released { get; } = new TaskCompletionSource<bool>();

            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                // AbsolutePath leaves out any query string, so only the path suffix decides
                // whether a request is held.
                if (request.RequestUri.AbsolutePath.EndsWith("/intermediateCertificates"))
                {
                    Reached.TrySetResult(true);
                    await Released.Task;
                }
                return await base.SendAsync(request, cancellationToken);
            }
        }

        /// <summary>
        /// Passes, in order, a client name, the certificate named for intraoral sensors, a
        /// collection holding only the root certificate, the identity key, and the authentication
        /// endpoint BaseUrl + "authentication". A null handler falls back to a plain
        /// HttpClientHandler. BaseAddress lets relative paths such as "package" resolve against the
        /// host.
        /// </summary>
        internal static NodeAuthenticationHttpClient CreateClient(byte[] identityKey, HttpMessageHandler handler = null)
        {
            var store = SidexisApiCertificateStore.GetInstance();
            var options = new NodeAuthenticationOptions("S4SensorPlugin.test.00000000-0000-0000-0000-000000000000",
                store.GetCertificate(KnownCertificateNames.IntraoralSensors),
                new X509Certificate2Collection(store.GetCertificate(KnownCertificateNames.SidexisRoot)),
                identityKey, new Uri(ImagingHostProcess.BaseUrl + "authentication"));
            return new NodeAuthenticationHttpClient(options, handler ?? new HttpClientHandler()) { BaseAddress = new Uri(ImagingHostProcess.BaseUrl) };
        }

        public sealed class ShortTokenHost : ImagingHostProcess
        {
            /// <summary>
            /// A two-second token lifetime is exceeded by the three-second delay in the test.
            /// </summary>
            public ShortTokenHost() : base("--token-lifetime 2")
            {
            }
        }
    }

    [Collection(ImagingHostCollection.Name)]
    public class NodeAuthenticationWithoutRefreshTokenTests : IClassFixture<NodeAuthenticationWithoutRefreshTokenTests.HostWithoutRefreshTokens>
    {
        private readonly HostWithoutRefreshTokens _host;

        public NodeAuthenticationWithoutRefreshTokenTests(HostWithoutRefreshTokens host)
        {
            _host = host;
        }

        [Fact]
        public async Task AuthenticatesAgainWhenAnExpiredTokenHasNoRefreshToken()
        {
            var store = SidexisApiCertificateStore.GetInstance();
            using (var client = NodeAuthenticationHttpClientTests.CreateClient(store.GetIdentityKey("S4SensorPlugin[Identity]")))
            {
                Assert.True((await client.InitializeAsync()).IsSuccessStatusCode);
                Assert.True((await client.AuthenticateAsync()).IsSuccessStatusCode);

                // The token expires with nothing to refresh it: the refused request authenticates anew and is sent again.
                await Task.Delay(TimeSpan.FromSeconds(3));
                Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("package")).StatusCode);
                // Exactly two successful authenticateClient calls are expected: the initial one
                // and the one made after expiry, since there is no refresh token to use instead.
                Assert.Equal(2, _host.Output.Count(line => line.Contains("/authentication/authenticateClient -> 200")));
            }
        }

        public sealed class HostWithoutRefreshTokens : ImagingHostProcess
        {
            /// <summary>
            /// --no-refresh-token leaves the client no refresh option, so expiry must lead to a new
            /// authentication.
            /// </summary>
            public HostWithoutRefreshTokens() : base("--token-lifetime 2 --no-refresh-token")
            {
            }
        }
    }
}
