// Part of the imaging host stand-in: the V6 REST endpoints the plugin calls, answered in the host's JSON shapes
// (the V6 types). Every endpoint but the first three of node authentication needs a valid bearer token. State is
// kept in memory: device registrations, uploaded packages (listed by their manifest), sensor settings XML,
// viewset instances, raster images and their pixel data per patient. The viewset templates are the host's own.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Evvovik.Api.AppServices.V6.Types.Authentication;
using Evvovik.Api.AppServices.V6.Types.Device;
using Evvovik.Api.AppServices.V6.Types.Media;
using Evvovik.Api.AppServices.V6.Types.PackageDeployment;

namespace ImagingHost
{
    internal sealed class V6Api
    {
        public const string BasePath = "/evvovik/gbe/817bb19c-95cb-40f3-9501-b7baa1d35cc5/v6/";

        private static readonly DescriptorInfo IntraoralImage = new DescriptorInfo { LogicalName = "XRay2D.Intraoral", ShortName = "Intraoral", VerboseName = "Intraoral X-ray image" };

        private static readonly ViewsetTemplateInfo[] Templates =
        {
            Template("Viewset.Intraoral.Bitewings", "BW", "Bitewings left and right",
                ("Tooth16", IntraoralSensorOrientation.Rad90), ("Tooth26", IntraoralSensorOrientation.Rad90)),
            Template("Viewset.Intraoral.Anterior", "Ant", "Upper anterior teeth",
                ("Tooth13", IntraoralSensorOrientation.Rad0), ("Tooth11", IntraoralSensorOrientation.Rad0), ("Tooth23", IntraoralSensorOrientation.Rad0))
        };

        private readonly object _lock = new object();
        private readonly NodeAuthentication _authentication;
        private readonly string _instanceIdentifier;
        private readonly Dictionary<string, DeviceRegistrationInfo> _devices = new Dictionary<string, DeviceRegistrationInfo>();
        private readonly Dictionary<string, (PackageInfo Info, byte[] Data)> _packages = new Dictionary<string, (PackageInfo, byte[])>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, string> _settings = new Dictionary<string, string>();
        private readonly Dictionary<Guid, ViewsetInstanceInfo> _viewsets = new Dictionary<Guid, ViewsetInstanceInfo>();
        private readonly Dictionary<Guid, RasterImage> _images = new Dictionary<Guid, RasterImage>();

        public V6Api(NodeAuthentication authentication, X509Certificate2 serverCertificate)
        {
            _authentication = authentication;
            // Stays the same across restarts with the same certificates, as an installation's identifier does.
            _instanceIdentifier = new Guid(serverCertificate.GetCertHash().Take(16).ToArray()).ToString();
        }

        public async Task HandleAsync(HttpContext context)
        {
            var request = context.Request;
            var path = request.Path.Value ?? string.Empty;
            if (!path.StartsWith(BasePath, StringComparison.OrdinalIgnoreCase))
            {
                context.Response.StatusCode = 404;
                return;
            }

            var route = request.Method + " " + path.Substring(BasePath.Length).TrimEnd('/');
            await HandleAsync(context, route);
            Console.WriteLine($"{request.Method} {path}{request.QueryString} -> {context.Response.StatusCode}");
        }

        private async Task HandleAsync(HttpContext context, string route)
        {
            var request = context.Request;
            var response = context.Response;
            string id;

            if (Match(route, "GET authentication/intermediateCertificates", out _))
            {
                await WriteJson(response, _authentication.IntermediateCertificates);
                return;
            }

            if (Match(route, "POST authentication/authenticateClient", out _))
            {
                var clientCertificate = await context.Connection.GetClientCertificateAsync();
                await WriteJson(response, _authentication.Authenticate(await ReadJson<ClientAuthenticationRequest>(request), clientCertificate), 401);
                return;
            }

            if (Match(route, "POST authentication/refreshAuthentication", out _))
            {
                await WriteJson(response, _authentication.Refresh(await ReadJson<RefreshAuthenticationRequest>(request)), 401);
                return;
            }

            var accessToken = BearerToken(request);
            if (Match(route, "POST authentication/revokeAuthentication", out _))
            {
                response.StatusCode = _authentication.Revoke(accessToken) ? 200 : 401;
                return;
            }

            if (!_authentication.IsValid(accessToken))
            {
                response.StatusCode = 401;
                return;
            }

            if (Match(route, "GET ", out _))
            {
                // The base address: the plugin asks it to see whether the host is there.
                response.StatusCode = 200;
            }
            else if (Match(route, "GET authentication/uniqueInstanceIdentifier", out _))
            {
                await WriteJson(response, _instanceIdentifier);
            }
            else if (Match(route, "POST deviceRegistration", out _))
            {
                var device = await ReadJson<DeviceRegistrationInfo>(request);
                if (string.IsNullOrEmpty(device?.Uid))
                {
                    response.StatusCode = 400;
                    return;
                }

                lock (_lock)
                {
                    _devices[device.Uid] = device;
                }
            }
            else if (Match(route, "DELETE deviceRegistration", out _))
            {
                lock (_lock)
                {
                    response.StatusCode = _devices.Remove(request.Query["deviceUid"].ToString()) ? 200 : 404;
                }
            }
            else if (Match(route, "GET deviceRegistration", out _))
            {
                await WriteJson(response, Locked(() => _devices.Values.ToArray()));
            }
            else if (Match(route, "GET package", out _))
            {
                await WriteJson(response, Locked(() => _packages.Values.Select(p => p.Info).ToArray()));
            }
            else if (Match(route, "PUT package/*", out id))
            {
                var data = await ReadBytes(request);
                var info = ReadManifest(id, data);
                if (info == null)
                {
                    response.StatusCode = 400;
                    return;
                }

                lock (_lock)
                {
                    _packages[id] = (info, data);
                }
            }
            else if (Match(route, "GET settings/*", out id))
            {
                var xml = Locked(() => _settings.TryGetValue(id, out var value) ? value : null);
                if (xml == null)
                {
                    response.StatusCode = 404;
                    return;
                }

                response.ContentType = "application/xml; charset=utf-8";
                await response.WriteAsync(xml);
            }
            else if (Match(route, "PUT settings/*", out id))
            {
                var xml = Encoding.UTF8.GetString(await ReadBytes(request));
                try
                {
                    XDocument.Parse(xml);
                }
                catch (XmlException)
                {
                    response.StatusCode = 400;
                    return;
                }

                lock (_lock)
                {
                    _settings[id] = xml;
                }
            }
            else if (Match(route, "GET viewset", out _))
            {
                await WriteJson(response, Templates);
            }
            else if (Match(route, "PUT viewset", out _))
            {
                var creation = await ReadJson<ViewsetInstanceCreationInfo>(request);
                if (creation?.Viewboxes == null)
                {
                    response.StatusCode = 400;
                    return;
                }

                var viewboxes = creation.Viewboxes;
                for (var i = 0; i < viewboxes.Length; i++)
                {
                    viewboxes[i].OrderPosition = i + 1;
                }

                var viewset = new ViewsetInstanceInfo
                {
                    DescriptorInfo = Templates.FirstOrDefault(t => t.DescriptorInfo.LogicalName == creation.DescriptorLogicalName)?.DescriptorInfo
                        ?? new DescriptorInfo { LogicalName = creation.DescriptorLogicalName },
                    Width = creation.Width,
                    Height = creation.Height,
                    Viewboxes = viewboxes
                };
                var viewsetId = Guid.NewGuid();
                lock (_lock)
                {
                    _viewsets[viewsetId] = viewset;
                }

                await WriteJson(response, viewsetId.ToString());
            }
            else if (Match(route, "GET viewset/*", out id))
            {
                await WriteJson(response, Locked(() => Find(_viewsets, id)), 404);
            }
            else if (Match(route, "PUT viewset/*", out id))
            {
                var update = await ReadJson<ViewsetInstanceUpdateInfo>(request);
                lock (_lock)
                {
                    var viewset = Find(_viewsets, id);
                    if (viewset == null)
                    {
                        response.StatusCode = 404;
                    }
                    else if (update?.Viewboxes == null || update.Viewboxes.Length != viewset.Viewboxes.Length
                        || update.Viewboxes.Any(v => v.AssociatedImage.HasValue && !_images.ContainsKey(v.AssociatedImage.Value)))
                    {
                        response.StatusCode = 400;
                    }
                    else
                    {
                        for (var i = 0; i < update.Viewboxes.Length; i++)
                        {
                            viewset.Viewboxes[i].AssociatedImage = update.Viewboxes[i].AssociatedImage;
                        }
                    }
                }
            }
            else if (Match(route, "DELETE viewset/*", out id))
            {
                lock (_lock)
                {
                    response.StatusCode = Guid.TryParse(id, out var viewsetId) && _viewsets.Remove(viewsetId) ? 200 : 404;
                }
            }
            else if (Match(route, "POST media/rasterimage", out _))
            {
                var acquisition = await ReadJson<RasterImageAcquisitionInfo>(request);
                try
                {
                    acquisition?.Assert();
                }
                catch (Exception)
                {
                    acquisition = null;
                }

                if (acquisition == null)
                {
                    response.StatusCode = 400;
                    return;
                }

                var imageId = Guid.NewGuid();
                lock (_lock)
                {
                    _images[imageId] = new RasterImage { Acquisition = acquisition };
                }

                await WriteJson(response, new MediaUploadInfo { UploadUrl = $"{MediaUrl(request, imageId)}/upload" });
            }
            else if (Match(route, "POST media/rasterimage/*/upload", out id))
            {
                var data = await ReadBytes(request);
                MediaInfo summary;
                lock (_lock)
                {
                    var image = Find(_images, id);
                    var header = image?.Acquisition.ImageHeader;
                    if (image == null || image.Data != null)
                    {
                        response.StatusCode = image == null ? 404 : 409;
                        return;
                    }

                    if (data.Length != header.PixelWidth * header.PixelHeight * BytesPerPixel(header.PixelFormat))
                    {
                        response.StatusCode = 400;
                        return;
                    }

                    var patient = image.Acquisition.Patient ?? Guid.Empty;
                    image.Data = data;
                    summary = image.Summary = new MediaInfo
                    {
                        Id = Guid.Parse(id),
                        ImageNumber = _images.Values.Count(i => i.Summary != null && (i.Acquisition.Patient ?? Guid.Empty) == patient) + 1,
                        Name = image.Acquisition.ImageDescriptor,
                        CreationTimeStamp = image.Acquisition.GeneralAcquisitionInfo.AcquisitionDateTime ?? DateTime.Now,
                        Descriptor = new DescriptorInfo { LogicalName = image.Acquisition.ImageDescriptor },
                        IsXRay = image.Acquisition.ImageDescriptor?.StartsWith("XRay", StringComparison.OrdinalIgnoreCase) == true,
                        AnatomicRegions = image.Acquisition.AnatomicRegions,
                        Url = MediaUrl(request, Guid.Parse(id))
                    };
                }

                await WriteJson(response, new RasterImageAcquiredInfo { ScanGuid = Guid.NewGuid(), RasterImageSummary = summary });
            }
            else if (Match(route, "POST media/rasterimage/*/data", out id))
            {
                var update = await ReadJson<RasterImageUpdateInfo>(request);
                lock (_lock)
                {
                    var image = Find(_images, id);
                    if (image?.Summary == null || update == null)
                    {
                        response.StatusCode = image?.Summary == null ? 404 : 400;
                        return;
                    }

                    image.Rotation = update.Rotation ?? image.Rotation;
                    image.Summary.AnatomicRegions = update.AnatomicRegions?.AnatomicRegions ?? image.Summary.AnatomicRegions;
                }
            }
            else if (Match(route, "GET media/rasterimage/*", out id))
            {
                var data = Locked(() => Find(_images, id)?.Data);
                if (data == null)
                {
                    response.StatusCode = 404;
                    return;
                }

                response.ContentType = "application/octet-stream";
                await response.Body.WriteAsync(data, 0, data.Length);
            }
            else if (Match(route, "GET patient/*/media", out id))
            {
                Guid.TryParse(id, out var patient);
                await WriteJson(response, Locked(() => _images.Values
                    .Where(i => i.Summary != null && (i.Acquisition.Patient ?? Guid.Empty) == patient)
                    .Select(i => i.Summary).OrderBy(m => m.ImageNumber).ToArray()));
            }
            else
            {
                response.StatusCode = 404;
            }
        }

        /// <summary>
        /// Matches "METHOD path/segments" against a pattern whose "*" segment is given back in argument.
        /// </summary>
        private static bool Match(string route, string pattern, out string argument)
        {
            argument = null;
            var routeSegments = route.Split('/');
            var patternSegments = pattern.Split('/');
            if (routeSegments.Length != patternSegments.Length)
            {
                return false;
            }

            for (var i = 0; i < patternSegments.Length; i++)
            {
                if (patternSegments[i] == "*")
                {
                    argument = Uri.UnescapeDataString(routeSegments[i]);
                }
                else if (!string.Equals(patternSegments[i], routeSegments[i], StringComparison.OrdinalIgnoreCase))
                {
                    return false;
                }
            }

            return true;
        }

        private T Locked<T>(Func<T> read)
        {
            lock (_lock)
            {
                return read();
            }
        }

        private static T Find<T>(Dictionary<Guid, T> items, string id) where T : class =>
            Guid.TryParse(id, out var guid) && items.TryGetValue(guid, out var item) ? item : null;

        private static string BearerToken(HttpRequest request)
        {
            var header = request.Headers["Authorization"].ToString();
            return header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? header.Substring(7).Trim() : null;
        }

        private static string MediaUrl(HttpRequest request, Guid imageId) =>
            $"{request.Scheme}://{request.Host}{BasePath}media/rasterimage/{imageId}";

        private static int BytesPerPixel(PixelFormat format) =>
            format == PixelFormat.Gray8 ? 1 : format == PixelFormat.Gray16 ? 2 : format == PixelFormat.Bgr24 ? 3 : 4;

        /// <summary>
        /// Lists an uploaded package by the Version and ProductDescription of the manifest.xml at its root, or gives
        /// null when the body is no zip with such a manifest.
        /// </summary>
        private static PackageInfo ReadManifest(string packageName, byte[] data)
        {
            try
            {
                using (var zip = new ZipArchive(new MemoryStream(data), ZipArchiveMode.Read))
                {
                    var entry = zip.Entries.FirstOrDefault(e => e.FullName.Equals("manifest.xml", StringComparison.OrdinalIgnoreCase));
                    if (entry == null)
                    {
                        return null;
                    }

                    using (var stream = entry.Open())
                    {
                        var manifest = XDocument.Load(stream).Root;
                        return new PackageInfo
                        {
                            PackageName = packageName,
                            Version = (int)manifest.Element("Version"),
                            ProductDescription = (string)manifest.Element("ProductDescription")
                        };
                    }
                }
            }
            catch (Exception e) when (e is InvalidDataException || e is XmlException || e is FormatException || e is ArgumentNullException)
            {
                return null;
            }
        }

        private static async Task<byte[]> ReadBytes(HttpRequest request)
        {
            using (var buffer = new MemoryStream())
            {
                await request.Body.CopyToAsync(buffer);
                return buffer.ToArray();
            }
        }

        private static async Task<T> ReadJson<T>(HttpRequest request) where T : class
        {
            try
            {
                return JsonConvert.DeserializeObject<T>(Encoding.UTF8.GetString(await ReadBytes(request)));
            }
            catch (JsonException)
            {
                return null;
            }
        }

        /// <summary>Writes the value as JSON, or only the status given for a null value.</summary>
        private static async Task WriteJson(HttpResponse response, object value, int statusWhenNull = 200)
        {
            if (value == null)
            {
                response.StatusCode = statusWhenNull;
                return;
            }

            response.ContentType = "application/json; charset=utf-8";
            await response.WriteAsync(JsonConvert.SerializeObject(value));
        }

        private static ViewsetTemplateInfo Template(string logicalName, string shortName, string verboseName,
            params (string Region, IntraoralSensorOrientation Orientation)[] boxes) => new ViewsetTemplateInfo
        {
            DescriptorInfo = new DescriptorInfo { LogicalName = logicalName, ShortName = shortName, VerboseName = verboseName },
            Width = 0.1 + 0.3 * boxes.Length,
            Height = 0.5,
            Viewboxes = boxes.Select((box, i) => new ViewboxTemplateInfo
            {
                Left = 0.1 + 0.3 * i,
                Top = 0.1,
                Width = 0.25,
                Height = 0.3,
                AnatomicRegions = new[] { box.Region },
                DesiredMediaDescriptor = IntraoralImage,
                SensorOrientation = box.Orientation,
                OrderPosition = i + 1
            }).ToArray()
        };

        private sealed class RasterImage
        {
            public RasterImageAcquisitionInfo Acquisition;
            public byte[] Data;
            public MediaInfo Summary;
            public double Rotation;
        }
    }
}
