/*
 * Exposes a versioned HTTP API for creating, describing, downloading and deleting image resources,
 * and passes all storage work to the injected filter image manager. An image can be created in two
 * ways: from a multipart upload that carries a JSON image description and a PNG body, or from a
 * modality session. Each input is converted with extension methods before it reaches the manager's
 * Create. Resources the manager returns are turned into the V1 shape using the absolute URL of the
 * images collection. Media downloads stream the file at the resource's physical path, and callers
 * need basic authentication plus the role named on the class.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Web.Http.Results;
using System.IO;
using System.Threading.Tasks;
using Microsoft.Web.Http;
using Newtonsoft.Json;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using PELRELIN.FiltersApi.V1.Service.Extensions;
using Evvovik.Melretra.SidexisPlugin.Contracts.Filter;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using V1ImageInfo = PELRELIN.FiltersApi.V1.Types.ImageInfo;
using V1ModalitySession = PELRELIN.FiltersApi.V1.Types.ModalitySession;
using V1ImageResource = PELRELIN.FiltersApi.V1.Types.ImageResource;

namespace PELRELIN.FiltersApi.V1.Service.Controllers
{

    [ApiVersion("1")]
    [RoutePrefix("api/pelrelin/filters/v{version:apiVersion}/images")]
    [ApiKeyBasicAuthentication]
    [Authorize(Roles = "pelrelin.filters")]
    public class ImagesController : ApiController
    {
        /// <summary>
        /// Every action reads or changes image resources through this manager; the controller keeps
        /// no image state of its own.
        /// </summary>
        private readonly IFilterImageManager _filterImageManager;
        /// <summary>
        /// Turns the virtual collection path into the absolute base URL passed to every V1 resource
        /// conversion.
        /// </summary>
        private readonly IWebHostMapper _webHostMapper;
        private static readonly ILog Log = LogManager.GetLogger(typeof(ImagesController));

        public ImagesController(IFilterImageManager filterImageManager, IWebHostMapper webHostMapper)
        {
            _filterImageManager = filterImageManager;
            _webHostMapper = webHostMapper;
        }

        /// <returns>Task result containing an IHttpActionResult</returns>
        [HttpPost]
        [Route("")]
        public async Task<IHttpActionResult> Post()
        {
            // ContentLength is null when the length is unknown, so such requests skip this check
            // and go on to the multipart test.
            if (Request.Content.Headers.ContentLength == 0)
                return BadRequest("No content supplied");

            // Any exception below is logged and becomes a 500, including malformed JSON in the
            // image description and a part that has no Content-Disposition header.
            try
            {
                if (Request.Content.IsMimeMultipartContent())
                {
                    // Every part is buffered in memory before any part is inspected, so memory use
                    // grows with the size of the upload.
                    var multipartStreamProvider = new MultipartMemoryStreamProvider();
                    await Request.Content.ReadAsMultipartAsync(multipartStreamProvider);

                    V1ImageInfo imageInfo = null;
                    Stream inputStream = null;
                    string mediaType = null;

                    using (var enumerator = multipartStreamProvider.Contents.GetEnumerator())
                    {
                        while (enumerator.MoveNext())
                        {
                            var part = enumerator.Current;

                            // Quotes are stripped and the name is lowercased, so name="ImageInfo"
                            // matches "imageinfo". Parts with other names, or with no name, match
                            // no case and are ignored.
                            var key = part.Headers.ContentDisposition.Name?.Trim('\"').ToLowerInvariant();

                            switch (key)
                            {
                                case "imageinfo":
                                    var imageInfoString = await part.ReadAsStringAsync();
                                    // If the same part name appears twice, the later part
                                    // overwrites the earlier one. A JSON body of null leaves
                                    // imageInfo null and leads to the 400 below.
                                    imageInfo = JsonConvert.DeserializeObject<V1ImageInfo>(imageInfoString);
                                    continue;

                                case "imagemedia":
                                        mediaType = part.Headers?.ContentType?.MediaType;
                                        // Only an exact "image/png" is accepted. A missing content
                                        // type gives a null mediaType, and the request fails with
                                        // 415 at once, even if the description was already read.
                                        if (mediaType != "image/png")
                                        {
                                            Log.Error($"Media type {mediaType} is not supported.");
                                            return StatusCode(HttpStatusCode.UnsupportedMediaType);
                                        }

                                        inputStream = await part.ReadAsStreamAsync();
                                    continue;
                            }
                        }
                    }

                    // Both parts are required, but their order in the body does not matter.
                    if ((inputStream == null) || (imageInfo == null))
                    {
                        Log.Error("Incomplete request, not all parts were supplied for this multipart/form-data request.");
                        return BadRequest("The request is incomplete. Please make sure to supply all required parts.");
                    }
                    else
                    {
                        // By this point mediaType can only be "image/png", because every other
                        // value already returned 415.
                        var resource = await _filterImageManager.Create(inputStream, mediaType, imageInfo.FromV1ImageInfo());
                        
                        // The manager signals a failed creation with null, which is reported as a
                        // 500 with no detail.
                        if (resource == null)
                        {
                            return InternalServerError();
                        }
                        else
                        {
                            Log.Info($"Image Resource Created with Id: {resource.Id}");
                            // The Location is empty; the response body carries the new resource
                            // built against the collection's base URL.
                            return Created(string.Empty, resource.ToV1ImageResource(_webHostMapper.MapVirtualToAbsoluteUrl("api/pelrelin/filters/v1/images")));
                        }
                    }
                }
                else
                {
                    Log.Error($"Request must be multipart/form-data");
                    return BadRequest("Request is not formatted as a multipart/form-data");
                }
            }
            catch (Exception ex)
            {
                Log.Error("Image Upload Exception", ex);
                return InternalServerError();
            }
        }

        /// <summary>
        /// Web API binds a complex parameter like this from the request body. A missing or
        /// unreadable body leaves it null, which gives a 400. This path uses the synchronous Create
        /// overload.
        /// </summary>
        [HttpPost]
        [Route("{modality}")]
        public IHttpActionResult Post(V1ModalitySession modality)
        {
            try
            {
                if (modality != null)
                {
                    var resource = _filterImageManager.Create(modality.FromV1ModalitySession());
                    if (resource == null)
                    {
                        Log.Info($"Modality session or image not found: ({modality})");
                        // A null result here means the referenced session or its image could not
                        // be found, so the response is 404 rather than 500.
                        return NotFound();
                    }

                    Log.Info($"Image resource from a Modality session: ({resource})");
                    return Created(string.Empty, resource.ToV1ImageResource(_webHostMapper.MapVirtualToAbsoluteUrl("api/pelrelin/filters/v1/images")));
                }

                Log.Error("Bad input parameter.");
                return BadRequest();
            }
            catch (Exception exception)
            {
                Log.Error("Exception encountered", exception);
                // Unlike the other actions, an exception on this path is reported as 400.
                return BadRequest();
            }
        }

        [HttpGet]
        [Route("{id}")]
        public IHttpActionResult Get(string id)
        {
            try
            {
                // The id is passed to the manager unchanged; a null result means the resource does
                // not exist and gives a 404.
                var resource = _filterImageManager.Get(id);

                if (resource == null)
                {
                    return NotFound();
                }

                return Ok(resource.ToV1ImageResource(_webHostMapper.MapVirtualToAbsoluteUrl("api/pelrelin/filters/v1/images")));
            }
            catch (Exception exception)
            {
                Log.Error("Exception encountered retrieving image", exception);
                return InternalServerError();
            }
        }

        [HttpGet]
        [Route("{id}/media")]
        public IHttpActionResult GetMedia(string id)
        {
            try
            {
                var resource = _filterImageManager.Get(id);

                if (resource == null)
                {
                    return NotFound();
                }

                // The resource metadata can outlive its file on disk; in that case the response is
                // 410 Gone, not 404.
                var mediaFileName = resource.ImagePhysicalPath;

                if (!File.Exists(mediaFileName))
                {
                    Log.Warn($"Image media file ${resource.ImagePhysicalPath} is not available");
                    return StatusCode(HttpStatusCode.Gone);
                }

                // The type is guessed from the file extension; when no type is found,
                // application/octet-stream is used instead.
                var contentType = MimeMapping.GetMimeMapping(mediaFileName);

                if (string.IsNullOrEmpty(contentType))
                {
                    Log.Warn("Content Type MIME cannot be determined");
                    contentType = "application/octet-stream";
                }

                // The file is opened only here. Clients may cache the response publicly for 3600
                // seconds, which is one hour.
                var msgResponse = new HttpResponseMessage(HttpStatusCode.OK) {
                    Content = new StreamContent(new FileStream(mediaFileName, FileMode.Open, FileAccess.Read))
                    {
                        Headers = { ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue(contentType) }
                    },
                    Headers = { CacheControl = new System.Net.Http.Headers.CacheControlHeaderValue() 
                    { 
                        Public = true,
                        MaxAge = TimeSpan.FromSeconds(3600)
                    } }
                };

                return ResponseMessage(msgResponse);
            }
                    catch (FileNotFoundException )
            {
                Log.Error($"Image media file for resource {id} not found");
                return StatusCode(HttpStatusCode.Gone);
            }
            catch (Exception exception)
            {
                Log.Error("Exception encountered retrieving image", exception);
                return InternalServerError();
            }
        }

        [HttpDelete]
        [Route("{id}")]
        public IHttpActionResult Delete(string id)
        {
            // This lookup is outside the try block, so an exception raised here leaves the action
            // without being logged by it.
            var resource = _filterImageManager.Get(id);
            if (resource == null)
            {
                return NotFound();
            }

            try
            {
                // A false result or an exception from Delete falls through to the 500 below; only
                // a successful deletion gives 204 with no body.
                if (_filterImageManager.Delete(id))
                {
                    return new StatusCodeResult(HttpStatusCode.NoContent, this);
                }
            }
            catch (Exception exception)
            {
                Log.Error("Exception encountered deleting image", exception);
            }

            return InternalServerError();
        }
    }
}
