/*
 * Extends the node-authentication HTTP client with on-demand authentication and with revocation
 * when the client is disposed. EnsureClientIsAuthenticatedAsync runs InitializeAsync and then
 * AuthenticateAsync, and only while the client is not yet authenticated.
 * RevokeClientAuthenticationAsync undoes that, and Dispose starts the revocation in the background
 * before releasing the base client.
 */
using LorsaTra.Sidexis.NodeAuthentication.Client;
using log4net;
using System;
using System.Diagnostics;
using System.Net;
using System.Threading.Tasks;
using System.Web.Http;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers
{
    public class V6Client : NodeAuthenticationHttpClient
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(V6Client));
        /// <summary>
        /// Set once Dispose has run, so later Dispose calls return at once and do not start a
        /// second revocation.
        /// </summary>
        private bool _disposed;

        public V6Client(NodeAuthenticationOptions options) : base(options)
        {
            Log.Debug($"V6Client created with client certificate: {Options.ClientCertificate.Subject}");
        }

        protected override void Dispose(bool disposing)
        {
            Log.Debug($"Dispose called with {disposing} and current dispose state is: {_disposed}");
            if (_disposed)
                return;

            //revoke client authentication with V6
            if (disposing)
            {
                Log.Debug("Cleaning up resources - revoking auth...");
                // The revocation is started but not awaited, so base.Dispose below runs at once
                // and may dispose the client while the revoke is still in flight. An
                // ObjectDisposedException from that race is not logged; any other fault is logged.
                Task.Run(async () => await RevokeClientAuthenticationAsync()).ContinueWith((task) =>
                {
                    if (task.IsFaulted)
                    {
                        if (!(task.Exception?.InnerException is ObjectDisposedException))
                        {
                            Log.Error($"An exception occurred while disposing V6Client", task.Exception);
                        }
                    }
                });
            }

            _disposed = true;
            
            base.Dispose(disposing);
        }

        public async Task<bool> EnsureClientIsAuthenticatedAsync()
        {
            if (!IsAuthenticated)
            {
                Log.Info("++++++++++++++++ Authenticating with Sidexis V6 App Services ++++++++++++++++");

                var watch = new Stopwatch();
                watch.Start();

                //ensure v6 notification is monitoring for app instance
                var response = await InitializeAsync();
                // Initialization has to succeed before AuthenticateAsync is tried. Either failure
                // reaches callers as 401 Unauthorized, and the original status code appears only
                // in the log.
                if (!response.IsSuccessStatusCode)
                {
                    Log.Error($"Initialize failed. ErrorCode: {response.StatusCode}, ReasonPhrase: '{response.ReasonPhrase}'");
                    throw new HttpResponseException(HttpStatusCode.Unauthorized);
                }

                response = await AuthenticateAsync();
                if (!response.IsSuccessStatusCode)
                {
                    Log.Error($"Authentication Request failed. ErrorCode: {response.StatusCode}, ReasonPhrase: '{response.ReasonPhrase}'");
                    throw new HttpResponseException(HttpStatusCode.Unauthorized);
                }

                watch.Stop();

                Log.Debug($"Sidexis client node successfully authenticated - elapsed time: {watch.ElapsedMilliseconds}ms");
            }

            // The result is the base class's IsAuthenticated after these calls, not the outcome of
            // the responses checked above.
            return IsAuthenticated;
        }

        public async Task<bool> RevokeClientAuthenticationAsync()
        {
            if (IsAuthenticated)
            {
                var watch = new Stopwatch();
                watch.Start();

                Log.Info("---------------- Revoking Sidexis V6 App Services Authentication ------------");

                var response = await RevokeAuthenticationAsync();
                // A failed revoke only logs a warning and does not throw; callers learn the state
                // from the returned IsAuthenticated.
                if (!response.IsSuccessStatusCode)
                {
                    Log.Warn($"Revoke Authentication Request failed. ErrorCode: {response.StatusCode}, ReasonPhrase: '{response.ReasonPhrase}'");
                }

                watch.Stop();

                Log.Debug($"Sidexis client node authentication revoked - elapsed time: {watch.ElapsedMilliseconds}ms");
            }

            return IsAuthenticated;
        }
    }
}
