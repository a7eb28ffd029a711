using System;
using System.Linq;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Threading.Tasks;
using Evvovik.Melretra.SidexisPlugin.Cryptography;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using LorsaTra.Sidexis.NodeAuthentication.Client;
using Xunit;

namespace SensorPlugin.Tests.ImagingHost
{
    [Collection(ImagingHostCollection.Name)]
    public class NodeAuthenticationHttpClientTests : IClassFixture<NodeAuthenticationHttpClientTests.ShortTokenHost>
    {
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
                Assert.True(SpinWait.SpinUntil(() => _host.Output.Any(line => line.Contains("/authentication/refreshAuthentication -> 200")), 5000));

                Assert.True((await client.RevokeAuthenticationAsync()).IsSuccessStatusCode);
                Assert.False(client.IsAuthenticated);
                Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("package")).StatusCode);
            }
        }

        internal static NodeAuthenticationHttpClient CreateClient(byte[] identityKey)
        {
            var store = SidexisApiCertificateStore.GetInstance();
            var options = new NodeAuthenticationOptions("S4SensorPlugin.test.00000000-0000-0000-0000-000000000000",
                store.GetCertificate(KnownCertificateNames.IntraoralSensors),
                new X509Certificate2Collection(store.GetCertificate(KnownCertificateNames.SidexisRoot)),
                identityKey, new Uri(ImagingHostProcess.BaseUrl + "authentication"));
            return new NodeAuthenticationHttpClient(options) { BaseAddress = new Uri(ImagingHostProcess.BaseUrl) };
        }

        public sealed class ShortTokenHost : ImagingHostProcess
        {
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
                Assert.Equal(2, _host.Output.Count(line => line.Contains("/authentication/authenticateClient -> 200")));
            }
        }

        public sealed class HostWithoutRefreshTokens : ImagingHostProcess
        {
            public HostWithoutRefreshTokens() : base("--token-lifetime 2 --no-refresh-token")
            {
            }
        }
    }
}
