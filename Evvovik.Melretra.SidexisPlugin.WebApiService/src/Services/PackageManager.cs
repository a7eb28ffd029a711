/*
 * Keeps an in-memory set of zipped packages embedded as assembly resources, keyed by package name,
 * and pushes them to a Sidexis server. Each package's version comes from a manifest.xml read out
 * of its zip archive every time it is needed; it is never cached. A package must go through
 * RegisterPackage before UploadPackages or GetAllPackages can see it. Uploading asks the server
 * for its package list and sends a package only when the server lacks it or holds an older
 * version. The helper's server name follows later changes of the SidexisServerName setting.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.Settings;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces;
namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
    public class PackageManager : IPackageManager
    {
        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(PackageManager));

        private readonly ISidexisApiHelper _sidexisApiHelper;

        private readonly string _manifestFileName = "manifest.xml";

        /// <summary>
        /// Keyed by exact, case-sensitive package name, while the server lookup in UploadPackage
        /// matches names ignoring case; entries are only ever added, never replaced or removed.
        /// </summary>
        private readonly ConcurrentDictionary<string, PackageResource> _packageResources = new ConcurrentDictionary<string, PackageResource>();

        public PackageManager(ISidexisApiFactory sidexisApiFactory, ISettingsManager settingsManager)
        {
            _sidexisApiHelper = sidexisApiFactory.CreateSidexisApiHelper();

            // Only the SidexisServerName setting is forwarded to the helper; changes to any other
            // setting are ignored.
            settingsManager.OnSettingChanged += (sender, args) =>
            {
                if (args.SettingName == "SidexisServerName")
                {
                    _sidexisApiHelper.SidexisServerName = args.NewValue;
                }
            };
        }

        public bool RegisterPackage(PackageResource resource)
        {
            var packageName = resource.PackageName;
            // The manifest is read before the name is checked, so an unreadable resource or a
            // missing manifest.xml makes registration fail even when the name is valid.
            var manifest = LoadManifestFromResource(resource);

            if (String.IsNullOrEmpty(packageName) || manifest is null)
            {
                Log.Error("Invalid package resource - package was not registered for upload");
                return false;
            }

            Log.Info($"Registering package {packageName} version {manifest.Version} with PackageManager");

            // A second registration under an existing name keeps the first resource and still
            // reports success.
            if (_packageResources.ContainsKey(packageName))
            {
                Log.Info($"Package {packageName} is already registered.");
                return true;
            }
            else
            {
                // TryAdd can still return false if another thread adds the same name between the
                // check above and this call.
                return _packageResources.TryAdd(packageName, resource);
            }
        }

        public async Task<bool> UploadPackages()
        {
            Log.Info("Uploading packages to Sidexis server...");

            var uploadResult = true;

            try
            {
                foreach (var pair in _packageResources)
                {
                    // The non-short-circuiting & means every package is attempted even after one
                    // fails, and the result is true only if all succeed; for example, true, false,
                    // true gives false.
                    uploadResult = uploadResult & await UploadPackage(pair.Value);
                }
            }
            catch (Exception e)
            {
                // An exception from any package ends the loop, so later packages are not attempted
                // and the whole call reports false.
                Log.Error("An exception occurred while uploading packages to Sidexis", e);

                return false;
            }

            return uploadResult;
        }

        public IEnumerable<PackageInfo> GetAllPackages()
        {
            // The projection is lazy, so each enumeration reopens every resource and rereads its
            // manifest; a package whose manifest can't be read is listed with a null description
            // and version 0.
            return _packageResources.Keys.Select(name =>
            {
                var manifest = LoadManifestFromResource(_packageResources[name]);

                return new PackageInfo { PackageName = name, ProductDescription = manifest?.ProductDescription, Version = manifest?.Version ?? 0 };
            });
        }

        private ManifestInfo LoadManifestFromResource(PackageResource packageResource)
        {
            using (var packageStream = packageResource.Assembly.GetManifestResourceStream(packageResource.ResourceName))
            {
                if (packageStream is null)
                {
                    Log.Error($"Cannot extract {packageResource.ResourceName} from resources.");
                    return null;
                }

                // Disposing the archive also closes the resource stream, so any caller that needs
                // the bytes again must reopen the resource, as UploadPackage does.
                using (var zipArchive = new ZipArchive(packageStream, ZipArchiveMode.Read))
                {
                    // FullName must equal manifest.xml ignoring case, so only an entry at the
                    // archive root matches, not one inside a folder.
                    var manifestEntry = zipArchive.Entries.FirstOrDefault(it => it.FullName.Equals(_manifestFileName, StringComparison.InvariantCultureIgnoreCase));
                    if (manifestEntry != null)
                    {
                        using (var stream = manifestEntry.Open())
                        {
                            var mySerializer = new XmlSerializer(typeof(ManifestInfo));
                            return (ManifestInfo) mySerializer.Deserialize(stream);
                        }
                    }
                }
            }

            // Reached when the archive has no manifest entry; a missing resource has already
            // returned null earlier.
            return null;
        }

        private async Task<bool> UploadPackage(PackageResource packageResource)
        {
            var needsUpload = false;

            // check if we should check versions and upload the package to server
            var manifestInfo = LoadManifestFromResource(packageResource);
            if (manifestInfo is null)
            {
                Log.Error($"Error trying to load Manifest info from package resource {packageResource.PackageName}");
                return false;
            }

            Log.Info($"Current Package: {packageResource.PackageName} Version: {manifestInfo.Version}");

            // ask server if it has the package registered
            Log.Info("Checking server for existing packages...");
            // The server's package list is fetched again for each package being uploaded.
            var serverPackages = (await _sidexisApiHelper.GetPackages()).ToList();
            var serverPackage = serverPackages.FirstOrDefault(p => string.Compare(p.PackageName, packageResource.PackageName, StringComparison.OrdinalIgnoreCase) == 0);
            // From here on the flag is true when the upload should be skipped: it starts true
            // whenever the server already has the package.
            needsUpload = serverPackage != null;

            if (needsUpload)
            {
                Log.Info($"Package {serverPackage.PackageName} found on server with version {serverPackage.Version}");
                
                // Worked case: a server version of 3 against a manifest version of 4 clears the
                // flag and the package is uploaded; an equal or newer server version, such as 4
                // against 4, leaves it set, so nothing is uploaded and the method returns true.
                if (serverPackage.Version < manifestInfo.Version)
                {
                    Log.Info($"Server package is old - upgrading to version {manifestInfo.Version}");
                    
                    needsUpload = false;
                }
            }

            if (!needsUpload)
            {
                // upload package
                Log.Info($"Uploading package {packageResource.PackageName} with version {manifestInfo.Version} to Sidexis...");

                // A fresh stream is opened because the one used to read the manifest was closed
                // along with its archive.
                using (var stream = packageResource.Assembly.GetManifestResourceStream(packageResource.ResourceName))
                {
                    // The flag now holds the upload outcome, which becomes the return value.
                    needsUpload = await _sidexisApiHelper.UploadPackage(packageResource.PackageName, stream);
                }

                Log.InfoFormat("Package upload {0}", needsUpload ? "successful" : "failed");
            }

            return needsUpload;
        }
    }
}
