/*
 * Connects the sensor application to a Sidexis V6 server over HTTPS and wraps each server endpoint
 * in an async method that converts between the plugin's own types and the server's API types. The
 * server host comes from the settings manager, and SidexisEndpointUrl turns it into a base URL,
 * preferring a URL found by the multicast scan in SearchForServers, which fills a static set
 * shared by all instances. Every request goes through the lazily built Client, which is made from
 * that URL together with a client certificate, a pinned root, an identity key and a machine-based
 * instance id. Each method first awaits EnsureClientIsAuthenticatedAsync. When the server name
 * setting changes, the client is dropped so the next call builds one for the new host. Depending
 * on the method, failures are either logged and turned into null, false or defaults, or raised as
 * HttpResponseException.
 */
using Newtonsoft.Json.Linq;
using Evvovik.Api.AppServices.V6.Types.Media;
using Evvovik.Api.AppServices.V6.Types.UsersAndRoles;
using Evvovik.Filters.Omega.V1.Types;
using Evvovik.Melretra.Filters;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration;
using Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.Settings;
using Evvovik.Melretra.SidexisPlugin.Cryptography;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using Evvovik.Melretra.SidexisPlugin.Types.Devices;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Media;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Order;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Patient;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Site;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.UserRoles;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets;
using OrderCreateInfo = Evvovik.Api.AppServices.V6.Types.Order.OrderCreateInfo;
using OrderUpdateInfo = Evvovik.Api.AppServices.V6.Types.Order.OrderUpdateInfo;
using OrderState = Evvovik.Api.AppServices.V6.Types.Order.OrderState;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces;
using log4net;
using Newtonsoft.Json;
using System;
using System.Windows.Media.Imaging;
using LorsaTra.Sidexis.NodeAuthentication.Client;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Xml.Serialization;
using System.Windows.Media;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers
{
    /// <summary>
    /// Wrapper for the native Sidexis API Version 6. 
    /// </summary>
    public class SidexisApiHelperV6 : ISidexisApiHelper, IDisposable
    {
        #region Fields

        /// <summary>
        /// Private log4net variable
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(SidexisApiHelperV6));

        /// <summary>
        /// Contains all servers known of the network
        /// </summary>
        private static readonly HashSet<SidexisServerInfo> SidexisServers = new HashSet<SidexisServerInfo>();

        /// <summary>
        /// The settings manager that we use to retrieve information such as SidexisServerName.
        /// </summary>
        private readonly ISettingsManager _settingsManager;

        /// <summary>
        /// Defines if this instance was already disposed.
        /// </summary>
        private bool _disposed;

        #endregion

        #region constants

        /// <summary>
        /// The static GUID that identifies the service provided by the Sidexis Server
        /// </summary>
        private const string SidexisApiv6Guid = "CA29F7B1-F7D3-44D5-997A-2BBCF1368F32";

        /// <summary>
        /// The authentication endpoint of the Sidexis Web Service
        /// </summary>
        private const string AuthenticationUrl = @"authentication";

        /// <summary>
        /// The endpoint to request a unique instance identifier from Sidexis.
        /// </summary>
        private const string GetUniqueInstanceIdentifierUrl = @"authentication/uniqueInstanceIdentifier";

        /// <summary>
        /// The endpoint to request intermediate certificates from Sidexis.
        /// </summary>
        private const string GetIntermediateCertificatesUrl = @"authentication/intermediateCertificates";

        /// <summary>
        /// The endpoint of the Device management API
        /// </summary>
        private const string PostDevicesUrl = @"deviceRegistration";

        /// <summary>
        /// The endpoint of the Device management API
        /// </summary>
        private const string DeleteDevicesUrl = @"deviceRegistration?deviceUid={0}";

        /// <summary>
        /// The endpoint of the Indication Snippets API
        /// </summary>
        private const string IndicationSnippetsUrl = @"indication/snippet?resourceCulture={0}";
        
        /// <summary>
        /// The endpoint of the User Roles API
        /// </summary>
        private const string UserRolesUrl = @"user";

        /// <summary>
        /// The endpoint of the Roles API
        /// </summary>
        private const string RolesUrl = @"role";

        /// <summary>
        /// The endpoint of the GetSiteInfo API
        /// </summary>
        private const string SiteConfigurationInfoUrl = @"environment/site";

        /// <summary>
        /// The endpoint of the sensor guide API
        /// </summary>
        private const string SensorGuideUrl = @"viewset/sensorGuideImage?orientation={0}&anatomicRegions={1}";

        /// <summary>
        /// The endpoint of the Viewset Template API
        /// </summary>
        private const string GetViewsetTemplatesUrl = @"viewset?resourceCulture={0}";

        /// <summary>
        /// The endpoint of the Create Viewset API
        /// </summary>
        private const string CreateViewsetInstanceUrl = @"viewset";

        /// <summary>
        /// The endpoint of the Format of the Update Viewset API (Used with String.Format("{0}",viewsetInfo.ViewsetId)
        /// </summary>
        private const string UpdateViewsetInstanceUrl = @"viewset/{0}";

        /// <summary>
        /// The endpoint of the Format of the Delete Viewset API (Used with String.Format("{0}",ViewsetId)
        /// </summary>
        private const string DeleteViewsetInstanceUrl = @"viewset/{0}";

        /// <summary>
        /// The endpoint of the Format of the Get Viewset API (String.Format("{0}?resourceCulture={1}",viewsetId, resourceCulture)
        /// </summary>
        private const string GetViewsetInstanceUrl = @"viewset/{0}?resourceCulture={1}";

        /// <summary>
        /// The endpoint of the Format of the Get Patient List API. Used with String.Format("{0}",queryString).
        /// </summary>
        private const string GetPatientListUrl = @"patient?{0}";

        /// <summary>
        /// The endpoint of the Format of the Get Patient API, Used with String.Format("{0}",patientid)
        /// </summary>
        private const string GetPatientUrl = @"patient/{0}";

        /// <summary>
        /// The endpoint of the Get Open Orders API
        /// </summary>
        private const string GetOpenOrdersUrl = @"order";

        /// <summary>
        /// The endpoint of the Get Order API, Used with String.Format("{0}",orderid)
        /// </summary>
        private const string GetOrderUrl = @"order/{0}";

        /// <summary>
        /// The endpoint of the Create Order API
        /// </summary>
        private const string CreateOrderUrl = @"order";

        /// <summary>
        /// The endpoint of the Update Order API, Used with String.Format("{0}",orderid)
        /// </summary>
        private const string UpdateOrderUrl = @"order/{0}";

        /// <summary>
        /// The endpoint of SetOrderState API, used with String.Format("{0}/{1}",orderid, state)
        /// </summary>
        private const string SetOrderStateUrl = @"order/{0}/{1}";
        
        /// <summary>
        /// The endpoint of the Create RasterImage API
        /// </summary>
        private const string CreateRasterImageUrl = @"media/rasterimage";

        /// <summary>
        /// The endpoint of the Update RasterImage API, Used with String.Format("{0}",rasterguid)
        /// </summary>
        private const string UpdateRasterImageUrl = @"media/rasterimage/{0}/data";

        /// <summary>
        /// The endpoint of the Get Packages API
        /// </summary>
        private const string GetAllPackagesUrl = @"package";

        /// <summary>
        /// The endpoint of Upload Packages API withpackagename parameter String.Format("{0}",packagename)
        /// </summary>
        private const string UploadPackageUrl = @"package/{0}";

        /// <summary>
        /// The endpoint of Get Media List API with patientID parameter as String.Format("{0}",patientId)
        /// </summary>
        private const string GetMediaListUrl = @"patient/{0}/media";

        /// <summary>
        /// The endpoint of the sensor settings
        /// </summary>
        private const string SensorSettingsUrl = @"settings/Evvovik.Melretra.Filters.SensorSettings";

        /// <summary>
        /// The endpoint of the Omega sensor settings
        /// </summary>
        private const string SensorSettingsOmegaUrl = @"settings/Evvovik.Filters.Omega.Settings";



        #endregion

        #region Construction / Destruction

        /// <summary>
        /// Initializes a new instance of the <see cref="SidexisApiHelperV6" /> class.
        /// </summary>
        /// <param name="settingsManager">The settings manager.</param>
        public SidexisApiHelperV6(ISettingsManager settingsManager)
        {
            // The settings manager is kept for the lifetime of the helper. The server name is read
            // from it once here and afterwards changes only through OnSettingsChanged.
            _settingsManager = settingsManager;

            // _client is still null at this point, so the setter's revocation step does nothing
            // and only the name is stored.
            SidexisServerName = _settingsManager.SidexisServerName;
            // Subscribing after the initial read means any later change of SidexisServerName
            // reaches OnSettingsChanged, which resets the client. Through this handler the
            // settings manager also holds a reference to this instance.
            _settingsManager.OnSettingChanged += OnSettingsChanged;
        }

        /// <summary>
        /// Destructor for the SidexisApiHelperV6 instance
        /// </summary>
        ~SidexisApiHelperV6()
        {
            // Runs only if Dispose was never called, because Dispose suppresses finalization of
            // this instance.
            Dispose(false);
        }

        /// <summary>
        /// Event handler for when the settings manager indicates that a setting has changed.
        /// </summary>
        private void OnSettingsChanged(object sender, SettingChangedEventArgs e)
        {
            // nameof yields the plain member name "SidexisServerName", so this matches the setting
            // name the manager reports. Changes to every other setting are ignored.
            if (e.SettingName == nameof(_settingsManager.SidexisServerName))
            {
                Log.Info($"The Sidexis Server Name has changed from {e.OldValue} to {e.NewValue}.");

                // Revoke node authentication
                var oldClient = _client;
                _client = null;
                if (oldClient?.IsAuthenticated ?? false)
                {
                    Log.Info("Revoking authentication for V6 client");
                    // A client that was never created, or never authenticated, is not disposed
                    // here. It is simply dropped when _client is set to null above.
                    oldClient.RevokeClientAuthenticationAsync().ContinueWith(t =>
                    {
                        if (t.IsFaulted)
                        {
                            Log.Warn("Revoking authentication for V6 client failed", t.Exception);
                        }
                        oldClient.Dispose();
                    });
                }

                // Goes through the property setter. The field was cleared above, so the setter
                // has no client left to revoke.
                SidexisServerName = e.NewValue;
                // Clearing the field makes the Client property build a fresh client on next use,
                // with its base and authentication URLs taken from the new SidexisEndpointUrl.
                // Without this, requests would keep going to the old host.
                _client = null;

                Log.Info($"{nameof(SidexisServerName)} updated to {SidexisServerName}");
            }
        }

        /// <summary>
        /// Dispose method from the IDisposable interface
        /// </summary>
        public void Dispose()
        {
            // Disposes the client and then tells the runtime not to run the finalizer, since
            // nothing is left for it to do.
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Dispose of the object and optionally of managed resources
        /// </summary>
        /// <param name="disposing">
        /// False if called from destructor, because in this case managed resources are not valid anymore.
        /// </param>
        private void Dispose(bool disposing)
        {
            // If you need thread safety, use a lock around these  
            // operations, as well as in your methods that use the resource. 
            if (!_disposed)
            {
                // The client is touched only when disposing is true. _disposed turns every later
                // call into a no-op, so this path disposes the client at most once.
                if (disposing)
                {
                    Log.Debug("Disposing an instance of the SidexisApiHelperV6 class");
                    _settingsManager.OnSettingChanged -= OnSettingsChanged;
                    // Null-conditional because the client is created lazily and may never have
                    // been built.
                    _client?.Dispose();
                }
                // Indicate that the instance has been disposed.
                _disposed = true;
            }
        }
        #endregion

        #region Methods: Web API V6 - used internally

        /// <summary>
        /// The name of the Sidexis server to connect our communication to.
        /// </summary>
        private string _sidexisServerName;
        /// <summary>
        /// Host name of the Sidexis server. Setting it to a different value asks any existing
        /// client to revoke its authentication, but the client itself is rebuilt only when _client
        /// is cleared, as OnSettingsChanged does.
        /// </summary>
        public string SidexisServerName
        {
            get
            {
                return _sidexisServerName;
            }

            set
            {
                // Assigning the value it already holds does nothing, so a repeated change event
                // doesn't revoke a working session.
                if (_sidexisServerName != value)
                {
                    // Nothing is revoked when no client exists yet, for example during
                    // construction.
                    _client?.RevokeClientAuthenticationAsync();
                    _sidexisServerName = value;
                }
            }
        }

        /// <summary>
        /// Returns the Sidexispath of the active Sidexis  server
        /// </summary>
        public string SidexisEndpointUrl
        {
            // Builds the base URL used both for requests and for node authentication. It returns
            // null when no server name is set, which makes CreateNodeAuthenticationHttpClient
            // throw.
            get
            {
                if (!string.IsNullOrEmpty(SidexisServerName))
                {
                    var sidexisEndpointUrl = $"https://{SidexisServerName}:42931/evvovik/gbe/817bb19c-95cb-40f3-9501-b7baa1d35cc5/v6/";

                    // A server found by a multicast scan with the same host name overrides the
                    // default, so its advertised URL wins. The match is an exact, case-sensitive
                    // comparison with Hostname against the static set, so a scan run by any
                    // instance changes the URL built here.
                    SidexisServerInfo server;
                    lock (SidexisServers)
                    {
                        server = SidexisServers.FirstOrDefault(s => s.Hostname == SidexisServerName);
                    }
                    if (server != null)
                    {
                        sidexisEndpointUrl = server.Url;
                    }

                    // HttpClient resolves relative paths such as "patient/123" against
                    // BaseAddress, and without a trailing slash the last segment of the base would
                    // be replaced. The authentication URI is also built by plain string
                    // concatenation. Example: ".../v6" becomes ".../v6/", which gives
                    // ".../v6/authentication".
                    if (!sidexisEndpointUrl.EndsWith("/"))
                    {
                        sidexisEndpointUrl += "/";
                    }

                    return sidexisEndpointUrl;
                }

                Log.Warn("The Sidexis Server Name has not been configured yet.");
                return null;
            }
        }

        /// <summary>
        /// See https://docs.microsoft.com/en-us/previous-versions/dotnet/netframework-4.0/bb925187(v=vs.100)?redirectedfrom=MSDN
        /// </summary>
        /// <returns>True if server is available</returns>
        public async Task<bool> IsSidexisServerAvailable()
        {
            // Reports false on any failure instead of throwing: no configured server, failed
            // authentication, a non-success status or a network error.
            var isAvailable = false;

            try
            {
                // If no server name is set, creating the client throws InvalidOperationException,
                // which lands in the catch below and yields false.
                await Client.EnsureClientIsAuthenticatedAsync();
                // Requests the base URL itself, and any success status counts as available.
                // Statuses such as 401 or 404 give false without being logged.
                var result = await Client.GetAsync(SidexisEndpointUrl);
                isAvailable = result.IsSuccessStatusCode;
            }
            catch (Exception exception)
            {
                var currentException = exception;
                // Walks the InnerException chain because the socket error may be wrapped, for
                // example inside an HttpRequestException. A refused connection means nothing
                // accepted the connection on that host and port, so it is logged only as a warning
                // and reported as unavailable.
                while (currentException != null)
                {
                    if (currentException is SocketException sex)
                    {
                        // Only ConnectionRefused ends the method early. Other socket errors, such
                        // as a timeout, continue down the chain and are then logged as errors.
                        if (sex.SocketErrorCode == SocketError.ConnectionRefused)
                        {
                            Log.Warn(sex.Message);
                            return false;
                        }
                    }

                    currentException = currentException.InnerException;
                }

                // Every other failure is logged as an error with the full exception and falls
                // through to return false.
                Log.Error($"Exception caught during API GET with url {SidexisEndpointUrl}", exception);
            }

            return isAvailable;
        }

        /// <summary>
        /// Get a list of V6 servers on the network
        /// </summary>
        /// <param name="scanTimeSeconds"> Time in seconds to wait for broadcast responses. </param>
        /// <returns>The list of servers generated from the network search</returns>
        public async Task<IEnumerable<SidexisServerInfo>> SearchForServers(int scanTimeSeconds = 5)
        {
            // The search is a UDP multicast: a JSON search message goes to the group, and every
            // server that answers with an endpoint for SidexisApiv6Guid is recorded.
            IPAddress multicastAddress = IPAddress.Parse("239.239.239.0");
            IPEndPoint remoteEndPoint = new IPEndPoint(multicastAddress, 9050);
            UdpClient udpClient = new UdpClient();
            // The second argument is the multicast time-to-live, which limits how many router hops
            // the search datagram can travel.
            udpClient.JoinMulticastGroup(multicastAddress, 16);

            //Send search message to (potentially) available servers on the network
            Log.DebugFormat("Sending search request for Sidexis Servers...");
            // The request names its message type and version. The parser below expects replies
            // with ServerName, IpAddress and an Endpoints array.
            string messageString = "{ \"MessageType\": \"Search\", \"MessageVersion\": \"V2\" }";
            byte[] sendBytes = Encoding.ASCII.GetBytes(messageString);

            // The send is awaited, but the receive loop below is synchronous and blocks the
            // calling thread until the timeout ends it.
            await udpClient.SendAsync(sendBytes, sendBytes.Length, remoteEndPoint);

            // reset so we re-populate it
            lock (SidexisServers)
            {
                SidexisServers.Clear();
            }

            // The static set was cleared just after sending. Servers from earlier scans therefore
            // disappear, and while the scan runs SidexisEndpointUrl falls back to the default URL
            // for every host.
            try
            {
                //If a server responds to us, save the IP address in a list of servers we know about
                udpClient.Client.ReceiveTimeout = scanTimeSeconds * 1000;
                // The loop has no exit of its own. It ends only when Receive throws a
                // SocketException, normally because ReceiveTimeout expired. With the default of 5
                // seconds the timeout is 5000 ms and applies to each Receive call, so a steady
                // stream of replies keeps the scan running longer.
                while (true)
                {
                    // Receive fills this with the sender's address. The value is not used
                    // afterwards.
                    var server = new IPEndPoint(0, 0);
                    var receivedBytes = udpClient.Receive(ref server);
                    string returnString = Encoding.ASCII.GetString(receivedBytes);

                    try
                    {
                        // Parsed dynamically, so a reply only needs ServerName, IpAddress and
                        // Endpoints. A reply that isn't valid JSON, or an endpoint without
                        // StaticServiceGuid, throws. The inner catch logs that error and the scan
                        // goes on.
                        dynamic response = JObject.Parse(returnString);
                        JArray endpoints = response.Endpoints;
                        // The advertised guid is upper-cased and the constant is already upper
                        // case, so the match ignores case. Only the first matching endpoint of
                        // each reply is used, and a reply without Endpoints gives null and is
                        // skipped.
                        var endpoint = endpoints?.FirstOrDefault(ep => ((string)ep["StaticServiceGuid"]).ToUpper() == SidexisApiv6Guid);
                        if (endpoint != null)
                        {
                            // Temp workaround for Sidexis v6 server bug
                            var endpointUrl = ((string)endpoint["Url"])
                                ?.Replace("localhost", (string)response.ServerName);

                            // Hostname is the value that SidexisEndpointUrl later compares with
                            // the configured server name. Whether two replies from the same server
                            // collapse into one entry depends on SidexisServerInfo's equality,
                            // which the set uses.
                            var serverInfo = new SidexisServerInfo
                            {
                                Hostname = response.ServerName,
                                Url = endpointUrl,
                                IpAddress = response.IpAddress
                            };

                            Log.InfoFormat("Found server {0} with Url {1}", serverInfo.Hostname, serverInfo.Url);
                            lock (SidexisServers)
                            {
                                SidexisServers.Add(serverInfo);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        Log.ErrorFormat("Exception parsing response from Sidexis Server: {0}", exception);
                    }
                }
            }
            catch (SocketException)
            {
                //This will happen when the Receive() method times out. This is by design.
                Log.DebugFormat("SocketException - assuming timeout expired.");
            }
            finally
            {
                udpClient.Close();
            }

            // Returns the static set itself, not a copy. A later scan by any instance clears and
            // refills what the caller holds.
            return SidexisServers;
        }

        /// <summary>
        /// Returns the unique service instance identifier of the Sidexis V6 API.
        /// </summary>
        /// <returns>The unique service instance identifier of the Sidexis V6 API.</returns>
        public async Task<string> GetServerInstanceIdentifier()
        {
            // Throws HttpResponseException carrying the server's response on any non-success
            // status, so callers see the status instead of a null.
            await Client.EnsureClientIsAuthenticatedAsync();

            var response = await Client.GetAsync(GetUniqueInstanceIdentifierUrl);
            if (!response.IsSuccessStatusCode)
            {
                Log.Error($"Error retrieving service identifier");
                throw new HttpResponseException(response);
            }

            // The body is read through the Web API formatters as a single string value.
            var serviceId = await response.Content.ReadAsAsync<string>();
            return serviceId;
        }

        /// <summary>
        /// Retrieves intermediate certificates from Sidexis.
        /// </summary>
        public async Task<X509Certificate2Collection> GetIntermediateCertificates()
        {
            await Client.EnsureClientIsAuthenticatedAsync();

            var response = await Client.GetAsync(GetIntermediateCertificatesUrl);
            if (!response.IsSuccessStatusCode)
            {
                Log.Error($"Error retrieving intermediate certificates");
                throw new HttpResponseException(response);
            }

            // The JSON formatter reads a byte array from a base64 string. Import then parses those
            // bytes into all the certificates they contain.
            var bytes = await response.Content.ReadAsAsync<byte[]>();

            var certificates = new X509Certificate2Collection();
            certificates.Import(bytes);

            return certificates;
        }

        /// <summary>
        /// Register a device with Sidexis.
        /// </summary>
        public async Task<bool> RegisterOrUpdateDevice(DeviceRegistrationInfo deviceRegistrationInfo)
        {
            // Logging
            Log.Info($"Updating device registration info for device {deviceRegistrationInfo?.Uid}");

            // Ensure client is authorized
            await Client.EnsureClientIsAuthenticatedAsync();

            // Convert the device registration info to Sidexis API 6.0 Type
            var convertedDeviceRegistrationInfo = deviceRegistrationInfo.FromDeviceRegistrationInfo();

            // Make API 6 Request
            var result = await Client.PostAsJsonAsync(PostDevicesUrl, convertedDeviceRegistrationInfo);

            // Ensure it worked
            if (!result.IsSuccessStatusCode)
            {
                // The status is logged before the response is rethrown as HttpResponseException to
                // the caller.
                Log.Error($"Error updating device registration - Status: {result.StatusCode}");
                throw new HttpResponseException(result);
            }

            // Always true when reached, since every non-success status has already thrown above.
            return result.IsSuccessStatusCode;
        }

        /// <summary>
        /// Unregister a device with Sidexis.
        /// </summary>
        /// <returns>True if the device is successfully unregistered, False otherwise.</returns>
        public async Task<bool> UnregisterDevice(string deviceUid)
        {
            // Logging
            Log.Info($"Unregistering device {deviceUid}");

            // Create URL: DELETE deviceRegistration?deviceUid={0}
            var deleteUrl = string.Format(DeleteDevicesUrl, HttpUtility.UrlEncode(deviceUid));

            // Ensure client is authorized
            await Client.EnsureClientIsAuthenticatedAsync();

            // Make API 6 Request
            var result = await Client.DeleteAsync(deleteUrl);

            // Ensure it worked
            if (!result.IsSuccessStatusCode)
            {
                Log.Error($"Error removing device registration - Status: {result.StatusCode}");
                throw new HttpResponseException(result);
            }

            // Always true when reached. The deviceUid was URL-encoded into the query string above,
            // so a value such as "a b&c" is sent as a+b%26c.
            return result.IsSuccessStatusCode;
        }

        /// <summary>
        /// Requests all the packages in Sidexis
        /// </summary>
        public async Task<IEnumerable<PackageInfo>> GetPackages()
        {
            // Returns null for a non-success status or an empty body instead of throwing.
            // Authentication failures still throw.
            Log.Info("Requesting Package Information from Sidexis");

            //Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();
            var result = await Client.GetAsync(GetAllPackagesUrl);
            if (result.IsSuccessStatusCode)
            {
                var packages = await result.Content.ReadAsAsync<IEnumerable<Api.AppServices.V6.Types.PackageDeployment.PackageInfo>>();
                if (packages != null)
                {
                    // Select is lazy: the mapping to the plugin's PackageInfo runs when the caller
                    // enumerates the result, not here.
                    return packages.Select(p => new PackageInfo()
                    {
                        PackageName = p.PackageName,
                        ProductDescription = p.ProductDescription,
                        Version = p.Version,
                    });
                }
            }

            return null;
        }

        /// <summary>
        /// Requests the packages be uploaded to Sidexis
        /// </summary>
        public async Task<bool> UploadPackage(string packageName, Stream packageStream)
        {
            // Every exception is caught here, including failures to authenticate or connect, so
            // the caller only ever sees true or false.
            var isSuccessful = false;
            Log.Info($"Uploading Package {packageName} to Sidexis");
            try
            {
                // packageName is inserted into the path without encoding, so it has to be a valid
                // path segment.
                var url = string.Format(UploadPackageUrl, packageName);

                //Ensure Authorization To Client
                await Client.EnsureClientIsAuthenticatedAsync();

                // The stream is sent as the request body, starting from its current position.
                HttpResponseMessage uploadResponse = await Client.PutAsync(url, new StreamContent(packageStream));
                isSuccessful = uploadResponse.IsSuccessStatusCode;

                Log.Debug($"Upload package completed with response: {uploadResponse.StatusCode}");
            }
            catch (AggregateException aggregateException)
            {
                // Logs the message of the innermost exception, usually the most specific cause,
                // and still passes the whole aggregate to the logger.
                Exception exceptionToDisplay = aggregateException;
                while (exceptionToDisplay.InnerException != null)
                {
                    exceptionToDisplay = exceptionToDisplay.InnerException;
                }
                Log.Error("UploadPackages => " + exceptionToDisplay.Message, aggregateException);
            }
            catch (Exception exception)
            {
                // For other exceptions only the message is logged, together with the base endpoint
                // URL rather than the package URL.
                Log.ErrorFormat("Exception caught during UploadPackage API PUT with url {0}\n\t ==>Error: {1}", SidexisEndpointUrl, exception.Message);
            }

            return isSuccessful;
        }

        /// <summary>
        /// Requests the avaialbale Viewset Templates from Sidexis.
        /// </summary>
        public async Task<IEnumerable<ViewsetTemplate>> GetViewsetTemplates(string locale)
        {
            Log.Info("Requesting Viewset Templates from Sidexis for locale " + locale);

            // The locale becomes the resourceCulture query value without encoding. For example,
            // "de-DE" gives viewset?resourceCulture=de-DE.
            var url = string.Format(GetViewsetTemplatesUrl, locale);
            // Ensure Authorization To Client

            await Client.EnsureClientIsAuthenticatedAsync();

            var result = await Client.GetAsync(url);
            if (result.IsSuccessStatusCode)
            {
                // Returns null for a non-success status or an empty body.
                var viewsets = await result.Content.ReadAsAsync<List<Api.AppServices.V6.Types.Media.ViewsetTemplateInfo>>();
                if (viewsets != null)
                {
                    Log.DebugFormat("Retrieved {0} templates from Sidexis. Converting template types...", viewsets.Count);
                    // The projection is lazy. Each template and its Viewboxes array are converted
                    // only when the caller enumerates, so conversion errors appear there, and
                    // enumerating twice converts twice.
                    var templates = viewsets.Select((Api.AppServices.V6.Types.Media.ViewsetTemplateInfo templateInfo) =>
                    {
                        return new ViewsetTemplate()
                        {
                            DescriptorInfo = templateInfo.DescriptorInfo.ToDescriptorInfo(),

                            Width = templateInfo.Width,
                            Height = templateInfo.Height,

                            Viewboxes = templateInfo.Viewboxes.Select(vb => new Viewbox
                            {
                                AnatomicRegions = vb.AnatomicRegions,
                                DescriptorInfo = vb.DesiredMediaDescriptor.ToDescriptorInfo(),

                                Height = vb.Height,
                                Width = vb.Width,
                                Left = vb.Left,
                                Top = vb.Top,

                                OrderPosition = vb.OrderPosition,
                                SensorRotation = vb.SensorOrientation.ToRotationDegrees()

                            }).ToArray()
                        };
                    });
                    return templates;
                }
            }
            return null;
        }

        /// <summary>
        /// Creates a viewset instance in Sidexis
        /// </summary>
        /// <returns>The id of the created viewset instance</returns>
        public async Task<String> CreateViewsetInstance(ViewsetTemplate template, string patientId, string orderId)
        {
            Log.Info("Creating viewset instance for patient " + patientId + " and order " + orderId + ".");

            // Null patient or order ids become Guid.Empty. A non-null id that isn't a valid Guid
            // makes new Guid throw FormatException before any request is sent. Each sensor
            // rotation is turned back into an orientation, the reverse of the ToRotationDegrees
            // step used when templates are read.
            var viewsetInfo = new ViewsetInstanceCreationInfo()
            {
                PatientId = patientId != null ? new Guid(patientId) : Guid.Empty,
                OrderId = orderId != null ? new Guid(orderId) : Guid.Empty,

                DescriptorLogicalName = template.DescriptorInfo?.LogicalName,

                Height = template.Height,
                Width = template.Width,

                Viewboxes = template.Viewboxes.Select(vb => new ViewboxInstanceInfo
                {
                    // Size
                    Height = vb.Height,
                    Width = vb.Width,
                    Left = vb.Left,
                    Top = vb.Top,

                    // Configuration
                    AnatomicRegions = vb.AnatomicRegions,

                    DesiredMediaDescriptor = new Api.AppServices.V6.Types.Media.DescriptorInfo
                    {
                        LogicalName = vb.DescriptorInfo.LogicalName,
                        ShortName = vb.DescriptorInfo.ShortName,
                        VerboseName = vb.DescriptorInfo.VerboseName
                    },

                    SensorOrientation = vb.SensorRotation.ToIntraoralSensorOrientation()

                }).ToArray(),

            };

            // Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();

            // Creation uses PUT to the collection URL. A success body is read as the new instance
            // id string, and any other status throws HttpResponseException.
            var result = await Client.PutAsJsonAsync(CreateViewsetInstanceUrl, viewsetInfo);
            if (result.IsSuccessStatusCode)
            {
                string id = await result.Content.ReadAsAsync<string>();
                Log.Debug("Successfully Created Viewset with Instance Id: " + id);
                return id;
            }
            else
            {
                Log.Error($"Error response from Sidexis - Status: {result.StatusCode}");
                throw new HttpResponseException(result);
            }
        }


        /// <summary>
        /// Deletes a viewset instance in Sidexis
        /// </summary>
        public async Task<Boolean> DeleteViewsetInstance(string viewsetId)
        {
            Log.Info("Delete Viewset Instance with Guid: " + viewsetId);

            // viewsetId goes into the path unencoded. A non-success status throws, so the method
            // either returns true or throws.
            var url = string.Format(DeleteViewsetInstanceUrl, viewsetId);

            // Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();

            var result = await Client.DeleteAsync(url);
            if (!result.IsSuccessStatusCode)
            {
                Log.Error($"Error deleting viewset - Status: {result.StatusCode}");
                throw new HttpResponseException(result);
            }

            return result.IsSuccessStatusCode;
        }

        /// <summary>
        /// Requests the a Viewset be loaded from Sidexis
        /// </summary>
        public async Task<ViewsetInstance> GetViewsetInstance(string viewsetId, string locale)
        {
            Log.Info("Restore Viewset Instance with Guid: " + viewsetId);

            // Both the id and the locale are placed into the URL as given.
            var url = string.Format(GetViewsetInstanceUrl, viewsetId, locale);

            // Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();

            var result = await Client.GetAsync(url);
            if (result.IsSuccessStatusCode)
            {
                // The requested id is copied into Guid because it isn't read from the response.
                // Unlike the template mapping, Viewboxes is converted at once with ToArray, and
                // AssociatedImageGuid carries the image already placed in each box.
                var viewsetInfo = await result.Content.ReadAsAsync<ViewsetInstanceInfo>();

                return new ViewsetInstance()
                {
                    // Size
                    Width = viewsetInfo.Width,
                    Height = viewsetInfo.Height,

                    // Configuration
                    Guid = viewsetId,

                    DescriptorInfo = viewsetInfo.DescriptorInfo.ToDescriptorInfo(),

                    Viewboxes = viewsetInfo.Viewboxes.Select(vb => new Viewbox()
                    {
                        AnatomicRegions = vb.AnatomicRegions,
                        DescriptorInfo = vb.DesiredMediaDescriptor.ToDescriptorInfo(),

                        Top = vb.Top,
                        Left = vb.Left,
                        Width = vb.Width,
                        Height = vb.Height,

                        OrderPosition = vb.OrderPosition,
                        SensorRotation = vb.SensorOrientation.ToRotationDegrees(),
                        AssociatedImageGuid = vb.AssociatedImage

                    }).ToArray()
                };
            }

            // A non-success status yields null rather than an exception.
            return null;
        }

        /// <summary>
        /// Updates a viewset instance in Sidexis
        /// </summary>
        public async Task<Boolean> UpdateViewsetInstance(ViewsetInstance viewset)
        {
            Log.Info("Updating viewset instance " + viewset.Guid + ".");

            // Only the associated image of each viewbox is sent. Size, regions and descriptors are
            // not part of the update, and the entries keep the order of viewset.Viewboxes.
            var viewsetInfo = new ViewsetInstanceUpdateInfo()
            {
                Viewboxes = viewset.Viewboxes.Select(vb => new ViewboxInstanceUpdateInfo
                {
                    AssociatedImage = vb.AssociatedImageGuid

                }).ToArray()
            };

            var url = string.Format(UpdateViewsetInstanceUrl, viewset.Guid);

            // Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();

            // PUT to viewset/{Guid}. Any non-success status throws after logging, so a return
            // always means success.
            var result = await Client.PutAsJsonAsync(url, viewsetInfo);
            Log.Debug($"Update Viewset response code: {result.StatusCode}");
            if (!result.IsSuccessStatusCode)
            {
                Log.Error($"Error updating viewset - Status: {result.StatusCode}");
                throw new HttpResponseException(result);
            }

            return result.IsSuccessStatusCode;
        }

        /// <summary>
        /// Retrieve sensor settings from Sidexis.
        /// </summary>
        public async Task<SensorSettings> LoadSensorSettings()
        {
            // Never throws. Any failure, including an unconfigured server, a non-success status or
            // an empty body, falls back to SensorSettings.Default.
            Log.Debug("Retrieving sensor settings.");

            // Attempt to get sensor settings from Sidexis if available
            try
            {
                await Client.EnsureClientIsAuthenticatedAsync();

                var result = await Client.GetAsync(SensorSettingsUrl);
                if (result.IsSuccessStatusCode)
                {
                    // The body is read as raw text and passed to SensorSettingsSerialization,
                    // while SaveSensorSettings writes through the Web API XML formatter. Both
                    // sides must use the same XML shape for a saved value to load again.
                    var xml = await result.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(xml))
                    {
                        return SensorSettingsSerialization.Deserialize(xml);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }

            
            Log.Info("Sensor settings not available, using defaults.");
            return SensorSettings.Default;
        }

        /// <summary>
        /// Save Dental Imaging Sensor Filter Settings to Sidexis
        /// </summary>
        public async Task<Boolean> SaveSensorSettings(SensorSettings sensorSettings)
        {
            // A non-success status is logged and returned as false. Authentication or connection
            // failures from the awaits below still propagate as exceptions.
            Log.Debug("Saving sensor settings.");

            await Client.EnsureClientIsAuthenticatedAsync();
            
            var result = await Client.PutAsXmlAsync(SensorSettingsUrl, sensorSettings);
            if (!result.IsSuccessStatusCode)
            {
                Log.Error($"Error saving sensor settings - Status: {result.StatusCode}");
            }

            return result.IsSuccessStatusCode;
        }

        /// <summary>
        /// Retrieve Omega settings from Sidexis.
        /// </summary>
        public async Task<OmegaFilterInfo> LoadOmegaSensorSettings()
        {
            // Same fallback pattern as LoadSensorSettings, against the Omega settings key and with
            // OmegaFilterInfo.Default.
            Log.Debug("Retrieving sensor settings.");

            // Attempt to get sensor settings from Sidexis if available
            try
            {
                await Client.EnsureClientIsAuthenticatedAsync();

                var result = await Client.GetAsync(SensorSettingsOmegaUrl);
                if (result.IsSuccessStatusCode)
                {
                    var xml = await result.Content.ReadAsStringAsync();
                    if (!string.IsNullOrEmpty(xml))
                    {
                        return Evvovik.Filters.Omega.V1.Types.FilterInfoSerialization.DeserializeOmegaFilterInfo(xml);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.Error(ex);
            }


            Log.Info("Sensor settings not available, using defaults.");
            return OmegaFilterInfo.Default;
        }

        /// <summary>
        /// Save Dental Imaging Omega Filter Settings to Sidexis
        /// </summary>
        public async Task<Boolean> SaveOmegaSensorSettings(OmegaFilterInfo sensorSettings)
        {
            // Mirrors SaveSensorSettings for the Omega key: a non-success status gives false, and
            // exceptions propagate.
            Log.Debug("Saving Omega sensor settings.");

            await Client.EnsureClientIsAuthenticatedAsync();

            var result = await Client.PutAsXmlAsync(SensorSettingsOmegaUrl, sensorSettings);
            if (!result.IsSuccessStatusCode)
            {
                Log.Error($"Error saving Omega sensor settings - Status: {result.StatusCode}");
            }

            return result.IsSuccessStatusCode;
        }

        /// <summary>
        /// Requests the indication snippets from Sidexis
        /// </summary>
        public async Task<IEnumerable<string>> GetIndicationSnippets(string locale)
        {
            Log.Info("Requesting Indication Snippets from Sidexis for locale " + locale);

            // A non-success status gives null. Exceptions are logged and rethrown, so the caller
            // still sees them.
            var url = string.Format(IndicationSnippetsUrl, locale);
            // Ensure Authorization To Client

            try
            {
                await Client.EnsureClientIsAuthenticatedAsync();
                var result = await Client.GetAsync(url);

                if (result.IsSuccessStatusCode)
                {
                    var response = await result.Content.ReadAsAsync<Api.AppServices.V6.Types.Indication.SnippetsCollection>();

                    // Common snippet texts come first, then intraoral ones, and Distinct keeps the
                    // first occurrence of each text. Example: common ["A","B"] and intraoral
                    // ["B","C"] give ["A","B","C"]. The comparison is case-sensitive, so "a" and
                    // "A" both stay.
                    return response?.CommonSnippets.Select(x => x.Text).Concat(response.IntraoralSnippets.Select(x => x.Text)).Distinct()
                        .ToArray();
                }
                else
                {
                    Log.Error($"Error response from Sidexis getting snippets - Status: {result.StatusCode}");
                }
            }
            catch (Exception e)
            {
                Log.Error(e);
                throw;
            }

            return null;
        }

        /// <summary>
        /// Requests the sensor guide image url from Sidexis
        /// </summary>
        public async Task<String> GetSensorGuideUrl(int rotation, string anatomy)
        {
            Log.Info($"Requesting guidance image from Sidexis with rotation {rotation} and anatomy: {anatomy}");
            // The rotation is sent with a "rad" prefix, so 90 becomes "rad90" in the orientation
            // parameter. The anatomy is inserted without encoding.
            var rotationStr = $"rad{rotation}";
            var url = string.Format(SensorGuideUrl, rotationStr, anatomy);
            // Ensure Authorization To Client

            await Client.EnsureClientIsAuthenticatedAsync();
            var result = await Client.GetAsync(url);
            if (result.IsSuccessStatusCode)
            {
                // On success the body is read as a string value. On failure the method logs a
                // warning and returns null instead of throwing.
                return await result.Content.ReadAsAsync<string>();
            }

            Log.Warn("Sensor Guidance Image not available.");
            return null;
        }

        /// <summary>
        /// Get the site information from Sidexis
        /// </summary>
        public async Task<SiteInfo> GetSiteInfo()
        {
            Log.Info("Requesting Site Configuration from Sidexis");
            await Client.EnsureClientIsAuthenticatedAsync();

            var result = await Client.GetAsync(SiteConfigurationInfoUrl);
            if (result.IsSuccessStatusCode)
            {
                var siteInfo = await result.Content.ReadAsAsync<Api.AppServices.V6.Types.Environment.SiteInformation>();
                if (siteInfo != null)
                {
                    // Only IsFdi is taken from the server's site information. A failed request or
                    // an empty body gives null.
                    return new SiteInfo()
                    {
                        IsFdi = siteInfo.IsFdi
                    };
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the User Roles from Sidexis
        /// </summary>
        public async Task<IEnumerable<UserRoles>> GetUsers()
        {
            Log.Info("Requesting Users from Sidexis");

            //Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();
            var result = await Client.GetAsync(UserRolesUrl);
            if (result.IsSuccessStatusCode)
            {
                var userInfo = await result.Content.ReadAsAsync<IEnumerable<UserInfo>>();

                // The conversion to UserRoles is lazy and runs on enumeration. An empty body gives
                // null.
                return userInfo?.Select(u => u.ToUserRoles());
            }

            // A non-success status is logged with its code and gives null. Unlike the device and
            // viewset methods, nothing is thrown.
            Log.Error($"Error response from Sidexis retrieving users - Status: {result.StatusCode}");
            return null;
        }

        /// <summary>
        /// Gets the Roles from Sidexis
        /// </summary>
        public async Task<IEnumerable<Roles>> GetRoles()
        {
            Log.Info("Requesting Roles from Sidexis");

            // Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();
            var result = await Client.GetAsync(RolesUrl);
            if (result.IsSuccessStatusCode)
            {
                // Roles are deserialized straight into the plugin's Roles type, with no mapping
                // step.
                return await result.Content.ReadAsAsync<IEnumerable<Roles>>();
            }

            Log.Error($"Error response from Sidexis retrieving roles - Status: {result.StatusCode}");
            return null;
        }

        /// <summary>
        /// Gets the patient info for a specific patient
        /// </summary>
        public async Task<PatientInfo> GetPatient(string patientId)
        {
            Log.Info($"Requesting patient info for {patientId}");

            // Build the url.
            var url = string.Format(GetPatientUrl, patientId);

            //Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();

            // patientId goes into the path as given. A non-success status or an empty body gives
            // null.
            var result = await Client.GetAsync(url);
            if (result.IsSuccessStatusCode)
            {
                var patientInfo = await result.Content.ReadAsAsync<Api.AppServices.V6.Types.Patient.PatientInfo>();
                if (patientInfo != null)
                {
                    return patientInfo.ToPatientInfo();
                }
            }

            return null;
        }

        /// <summary>
        /// Get a list of patients matching the Generic Criteria
        /// </summary>
        public async Task<IEnumerable<PatientInfo>> GetPatientList(string lastName, string firstName, string cardId, DateTime? birthDate, bool useStrictSearch)
        {
            Log.Info("Querying for patient list.");

            // ParseQueryString on an empty string gives an empty collection whose ToString joins
            // name=value pairs with & and URL-encodes the values.
            NameValueCollection queryString = HttpUtility.ParseQueryString(string.Empty);
            queryString["pageIndex"] = "0";
            queryString["pageSize"] = "0";

            queryString["searchMode"] = useStrictSearch ? "strict" : "lax";
            queryString["firstName"] = firstName;
            queryString["lastName"] = lastName;
            queryString["cardId"] = cardId;
            if (birthDate.HasValue)
            {
                // Date only, in year-month-day form, so 1 May 1980 becomes 1980-05-01. Without a
                // birth date the parameter is left out entirely.
                queryString["dateOfBirth"] = birthDate.Value.ToString("yyyy-MM-dd");
            }

            // Example: a strict search for last name "O Brien" gives
            // patient?pageIndex=0&pageSize=0&searchMode=strict&...&lastName=O+Brien, with the
            // space encoded as +.
            var url = string.Format(GetPatientListUrl, queryString.ToString());

            //Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();

            var result = await Client.GetAsync(url);
            if (result.IsSuccessStatusCode)
            {
                var patientList = await result.Content.ReadAsAsync<Api.AppServices.V6.Types.Patient.PatientList>();
                if (patientList != null)
                {
                    // OverallCount is only logged. The returned sequence is a lazy projection of
                    // Patients.
                    Log.DebugFormat("Sidexis returns {0} patients.", patientList.OverallCount);
                    return patientList.Patients.Select(p => p.ToPatientInfo());
                }
            }

            return null;
        }

        /// <summary>
        /// Gets the Open Orders from Sidexis
        /// </summary>
        public async Task<IEnumerable<OrderInfo>> GetOpenOrders()
        {
            Log.Info("Requesting all open orders");

            //Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();

            var result = await Client.GetAsync(GetOpenOrdersUrl);
            if (result.IsSuccessStatusCode)
            {
                var orderInfos = await result.Content.ReadAsAsync<Api.AppServices.V6.Types.Order.OrderInfo[]>();

                // An empty body gives null. The mapping runs lazily on enumeration.
                return orderInfos?.Select(o => o.ToOrderInfo());
            }

            return null;
        }

        /// <summary>
        /// Gets the Open Order from Sidexis
        /// </summary>
        public async Task<OrderInfo> GetOrder(string orderId)
        {
            Log.Info($"Requesting order info for {orderId}");

            var url = string.Format(GetOrderUrl, orderId);

            //Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();

            // orderId goes into the path unencoded. A non-success status or an empty body gives
            // null.
            var result = await Client.GetAsync(url);
            if (result.IsSuccessStatusCode)
            {
                var orderInfo = await result.Content.ReadAsAsync<Api.AppServices.V6.Types.Order.OrderInfo>();

                return orderInfo?.ToOrderInfo();
            }
            return null;
        }

        /// <summary>
        /// Updates the Order from Sidexis
        /// </summary>
        public async Task<OrderInfo> UpdateOrder(string orderId, OrderUpdateInfo updateInfo)
        {
            Log.Info($"Update order info for {orderId}");

            var url = string.Format(UpdateOrderUrl, orderId);

            //Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();

            // The caller's OrderUpdateInfo is posted as JSON as it is, with no mapping to an API
            // type, so its serialized shape must match what the server expects. The response
            // carries the updated order.
            var result = await Client.PostAsJsonAsync(url, updateInfo);
            if (result.IsSuccessStatusCode)
            {
                var orderInfo = await result.Content.ReadAsAsync<Api.AppServices.V6.Types.Order.OrderInfo>();

                return orderInfo?.ToOrderInfo();
            }
            return null;
        }

        /// <summary>
        /// Create an Order in Sidexis
        /// </summary>
        public async Task<OrderInfo> CreateOrder(OrderCreateInfo orderCreateInfo)
        {
            // orderCreateInfo must not be null, because it is read for logging before anything
            // else.
            Log.Info($"Create order info for patient {orderCreateInfo.PatientId} with descriptor: {orderCreateInfo.DescriptorLogicalName}");

            // ExecutionMode is cast between the two enum types by numeric value, so both enums
            // must keep the same numbers for matching modes. A missing mode stays null.
            var mOrderCreateInfo = new Api.AppServices.V6.Types.Order.OrderCreateInfo
            {
                PatientId = orderCreateInfo.PatientId,
                DescriptorLogicalName = orderCreateInfo.DescriptorLogicalName,
                ExecutionMode = orderCreateInfo.ExecutionMode.HasValue ? (Api.AppServices.V6.Types.Order.OrderExecutionMode?)orderCreateInfo.ExecutionMode.Value : null
            };

            //Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();
            var result = await Client.PostAsJsonAsync(CreateOrderUrl, mOrderCreateInfo);
            if (result.IsSuccessStatusCode)
            {
                Api.AppServices.V6.Types.Order.OrderInfo orderInfo = await result.Content.ReadAsAsync<Api.AppServices.V6.Types.Order.OrderInfo>();

                return orderInfo?.ToOrderInfo();
            }

            return null;
        }

        /// <summary>
        /// Sets the order state in Sidexis
        /// </summary>
        public async Task<OrderInfo> SetOrderState(string orderId, OrderState state)
        {
            Log.Info($"Changing order state for {orderId} to {state}");
            // string.Format writes the enum by its name, so the path becomes
            // order/<orderId>/<state name>.
            var url = string.Format(SetOrderStateUrl, orderId, state);

            //Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();

            // Do Post reqeust
            var result = await Client.PostAsync(url, null);
            // The POST carries no body, so the new state travels only in the URL. A non-success
            // status or an empty body gives null.
            if (result.IsSuccessStatusCode)
            {
                var orderInfo = await result.Content.ReadAsAsync<Api.AppServices.V6.Types.Order.OrderInfo>();

                return orderInfo?.ToOrderInfo();
            }

            return null;
        }

        /// <summary>
        /// Creates a new raster image in Sidexis and uploads its pixel data
        /// </summary>
        /// <returns>The media id of the created image</returns>
        public async Task<string> CreateRasterImage(SidexisSessionInfo sessionInfo, SidexisImageInfo sidexisImageInfo, ImageInfo imageInfo, BitmapSource bitmap)
        {
            // Uses two requests. First the image metadata is posted and the server answers with an
            // upload URL. Then the raw pixel bytes are posted to that URL, and the id in the
            // returned summary is the media id. Any non-success status, or a missing upload URL,
            // throws HttpResponseException.
            Log.Info("Saving new image to Sidexis ImageId: " + imageInfo.Id);

            //Build Raster Image Info
            var width = bitmap.PixelWidth;
            var height = bitmap.PixelHeight;
            var format = bitmap.Format;

            // Find the pixel format.
            var bytesPerPixel = (format.BitsPerPixel + 7) / 8;
            // Rows are packed without padding: the bits per pixel are rounded up to whole bytes
            // and multiplied by the width. Example: Gray16 gives (16+7)/8 = 2 bytes, so a 1000 x
            // 1300 image has a stride of 2000 and a buffer of 2,600,000 bytes. Bgr24 gives 3 bytes
            // per pixel.
            var stride = width * bytesPerPixel;

            // We must determine the Sidexis PixelFormat.
            Api.AppServices.V6.Types.Media.PixelFormat pixelFormat = Api.AppServices.V6.Types.Media.PixelFormat.Gray16;
            // Indexed8 is reported as Gray8, so its palette indices are sent as gray values. Any
            // format not listed keeps the Gray16 label.
            if (Equals(bitmap.Format, PixelFormats.Gray16))
                pixelFormat = Api.AppServices.V6.Types.Media.PixelFormat.Gray16;
            else if (Equals(bitmap.Format, PixelFormats.Gray8) || Equals(bitmap.Format, PixelFormats.Indexed8))
                pixelFormat = Api.AppServices.V6.Types.Media.PixelFormat.Gray8;
            else if (Equals(bitmap.Format, PixelFormats.Bgr24))
                pixelFormat = Api.AppServices.V6.Types.Media.PixelFormat.Bgr24;
            else if (Equals(bitmap.Format, PixelFormats.Bgr32))
                pixelFormat = Api.AppServices.V6.Types.Media.PixelFormat.Bgr32;
            else if (Equals(bitmap.Format, PixelFormats.Bgra32))
                pixelFormat = Api.AppServices.V6.Types.Media.PixelFormat.Bgra32;

            // The device fields below accept a null deviceInfo. DeviceSerial uses the serial
            // number and falls back to the model name when the serial is empty. The firmware text
            // is model + " v" + version, and Hardware reads like "Model Size 2" from SensorInfo. A
            // null AnatomicRegions list is sent as a single empty string, and the dose area
            // product is divided by 100 before sending.
            var deviceInfo = imageInfo.DeviceInfo;

            // A non-null session id that isn't a Guid throws FormatException here, before any
            // request. imageInfo.ExposureInfo is read directly below, so it must not be null.
            // DoseInfo, SensorInfo and DeviceInfo may be null.
            var newImageInfo = new Api.AppServices.V6.Types.Media.RasterImageAcquisitionInfo
            {
                // Tell Sidexis to create a new Patient and Order if nessary.
                Patient = sessionInfo.PatientId != null ? new Guid(sessionInfo.PatientId) : Guid.Empty,
                OrderId = sessionInfo.OrderId != null ? new Guid(sessionInfo.OrderId) : Guid.Empty,

                // Descriptors for Scan and Image
                ScanDescriptor = "XRay2D.Scan",
                ImageDescriptor = "XRay2D.Intraoral",

                // Set the flags
                WasTriggeredByUser = false,
                IsBillingRelevant = true,

                // Imaged Area
                AnatomicRegions = sidexisImageInfo.AnatomicRegions?.ToArray() ?? new[] { string.Empty },

                ImageHeader = new Api.AppServices.V6.Types.Media.ImageHeader
                {
                    PixelWidth = bitmap.PixelWidth,
                    PixelHeight = bitmap.PixelHeight,

                    PixelFormat = pixelFormat,
                    PhysicalPixelSizeX = imageInfo.PixelSizeX,
                    PhysicalPixelSizeY = imageInfo.PixelSizeY,
                },

                GeneralAcquisitionInfo = new Api.AppServices.V6.Types.Media.GeneralAcquisitionInfo
                {
                    // Mandatory fields
                    AcquisitionDateTime = DateTime.Now,
                    Vendor = "Valtara Evvovik",

                    // Recommended fields
                    Hardware = $"{imageInfo.SensorInfo?.ModelName} Size {imageInfo.SensorInfo?.Size}",
                    CameraSerial = imageInfo.SensorInfo?.SerialNumber,
                    DeviceSerial = string.IsNullOrEmpty(deviceInfo?.SerialNumber) ? deviceInfo?.ModelName : deviceInfo?.SerialNumber,
                    DeviceFirmwareVersion = deviceInfo?.ModelName + " v" + deviceInfo?.Version,
                    DeviceDriverSoftwareVersion = "Intraoral Sensor Software",
                    ImageProcessingSoftwareVersion = $"v{Assembly.GetExecutingAssembly().GetName().Version}",

                    // XRay meta data
                    ImageAreaDoseProduct = imageInfo.DoseInfo?.DoseAreaProduct / 100,
                    XRayTubeVoltage = imageInfo.DoseInfo?.XRayTubeVoltage,
                    XRayTubeCurrent = imageInfo.DoseInfo?.XRayTubeCurrent,
                    ExposureTime = imageInfo.DoseInfo?.ExposureTime
                },
                OrientationMarker = new Api.AppServices.V6.Types.Media.OrientationMarker(),

                // This is for merging exposures, if needed.
                ExposureQuality = new Api.AppServices.V6.Types.Media.ExposureQuality()
                {
                    Low = imageInfo.ExposureInfo.Low,
                    High = imageInfo.ExposureInfo.High,
                    Optimum = imageInfo.ExposureInfo.Optimum,
                    Value = imageInfo.ExposureInfo.Value
                },

                ImageProcessingHints = new Api.AppServices.V6.Types.Media.ImageProcessingHints()
                {
                    FilterInfos = new[] { CreateFilterInfo(sidexisImageInfo.FilterInfo) }
                }
            };

            // Logs the same exposure values that were copied into ExposureQuality above.
            Log.DebugFormat("ExposureQuality is Low: {0}, High: {1}, Optimum: {2}, Value: {3}",
                imageInfo.ExposureInfo.Low, imageInfo.ExposureInfo.High, imageInfo.ExposureInfo.Optimum, imageInfo.ExposureInfo.Value);

            // Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();

            // Create empty media item
            var result = await Client.PostAsJsonAsync(CreateRasterImageUrl, newImageInfo);
            if (result.IsSuccessStatusCode)
            {
                // Get URL to upload media stream to.
                Api.AppServices.V6.Types.Media.MediaUploadInfo creationResult =
                    await result.Content.ReadAsAsync<Api.AppServices.V6.Types.Media.MediaUploadInfo>();

                // A success response without an upload URL counts as a failure and throws with the
                // creation response.
                if (!string.IsNullOrEmpty(creationResult?.UploadUrl))
                {
                    Log.Debug($"Uploading image data to url: {creationResult.UploadUrl}");

                    // Need to make a copy because the BitmapSource is not thread safe and could fail.
                    var sidexisBuffer = new byte[stride * height];
                    // Copies the whole bitmap into a tightly packed buffer using the stride
                    // computed above. The upload is this raw pixel data, with no image file
                    // header.
                    bitmap.CopyPixels(sidexisBuffer, stride, 0);

                    // Upload RAW stream to supplied URL
                    using (var ms = new MemoryStream(sidexisBuffer))
                    {
                        // Do API request.
                        var response = await Client.PostAsync(creationResult.UploadUrl, new StreamContent(ms));
                        // The upload URL comes from the server. HttpClient uses an absolute URL as
                        // it is and resolves a relative one against the base address.
                        if (response.IsSuccessStatusCode)
                        {
                            var createResults =
                                await response.Content
                                    .ReadAsAsync<Api.AppServices.V6.Types.Media.RasterImageAcquiredInfo>();

                            // The media id is the summary id as a string, taken from the server's
                            // answer to the upload rather than from the creation step.
                            var mediaId = createResults.RasterImageSummary.Id.ToString();

                            Log.Info("Successfully uploaded image. Media Guid: " + mediaId);
                            return mediaId;
                        }
                        else
                        {
                            Log.Error($"Error response from Sidexis while uploading image stream - Status: {response.StatusCode}");
                            throw new HttpResponseException(response);
                        }
                    }
                }
                else
                {
                    Log.Error("Response from Sidexis for CreateRasterImage does not contain an upload url.");
                    throw new HttpResponseException(result);
                }
            }
            else
            {
                Log.Error($"Error response from Sidexis while trying to Create a Raster Image - Status: {result.StatusCode}");
                throw new HttpResponseException(result);
            }
        }

        /// <summary>
        /// Update media in Sidexis
        /// </summary>
        public async Task<bool> UpdateRasterImage(string mediaId, ImageUpdateInfo updateInfo)
        {
            // Used for logging only. A null anatomy shows as "unknown"; otherwise the regions are
            // joined with commas, so ["a","b"] gives "a,b".
            string anatomyStr = updateInfo.Anatomy == null ? string.Join(",", "unknown") : string.Join(",", updateInfo.Anatomy);
            Log.Info($"Updating Sidexis image {mediaId} with rotation: {updateInfo.Rotation} and anatomy: {anatomyStr}");

            // mediaId must parse as a Guid, or FormatException is thrown before any request. The
            // URL then holds the Guid in its standard hyphenated form.
            var media = new Guid(mediaId);

            // Use Sidexis mediaupdateinfo type to match their required serialization format. 
            var rasterImageUpdateInfo =
                new Api.AppServices.V6.Types.Media.RasterImageUpdateInfo
                {
                    AnatomicRegions = updateInfo.Anatomy == null ? null : new Api.AppServices.V6.Types.Media.AnatomicRegionsUpdateInfo(){ AnatomicRegions = updateInfo.Anatomy.ToArray() },
                    Rotation = Convert.ToInt32(updateInfo.Rotation)
                };

            // Do API request.
            var url = string.Format(UpdateRasterImageUrl, media);
            await Client.EnsureClientIsAuthenticatedAsync();
            // A null Anatomy leaves AnatomicRegions null in the posted update. Rotation is always
            // set, as the whole number produced by Convert.ToInt32.
            var result = await Client.PostAsJsonAsync(url, rasterImageUpdateInfo);
            Log.DebugFormat("Update Raster Image Response: {0}", result.StatusCode);
            if (result.IsSuccessStatusCode)
            {
                // Rotation was always assigned above, so on success the converted value is written
                // back into the caller's updateInfo to show what was sent. On failure updateInfo
                // is left unchanged.
                if (rasterImageUpdateInfo.Rotation.HasValue)
                {
                    updateInfo.Rotation = Convert.ToInt32(rasterImageUpdateInfo.Rotation);
                }
            }

            return result.IsSuccessStatusCode;
        }

        /// <summary>
        /// Downloads resources from a given URL
        /// </summary>
        /// <param name="url">The URL to download</param>
        /// <param name="localFilePath">the location and name of where to save the resource file</param>
        /// <returns>If the download is succesful</returns>
        public async Task<bool> DownloadFile(string url, string localFilePath)
        {
            // Absolute URLs are used as given, and relative ones are resolved against the server
            // base address.
            Log.Info("Downloading resource from " + url + " and saving to file " + localFilePath);

            // Ensure Authorization To Client
            await Client.EnsureClientIsAuthenticatedAsync();

            //Download a file with the call and stream it to the downloads location provided.
            HttpResponseMessage result = await Client.GetAsync(url);
            if (result.IsSuccessStatusCode)
            {
                // FileMode.Create replaces an existing file. The file is opened only after a
                // success status, so a failed request creates no file.
                using (var fileStream = new FileStream(localFilePath, FileMode.Create))
                {
                    await result.Content.CopyToAsync(fileStream);
                    Log.Debug("Successfully downloaded file to " + localFilePath);
                    return true;
                }
            }

            Log.Error($"Error response attempting to download file - Status: {result.StatusCode}");
            return false;
        }

        /// <summary>
        /// Requests the accumulated acquisition info from Sidexis
        /// </summary>
        /// <returns>The accumulated acquisition info</returns>
        public async Task<Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Media.AccumulatedAcquisitionInfo> GetAcquisitionInfo(string acquisitionInfoUrl)
        {
            // Returns null when the request fails or throws. Exceptions are logged, not rethrown,
            // and both failure paths end with the same final error log.
            Log.Info("Get Accumulated Acquisition Info Url: " + acquisitionInfoUrl);

            try
            {
                await Client.EnsureClientIsAuthenticatedAsync();
                var result = await Client.GetAsync(acquisitionInfoUrl);
                if (result.IsSuccessStatusCode)
                {
                    var acquisitionInfo = await result.Content.ReadAsAsync<Api.AppServices.V6.Types.Media.AccumulatedAcquisitionInfo>();

                    // The server's acquisition info is converted to the plugin type through
                    // ToAccumulatedAcquisitionInfo. An exception from that step is caught below.
                    return acquisitionInfo.ToAccumulatedAcquisitionInfo();
                }
            }
            catch (Exception e)
            {
                Log.Error("Response from Sidexis caused an exception", e);
            }

            Log.Error("Error response from Sidexis");
            return null;
        }

        /// <summary>
        /// Requests list of images for a patient from Sidexis
        /// </summary>
        /// <returns>Sidexis MediaInfo array</returns>
        public async Task<Evvovik.Api.AppServices.V6.Types.Media.MediaInfo[]> GetMediaList(string patientId)
        {
            Log.Info("Get Media List : with patientId " + patientId);

            var url = string.Format(GetMediaListUrl, patientId);

            await Client.EnsureClientIsAuthenticatedAsync();

            var result = await Client.GetAsync(url);
            if (result.IsSuccessStatusCode)
            {
                // Deserialized straight into the plugin's MediaInfo array. A non-success status is
                // logged and gives null.
                return await result.Content.ReadAsAsync<Evvovik.Api.AppServices.V6.Types.Media.MediaInfo[]>();
            }
            Log.Error($"Error response from Sidexis - Status: {result.StatusCode}");
            return null;
        }

        /// <summary>
        /// Creates the filter info for the given sidexis filter info.
        /// </summary>
        private Api.AppServices.V6.Types.Media.FilterInfo CreateFilterInfo(SidexisFilterInfo sidexisFilterInfo)
        {
            // Missing filter info gives null, and CreateRasterImage still places that null into
            // its one-element FilterInfos array.
            if (sidexisFilterInfo == null)
            {
                return null;
            }

            var filterInfo = new Api.AppServices.V6.Types.Media.FilterInfo
            {
                FilterKey = sidexisFilterInfo.FilterKey,
            };
            // The filter key picks the parameter conversion. For the three known keys the key is
            // kept and the matching parameter is attached.
            if (sidexisFilterInfo.FilterKey == SidexisFilterInfo.SelectFilterParam.FILTER_KEY)
            {
                filterInfo.FilterParameter = sidexisFilterInfo.ToSelectFilterParameter();
            }
            else if (sidexisFilterInfo.FilterKey == SidexisFilterInfo.SupremeFilterParam.FILTER_KEY)
            {
                filterInfo.FilterParameter = sidexisFilterInfo.ToSupreme33FilterParameter();
            }
            else if (sidexisFilterInfo.FilterKey == SidexisFilterInfo.OmegaFilterParam.FILTER_KEY)
            {
                filterInfo.FilterParameter = sidexisFilterInfo.ToOmegaFilterParameter();
            }
            else
            {
                // An unknown key is cleared together with its parameter, so the server receives a
                // filter entry with neither.
                filterInfo.FilterKey = null;
                filterInfo.FilterParameter = null;
            }

            return filterInfo;
        }

        #endregion


        #region Http Client helpers

        /// <summary>
        /// Holds an in-memory copy of the HttpClient for subsequent API calls.
        /// </summary>
        private V6Client _client;

        /// <summary>
        /// Guards the lazy creation of _client.
        /// </summary>
        private readonly object _clientLock = new object();

        /// <summary>
        /// Creates the client on first access and caches it, and OnSettingsChanged sets _client to
        /// null so the next access builds a client for the new server. The endpoint is read only at
        /// creation, so a later scan that finds a different URL doesn't change an existing client.
        /// </summary>
        private V6Client Client
        {
            get
            {
                lock (_clientLock)
                {
                    return _client ?? (_client = CreateNodeAuthenticationHttpClient());
                }

            }
        }

        /// <summary>
        /// Creates the Node Authentication Http client for Sidexis V6 API.
        /// If the settings change, the _client will be nulled and recreated.
        /// </summary>
        private V6Client CreateNodeAuthenticationHttpClient()
        {
            // Read once, so the authentication URI and the base address come from the same value.
            var endpointUrl = SidexisEndpointUrl;
            // Always ensure a new HttpClient is created.
            Log.Info("Creating Sidexis Node Authenticating Client for endpoint " + endpointUrl);

            if (string.IsNullOrEmpty(endpointUrl))
            {
                Log.Warn("An attempt was made to connect to Sidexis, but the server has not been configured yet.");
                // Every public method that reaches Client gets this exception unless it catches
                // exceptions itself, as IsSidexisServerAvailable and the settings loaders do.
                throw new InvalidOperationException("An attempt was made to connect to Sidexis, but the server has not been configured yet.");
            }

            var authenticationUri = new Uri(endpointUrl + AuthenticationUrl);
            // Node authentication combines the machine-based instance id, the client certificate,
            // the pinned root certificate and the identity key. It authenticates against the
            // endpoint URL followed by "authentication", for example .../v6/authentication.
            var options = new NodeAuthenticationOptions(GetUniqueInstanceId(), GetClientCertificate(), GetPinnedCertificates(), GetIdentityKey(), authenticationUri);
            var client = new V6Client(options)
            {
                BaseAddress = new Uri(endpointUrl)
            };

            client.DefaultRequestHeaders.Accept.Clear();
            // Only JSON is advertised as an accepted response type. The settings methods still
            // send XML bodies through this client.
            client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));

            return client;
        }

        private string GetUniqueInstanceId()
        {
            string plugInGuid = "00000000-0000-0000-0000-000000000000";
            // Reads the singleton Win32_OperatingSystem instance through WMI. Its SerialNumber
            // ties the id to this Windows installation, and since the rest is fixed text, the id
            // is the same on every run there.
            var win32OperatingSystem = new ManagementObject(@"Win32_OperatingSystem=@");
            var instanceId = $@"S4SensorPlugin.{win32OperatingSystem["SerialNumber"]}.{plugInGuid}";
            Log.Info($@"Node Authentication Instance Id = {instanceId}");
            return instanceId;
        }

        private X509Certificate2 GetClientCertificate()
        {
            // The certificate store is fetched through GetInstance on every call, and the client
            // certificate is looked up by its known name.
            var sidexisApiCertificateStore = SidexisApiCertificateStore.GetInstance();
            return sidexisApiCertificateStore.GetCertificate(KnownCertificateNames.IntraoralSensors);
        }

        private X509Certificate2Collection GetPinnedCertificates()
        {
            var sidexisApiCertificateStore = SidexisApiCertificateStore.GetInstance();

            // Only the root certificate is pinned, so the collection holds exactly one entry.
            var certificates = new X509Certificate2Collection
            {
                sidexisApiCertificateStore.GetCertificate(KnownCertificateNames.SidexisRoot)
            };

            return certificates;
        }

        private byte[] GetIdentityKey()
        {
            var sidexisApiCertificateStore = SidexisApiCertificateStore.GetInstance();
            // The identity key is looked up by a fixed name in the same store.
            return sidexisApiCertificateStore.GetIdentityKey("S4SensorPlugin[Identity]");
        }

        #endregion
    }
}
