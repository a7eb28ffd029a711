/*
 * Declares the web host's root paths, virtual paths and URLs, the conversions between URLs,
 * virtual paths and physical paths, and an asynchronous server thumbprint lookup.
 */
using System.Threading.Tasks;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting
{
    public interface IWebHostMapper
    {
        string PhysicalRoot { get; }
        string HostDomainRoot { get; }

        string ConfigVirtualPath { get; }
        string AcquisitionVirtualPath { get; }
        string ApiVirtualPath { get; }
        string MediaVirtualPath { get; }
        string ResourceVirtualPath { get; }

        string ConfigUrl { get; }
        string AcquisitionUrl { get; }
        string ApiUrl { get; }

        string MapUrlToPhysicalPath(string url);
        string MapVirtualToAbsoluteUrl(string virtualPath);
        string MapAbsoluteToVirtualUrl(string absoluteUrl);

        /// <summary>
        /// Unlike the members above, this returns a task, so callers must await it.
        /// </summary>
        Task<string> GetServerThumbprint();
    }
}
