/*
 * Serves a versioned Web API whose four POST actions each load a stored image by id, run one image
 * filter on it, and return the filtered image encoded as a file. Every action follows the same
 * path. It checks the request body, looks up the resource metadata through the image manager (404
 * if absent) and loads its bitmap (410 if unreadable). It then builds filter parameters from the
 * resource's acquisition and LUT info plus request values, calls the filter service (500 if it
 * yields null), and encodes the result through CreateStreamFromBitmapSource. Exceptions raised
 * inside each action's main try block become a 500 response, and the two injected dependencies are
 * only read.
 */
using System;
using System.Linq;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using PELRELIN.FiltersApi.V1.Service.Extensions;
using PELRELIN.FiltersApi.V1.Types;
using log4net;
using Microsoft.Web.Http;
using FiltersImageResourceManager = Evvovik.Melretra.SidexisPlugin.Contracts.Filter.IFilterImageManager;
using FiltersService = Evvovik.Melretra.SidexisPlugin.Contracts.Filter.IFilterService;
using ImageResource = Evvovik.Melretra.SidexisPlugin.Types.Filters.ImageResource;
using SidexisFilterInfo = Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session.SidexisFilterInfo;
using System.Windows.Media.Imaging;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;

namespace PELRELIN.FiltersApi.V1.Service.Controllers
{
    /// <summary>
    /// Routes combine with each action's Route, so a version 1 select call is POST
    /// api/pelrelin/filters/v1/images/{id}/filters/select.
    /// </summary>
    [ApiVersion("1")]
    [RoutePrefix("api/pelrelin/filters/v{version:apiVersion}/images")]
    [ApiKeyBasicAuthentication]  // This handles authentication
    [Authorize(Roles = "pelrelin.filters")]  // This requires the specific role
    public class FiltersController : ApiController
    {
        /// <summary>
        /// Shared by all controller instances; only the encoder fallback in
        /// CreateStreamFromBitmapSource writes to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(FiltersController));

        private readonly FiltersService _filterService;
        private readonly FiltersImageResourceManager _filterImageManager;

        /// <summary>
        /// The dependencies are stored without null checks, so a null service would only show up
        /// later as an exception inside an action's try block, giving a 500.
        /// </summary>
        public FiltersController(FiltersService filterService, FiltersImageResourceManager filterImageManager)
        {
            _filterService = filterService;
            _filterImageManager = filterImageManager;
        }

        [HttpPost]
        [Route("{id}/filters/select")]
        public async Task<HttpResponseMessage> Select(string id, [FromBody]SelectFilterImageParam selectFilterImageParam)
        {
            // A missing or unparseable body binds as null, and a body without EnhancementMode
            // fails HasValue; both return 400 before the image store is touched.
            if (selectFilterImageParam == null || !selectFilterImageParam.EnhancementMode.HasValue)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Invalid filter parameters");
            }

            try
            {
                // Metadata is fetched before pixel data so an unknown id gives 404, while a known
                // id whose bitmap cannot be read gives 410 below.
                ImageResource imageResource = this._filterImageManager.Get(id);
                if (imageResource == null)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.NotFound, "Source image with id: " + id + " not found");
                }

                BitmapSource source = await this._filterImageManager.GetBitmapSource(id);
                if (source == null)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.Gone, "Unable to read image data for resource id: " + id);
                }

                // With no AcquisitionInfo, Binning falls back to Binned; the cast between the two
                // BinningMode enums converts by underlying numeric value.
                SidexisFilterInfo.SelectFilterParam param = new SidexisFilterInfo.SelectFilterParam()
                {
                    Binning = (Evvovik.Melretra.Filters.SelectFilterInfo.BinningMode)(imageResource.ImageInfo.AcquisitionInfo?.Binning ?? Evvovik.Melretra.SidexisPlugin.Types.Acquisition.BinningMode.Binned),
                    Enhancement = selectFilterImageParam.EnhancementMode.FromV1EnhancementMode(),
                    LutTransform = imageResource.ImageInfo.LutInfo
                };

                var newBitmapSource = await this._filterService.SelectFilter(source, selectFilterParam: param);
                if (newBitmapSource == null)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to apply filter to image resource id: " + id);
                }

                var acceptHeader = Request.Headers.Accept.FirstOrDefault(h => h.MediaType.StartsWith("image"));
                return CreateStreamFromBitmapSource(newBitmapSource, acceptHeader?.MediaType);
            }
            catch (Exception ex)
            {
                // Wraps the caught exception in a 500 error response rather than letting it escape
                // the action.
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        [HttpPost]
        [Route("{id}/filters/supreme")]
        public async Task<HttpResponseMessage> Supreme(string id, [FromBody]SupremeFilterImageParam supremeFilterImageParam)
        {
            // Task is nullable and required; without it the request is rejected as 400.
            if (supremeFilterImageParam == null || !supremeFilterImageParam.Task.HasValue)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Invalid filter parameters");
            }

            // Sharpness is accepted inclusively from 0 to 100, so 0 and 100 pass and 101 is
            // rejected.
            if (supremeFilterImageParam.Sharpness < 0 || supremeFilterImageParam.Sharpness > 100)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Sharpness parameter must be in the range 0-100");
            }

            try
            {
                ImageResource imageResource = this._filterImageManager.Get(id);
                if (imageResource == null)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.NotFound, "Source image with id: " + id + " not found");
                }

                BitmapSource source = await this._filterImageManager.GetBitmapSource(id);
                if (source == null)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.Gone, "Unable to read image data for resource id: " + id);
                }

                // Unlike Select, a missing AcquisitionInfo defaults Binning to Unbinned. Sharpness
                // is rescaled to a fraction, so a request value of 75 becomes 0.75.
                SidexisFilterInfo.SupremeFilterParam param = new SidexisFilterInfo.SupremeFilterParam()
                {
                    Binning = (Evvovik.Melretra.Filters.Supreme33FilterInfo.BinningMode)(imageResource.ImageInfo.AcquisitionInfo?.Binning ?? Evvovik.Melretra.SidexisPlugin.Types.Acquisition.BinningMode.Unbinned),
                    Task = supremeFilterImageParam.Task.ToSupremeTaskName(),
                    Sharpness = supremeFilterImageParam.Sharpness / 100.0,
                    LutTransform = imageResource.ImageInfo.LutInfo
                };

                var newBitmapSource = await this._filterService.Supreme33Filter(source, supremeFilterParam: param);
                if (newBitmapSource == null)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to apply filter to image resource id: " + id);
                }

                var acceptHeader = Request.Headers.Accept.FirstOrDefault(h => h.MediaType.StartsWith("image"));
                return CreateStreamFromBitmapSource(newBitmapSource, acceptHeader?.MediaType);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        [HttpPost]
        [Route("{id}/filters/ae")]
        public async Task<HttpResponseMessage> Ae(string id, [FromBody]OmegaFilterImageParam omegaFilterImageParam)
        {
            // Same body check as Supreme: a null body or a missing Task gives 400.
            if (omegaFilterImageParam == null || !omegaFilterImageParam.Task.HasValue)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Invalid filter parameters");
            }

            if (omegaFilterImageParam.Sharpness < 0 || omegaFilterImageParam.Sharpness > 100)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, "Sharpness parameter must be in the range 0-100");
            }

            try
            {
                // The conversion is run once only to test the task. An unsupported task throws
                // InvalidCastException, which becomes 400 here instead of reaching the generic 500
                // handler below; other exception types are not caught by this block.
                omegaFilterImageParam.Task.ToOmegaTaskName();
            }
            catch (InvalidCastException)
            {
                return Request.CreateErrorResponse(HttpStatusCode.BadRequest, $"Unsupported Task: {omegaFilterImageParam.Task}");
            }

            try
            {
                ImageResource imageResource = this._filterImageManager.Get(id);
                if (imageResource == null)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.NotFound, "Source image with id: " + id + " not found");
                }

                BitmapSource source = await this._filterImageManager.GetBitmapSource(id);
                if (source == null)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.Gone, "Unable to read image data for resource id: " + id);
                }

                // Sharpness is passed on as an unscaled 0–100 value, unlike Supreme's fraction;
                // the (int) cast truncates any fractional part.
                SidexisFilterInfo.OmegaFilterParam param = new SidexisFilterInfo.OmegaFilterParam()
                {
                    OmegaParam = omegaFilterImageParam.Task.ToOmegaTaskName(),
                    Sharpness = (int)omegaFilterImageParam.Sharpness,
                    LutTransform = imageResource.ImageInfo.LutInfo
                };

                var newBitmapSource = await this._filterService.OmegaFilter(source, omegaFilterParam: param);
                if (newBitmapSource == null)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to apply filter to image resource id: " + id);
                }

                var acceptHeader = Request.Headers.Accept.FirstOrDefault(h => h.MediaType.StartsWith("image"));
                return CreateStreamFromBitmapSource(newBitmapSource, acceptHeader?.MediaType);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        /// <summary>
        /// Takes no body, so there is nothing to validate before the lookup; the filter depends
        /// only on the image and its LUT info.
        /// </summary>
        [HttpPost]
        [Route("{id}/filters/unmap")]
        public async Task<HttpResponseMessage> Unmap(string id)
        {
            try
            {
                ImageResource imageResource = this._filterImageManager.Get(id);
                if (imageResource == null)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.NotFound, "Source image with id: " + id + " not found");
                }

                BitmapSource source = await this._filterImageManager.GetBitmapSource(id);
                if (source == null)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.Gone, "Unable to read image data for resource id: " + id);
                }

                // The resource's LUT info is passed directly rather than wrapped in a parameter
                // object.
                var newBitmapSource = await this._filterService.UnmapFilter(source, lutInfo: imageResource.ImageInfo.LutInfo);
                if (newBitmapSource == null)
                {
                    return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, "Unable to apply filter to image resource id: " + id);
                }

                var acceptHeader = Request.Headers.Accept.FirstOrDefault(h => h.MediaType.StartsWith("image"));
                return CreateStreamFromBitmapSource(newBitmapSource, acceptHeader?.MediaType);
            }
            catch (Exception ex)
            {
                return Request.CreateErrorResponse(HttpStatusCode.InternalServerError, ex);
            }
        }

        /// <summary>
        /// Picks an encoder by exact, case-sensitive match on the media type, encodes the bitmap as
        /// a single frame and returns it as a 200 response whose Content-Type names the format
        /// actually used.
        /// </summary>
        private HttpResponseMessage CreateStreamFromBitmapSource(BitmapSource bitmapSource, string mediaType)
        {
            BitmapEncoder encoder = null;

            switch (mediaType)
            {
                case "image/png":
                    encoder = new PngBitmapEncoder();
                    break;
                case "image/jpeg":
                    encoder = new JpegBitmapEncoder();
                    break;
                case "image/gif":
                    encoder = new GifBitmapEncoder();
                    break;
                case "image/tiff":
                    encoder = new TiffBitmapEncoder();
                    break;
                case "image/bmp":
                    encoder = new BmpBitmapEncoder();
                    break;
                // Covers null and any unlisted type, such as image/jpg or image/webp.
                default:
                    Log.Warn($"No suitable encoder found for MediaType {mediaType} - using PNG");
                    // Reassigned so the Content-Type header matches the PNG bytes actually written
                    // rather than the requested type.
                    mediaType = "image/png";
                    encoder = new PngBitmapEncoder();
                    break;
            }

            // The stream is not disposed here; it is handed to the StreamContent, which owns it
            // from then on.
            var stream = new MemoryStream();
            // BitmapFrame.Create wraps the filtered bitmap as the encoder's only frame, which Save
            // then writes.
            encoder.Frames.Add(BitmapFrame.Create(bitmapSource));
            encoder.Save(stream);
            // Save leaves the position at the end; rewinding lets StreamContent read from the
            // first byte, otherwise the response body would be empty.
            stream.Position = 0;

            // The status is always 200 here, because failures were already turned into error
            // responses by the calling action.
            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StreamContent(stream)
                {
                    Headers = { ContentType = new MediaTypeHeaderValue(mediaType) }
                }
            };
        }
    }
}
