/*
 * Translates between virtual paths, absolute URLs on the running host and files on disk.
 * HostDomainRoot is rebuilt on every read from the listener's first prefix, or else the HostUrl
 * app setting, with wildcard hosts replaced by a service name. The Url properties and
 * MapVirtualToAbsoluteUrl prepend that root and MapAbsoluteToVirtualUrl strips it.
 * MapUrlToPhysicalPath resolves the stripped URL to a file, confined to the assembly directory
 * when no ASP.NET host maps it, and GetServerThumbprint reads the certificate presented at the
 * root.
 */
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Services;
using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web.Hosting;
using System.Linq;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers
{
    public class WebHostMapper : IWebHostMapper
    {
        private readonly HttpListener _httpListener;
        public WebHostMapper(HttpListener httpListener)
        {
            _httpListener = httpListener;
        }

        public string ConfigVirtualPath => "/web/configuration/";
        public string AcquisitionVirtualPath => "/web/acquisition/";
        public string ApiVirtualPath => "/api/";
        public string MediaVirtualPath => "/web/media/";
        public string ResourceVirtualPath => "/web/resources/";

        public string ConfigUrl => MapVirtualToAbsoluteUrl(ConfigVirtualPath);
        public string AcquisitionUrl => MapVirtualToAbsoluteUrl(AcquisitionVirtualPath);
        public string ApiUrl => MapVirtualToAbsoluteUrl(ApiVirtualPath);

        /// <summary>
        /// HostingEnvironment.ApplicationHost is null outside an ASP.NET host, so the self-hosted
        /// case uses the directory of the executing assembly.
        /// </summary>
        public string PhysicalRoot => HostingEnvironment.ApplicationHost?.GetPhysicalPath() ?? Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        public string HostDomainRoot
        {
            get
            {
                var hostDomainRoot = ConfigurationManager.AppSettings["HostUrl"];

                var service = "localhost";

                try
                {
                    // A non-empty listener prefix takes precedence over the HostUrl setting.
                    var prefix = _httpListener.Prefixes?.FirstOrDefault();
                    if (!string.IsNullOrEmpty(prefix))
                    {
                        hostDomainRoot = prefix;
                    }

                    // Only the first default service name is used. With its HTTP/ prefix removed,
                    // it becomes the host that replaces the wildcards.
                    foreach (var httpStreamAsyncResult in _httpListener.DefaultServiceNames)
                    {
                        service = ((string) httpStreamAsyncResult).Replace("HTTP/", "");
                        break;
                    }
                }
                //when the listener is being disposed.
                //the service simply has to be set to some default value. this is either way not used during dispose
                catch (ObjectDisposedException)
                {
                }

                hostDomainRoot = hostDomainRoot?
                .Replace("+", service)
                .Replace("*", service);
                return hostDomainRoot;
            }
        }


        public string MapUrlToPhysicalPath(string url)
        {
            url = MapAbsoluteToVirtualUrl(url);
            //strip arguments if there are any
            url = url.Split('?')[0];

            var filePath = HostingEnvironment.MapPath(url);

            //create absolute file path and make sure it exists
            if (filePath == null)
            {
                //file path might not have been found due to not running in a web host (self-host scenario)
                //make sure to only serve files from the virtual path configured in the web host
                var asmDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

                if (asmDir != null)
                {
                    //remove leading / and \
                    if (Path.IsPathRooted(url))
                        url = url.TrimStart('/', '\\');

                    // GetFullPath collapses segments such as .., so a URL like /../x.txt resolves
                    // above asmDir, fails the prefix test below and maps to null.
                    filePath = Path.GetFullPath(Path.Combine(asmDir, url));

                    // The trailing separator stops a sibling folder whose name begins the same
                    // way, such as app2 beside app, from passing the prefix test.
                    var rootDir = Path.GetFullPath(asmDir).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                    if (!filePath.StartsWith(rootDir, StringComparison.OrdinalIgnoreCase))
                        filePath = null;
                }
            }

            return filePath;
        }

        public string MapVirtualToAbsoluteUrl(string virtualPath)
        {
            var uriBuilder = new UriBuilder(HostDomainRoot);
            uriBuilder.Path = uriBuilder.Path.TrimEnd('/') + "/" + virtualPath.TrimStart('/');

            return uriBuilder.ToString();
        }



        public string MapAbsoluteToVirtualUrl(string absoluteUrl)
        {
            if (!absoluteUrl.StartsWith(HostDomainRoot))
            {
                return absoluteUrl;
            }

            return absoluteUrl.Replace(HostDomainRoot, "/");
        }

        public async Task<string> GetServerThumbprint()
        {
            var thumbprint = string.Empty;

            // The callback records the certificate's thumbprint and returns true, so the request
            // proceeds and the response is ignored. For a plain http root no certificate is
            // presented, and the empty string is returned.
            var handler = new HttpClientHandler()
            {
                ServerCertificateCustomValidationCallback = (message, cert, chain, errors) =>
                {
                    thumbprint = cert.Thumbprint;
                    return true;
                }
            };
            using (var client = new HttpClient(handler))
            {
                await client.GetAsync(HostDomainRoot);
            }

            return thumbprint;
        }
    }
}
