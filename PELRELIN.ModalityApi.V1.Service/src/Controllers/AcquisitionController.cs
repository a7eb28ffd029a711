/*
 * Serves REST endpoints for acquisition sessions: create, list, read, update and delete them, read
 * their status or stream it as server-sent events, read and set their acquisition info, and fetch
 * image descriptions, image files and previews. Each action on a single session looks the session
 * up through the acquisition manager, answers 404 when it is missing, and then calls
 * VerifySessionAccess. That check throws 401 or 403 unless the caller's user id equals the id
 * stored on the session. CreateAcquisitionSession stamps that id on new sessions, and GetSessions
 * filters by it. Status subscriptions hand the session a ClientSubscription over the response
 * stream, and the session calls back into PushClientEventData and PushClientHeartbeatData, which
 * serialize with the same JSON settings as ordinary responses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using PELRELIN.ModalityApi.V1.Service.Extensions;
using PELRELIN.ModalityApi.V1.Types;
using Microsoft.AspNet.Identity;
using Microsoft.Web.Http;
using log4net;
using Newtonsoft.Json;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using Evvovik.Melretra.SidexisPlugin.Types.Subscriptions;
using PluginAcquisitionStatus = Evvovik.Melretra.SidexisPlugin.Types.Acquisition.AcquisitionStatus;

namespace PELRELIN.ModalityApi.V1.Service.Controllers
{
    /// <summary>
    /// Every action inherits these attributes: version 1 of the versioned route prefix, the
    /// ApiKeyBasicAuthentication filter and an Authorize role check for pelrelin.images, so
    /// handlers run only for callers in that role.
    /// </summary>
    [ApiVersion("1")]
    [RoutePrefix("api/pelrelin/modality/v{version:apiVersion}/acquisition")]
    [ApiKeyBasicAuthentication]
    [Authorize(Roles = "pelrelin.images")]
    public class AcquisitionController : ApiController
    {
        /// <summary>
        /// One log4net logger, keyed by this type, is shared by all controller instances.
        /// </summary>
        private static readonly ILog Log = LogManager.GetLogger(typeof(AcquisitionController));

        private readonly IDeviceManager _deviceManager;
        private readonly IAcquisitionManager _acquisitionManager;
        /// <summary>
        /// Used only to reach the JSON formatter's serializer settings, so pushed events are
        /// formatted like normal JSON responses.
        /// </summary>
        private readonly HttpConfiguration _webConfig;
        /// <summary>
        /// Turns the virtual acquisition route into an absolute URL that is handed to the image
        /// conversions.
        /// </summary>
        private readonly IWebHostMapper _webHostMapper;

        public AcquisitionController(
            IDeviceManager deviceManager, 
            IAcquisitionManager acquisitionManager, 
            HttpConfiguration webConfig,
            IWebHostMapper webHostMapper)
        {
            _deviceManager = deviceManager;
            _acquisitionManager = acquisitionManager;
            _webConfig = webConfig;
            _webHostMapper = webHostMapper;
        }
        
        /// <summary>
        /// The checks run in this order: a null body gives 400, low disk space gives 507
        /// Insufficient Storage, an unknown device gives 404, a busy device gives 409, a failed
        /// start gives 500, and otherwise the answer is 201 with a Location header.
        /// </summary>
        [HttpPost]
        [Route("")]
        [ResponseType(typeof(AcquisitionSession))]
        public IHttpActionResult CreateAcquisitionSession([FromBody] AcquisitionSessionInfo acquisitionSessionInfo)
        {
            if (acquisitionSessionInfo == null)
            {
                return BadRequest();
            }

            // Verify that there is enough space left on the drive.
            if (!_acquisitionManager.HasAvailableDriveSpace())
            {
                // Return error message indicating insufficient disk space
                return StatusCode((HttpStatusCode)507); // See https://www.restapitutorial.com/httpstatuscodes.html
            }

            // The device is checked only when a DeviceId is given, so a session can be created
            // without any device.
            if (!string.IsNullOrEmpty(acquisitionSessionInfo.DeviceId))
            {
                var device = _deviceManager.GetDevice(acquisitionSessionInfo.DeviceId);

                if (device == null)
                {
                    return NotFound();
                }

                if (device.DeviceStatus == Evvovik.Melretra.SidexisPlugin.Types.Devices.DeviceStatus.Busy)
                {
                    return Conflict();
                }
            }

            // The caller's user id is what VerifySessionAccess and GetSessions later compare
            // against; with no identity it stays null.
            var s = acquisitionSessionInfo.ToAcquisitionSessionInfo();
            s.UserId = User?.Identity?.GetUserId();
            var session = _acquisitionManager.StartSession(s);
            if (session == null)
            {
                return InternalServerError();
            }

            // The session's URL is the request's path, with or without a final slash, plus the
            // session id.
            var sessionUri = new Uri(base.Request.RequestUri.GetLeftPart(UriPartial.Path).TrimEnd('/') + "/" + session.SessionId);
            // GetLeftPart(UriPartial.Path) drops any query string, so a POST to
            // .../v1/acquisition/?x=1 that creates session abc gets Location
            // .../v1/acquisition/abc.
            return Created(sessionUri, session.Session.ToV1AcquisitionSession());
        }

        /// <summary>
        /// Lists only active sessions owned by the caller, optionally narrowed to one device; a
        /// caller with no user id gets 200 with no body rather than an error.
        /// </summary>
        [HttpGet]
        [Route("")]
        [ResponseType(typeof(IEnumerable<AcquisitionSession>))]
        public IHttpActionResult GetSessions(string deviceId = null)
        {
            var userId = User?.Identity?.GetUserId();
            if (string.IsNullOrEmpty(userId))
            {
                return Ok();
            }

            // An empty or missing deviceId matches every device; the query is lazy and runs when
            // the formatter serializes the response.
            var results = _acquisitionManager
                .GetActiveSessions()
                .Where(s => s.Session.UserId == userId && (string.IsNullOrEmpty(deviceId) || s.Session.DeviceId == deviceId))
                .Select(s => s.Session.ToV1AcquisitionSession());

            return Ok(results);
        }

        [HttpGet]
        [Route("{sessionId}")]
        [ResponseType(typeof(AcquisitionSession))]
        public IHttpActionResult GetSession(string sessionId)
        {
            var session = _acquisitionManager.GetSession(sessionId);
            if (session == null)
            {
                return NotFound();
            }

            // VerifySessionAccess throws HttpResponseException, which Web API turns into the 401
            // or 403 response, so no return value is checked here.
            VerifySessionAccess(session);
            return Ok(session.Session.ToV1AcquisitionSession());
        }

        /// <summary>
        /// The device change is applied before the remaining fields, so a 404 or 409 from the
        /// device step leaves the other fields untouched.
        /// </summary>
        [HttpPut]
        [Route("{sessionId}")]
        [ResponseType(typeof(AcquisitionSession))]
        public IHttpActionResult UpdateSession(string sessionId, [FromBody] AcquisitionSessionInfo sessionInfo)
        {
            if (sessionInfo == null)
            {
                return BadRequest();
            }

            var session = _acquisitionManager.GetSession(sessionId);
            if (session == null)
            {
                return NotFound();
            }
            
            VerifySessionAccess(session);

            // When DeviceId provided and changed, update device.
            if (sessionInfo.DeviceId != session.Device?.DeviceId)
            {
                var device = _deviceManager.GetDevice(sessionInfo.DeviceId);
                
                if (!string.IsNullOrEmpty(sessionInfo.DeviceId) & device == null)
                {
                    return NotFound();
                }

                if (!_acquisitionManager.SetDeviceForSession(sessionId, device))
                {
                    return Conflict();
                }
            }

            // If the manager returns null, the null-conditional yields null and the response is
            // 200 with no session body.
            var updatedSession = _acquisitionManager.UpdateSession(sessionId, sessionInfo.ToAcquisitionSessionInfo());

            return Ok(updatedSession?.ToV1AcquisitionSession());
        }

        /// <summary>
        /// Ends the session only after the ownership check and answers 200 with no body.
        /// </summary>
        [HttpDelete]
        [Route("{sessionId}")]
        public IHttpActionResult DeleteSession(string sessionId)
        {
            var session = _acquisitionManager.GetSession(sessionId);
            if (session == null)
            {
                return NotFound();
            }
            
            VerifySessionAccess(session);
            
            _acquisitionManager.EndSession(sessionId);
            return Ok();
        }

        [HttpGet]
        [Route("{sessionId}/status")]
        [ResponseType(typeof(AcquisitionStatus))]
        public IHttpActionResult GetStatus(string sessionId)
        {
            var session = _acquisitionManager.GetSession(sessionId);
            if (session == null)
            {
                return NotFound();
            }

            VerifySessionAccess(session);
            // Returns the status as it is at the moment of the call; use the subscribe route for
            // updates.
            return Ok(session.Status.ToV1AcquisitionStatus());
        }

        [HttpGet]
        [Route("{sessionId}/status/subscribe")]
        public HttpResponseMessage SubscribeToStatus(string sessionId, [FromUri] int heartbeat = 1000)
        {
            // Note that this operation deals with HttpResponseMessage rather than an IHttpActionResult. This is required
            // to support push events over the response content stream.
            var session = _acquisitionManager.GetSession(sessionId);
            if (session == null)
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }
            
            VerifySessionAccess(session);

            // Zero is allowed; any other value must lie between 500 and 10000 inclusive, so 200 or
            // 20000 gives 400, while the default of 1000 passes.
            if (heartbeat != 0 & (heartbeat < 500 || heartbeat > 10000))
            {
                var msg = $"Invalid Heartbeat interval supplied ({heartbeat})";
                Log.Warn(msg);

                return new HttpResponseMessage(HttpStatusCode.BadRequest)
                {
                    ReasonPhrase = "Invalid heartbeat parameter."
                };
            }

            // The response returns right away with content type text/event-stream. Web API runs
            // the lambda when it starts writing the body, and the session pushes through the two
            // callbacks. PushStreamContent keeps the stream open after the lambda returns, until
            // it is closed.
            var response = Request.CreateResponse();
            response.Content = new PushStreamContent((stream, content, context) =>
            {
                var client = new ClientSubscription<PluginAcquisitionStatus>(stream)
                {
                    PushEvent = PushClientEventData,
                    PushHeartbeat = PushClientHeartbeatData,
                    HeartbeatInterval = heartbeat
                };
                session.SubscribeToStatusEvents(client);
            }, "text/event-stream");

            return response;
        }

        [HttpGet]
        [Route("{sessionId}/info")]
        public IHttpActionResult GetAcquisitionInfo(string sessionId)
        {
            var session = _acquisitionManager.GetSession(sessionId);
            if (session == null)
            {
                return NotFound();
            }
            
            VerifySessionAccess(session);
            // A session with no info set yields 200 with an empty body.
            return Ok(session.AcquisitionInfo?.ToV1AcquisitionInfo());
        }

        [HttpPut]
        [Route("{sessionId}/info")]
        public IHttpActionResult SetAcquisitionInfo(string sessionId, [FromBody] AcquisitionInfo acquisitionInfo)
        {
            if (acquisitionInfo == null)
            {
                return BadRequest();
            }

            var session = _acquisitionManager.GetSession(sessionId);
            if (session == null)
            {
                return NotFound();
            }
            
            VerifySessionAccess(session);

            // If the converted status is null, the terminal-state check is skipped and the info is
            // accepted; status 423 is Locked.
            var status = session.Status.ToV1AcquisitionStatus();
            if (status != null && (status.State == AcquisitionStatus.AcquisitionState.Completed 
                               || status.State == AcquisitionStatus.AcquisitionState.Faulted 
                               || status.State == AcquisitionStatus.AcquisitionState.Cancelled))
            {
                // Prevent that meta data is added when the session has reached one of its terminal states.
                Log.Warn($"Preventing attempt to modify AcquisitionInfo while session is in state {status.State}");
                return StatusCode((HttpStatusCode)423);
            }

            // A null Rotation means none was given and is accepted; otherwise only the four right
            // angles pass, so 45 or -90 gives 400 with the message below.
            if (acquisitionInfo.Rotation != null && (acquisitionInfo.Rotation != 0 && acquisitionInfo.Rotation != 90 && acquisitionInfo.Rotation != 180 && acquisitionInfo.Rotation != 270))
            {
                Log.Error($"Invalid value set for rotation ({acquisitionInfo.Rotation}). Only values of 0, 90, 180 and 270 are accepted.");
                return BadRequest($"Invalid value set for rotation ({acquisitionInfo.Rotation}). Only values of 0, 90, 180 and 270 are accepted.");
            }
            
            session.AcquisitionInfo = acquisitionInfo.ToAcquisitionInfo();
            // The answer is read back from the session, not echoed from the request, so it
            // reflects whatever the session stored.
            return Ok(session.AcquisitionInfo?.ToV1AcquisitionInfo());
        }

        [HttpGet]
        [Route("{sessionId}/images")]
        public IHttpActionResult GetImages(string sessionId)
        {
            var session = _acquisitionManager.GetSession(sessionId);
            if (session == null)
            {
                return NotFound();
            }

            VerifySessionAccess(session);

            // This virtual path repeats the class route prefix with the version fixed to v1, so it
            // must change whenever RoutePrefix does.
            var routePrefix = _webHostMapper.MapVirtualToAbsoluteUrl("api/pelrelin/modality/v1/acquisition");
            // The absolute prefix and the session and image ids are passed to each image's
            // conversion.
            return Ok(session.GetImages(0, 0).Select(image => image.ToV1ImageInfo(routePrefix, sessionId, image.Id)));
        }

        [HttpGet]
        [Route("{sessionId}/images/{imageId}")]
        public IHttpActionResult GetImage(string sessionId, string imageId)
        {
            var session = _acquisitionManager.GetSession(sessionId);
            if (session == null)
            {
                return NotFound();
            }

            VerifySessionAccess(session);
            
            var image = session.GetImage(imageId);
            if (image == null)
            {
                return NotFound();
            }

            var routePrefix = _webHostMapper.MapVirtualToAbsoluteUrl("api/pelrelin/modality/v1/acquisition");
            return Ok(image.ToV1ImageInfo(routePrefix, sessionId, imageId));
        }

        /// <summary>
        /// Returns the raw image file; an unknown session, an unknown image and an image whose file
        /// is missing on disk each give 404 with a text message.
        /// </summary>
        [HttpGet]
        [Route("{sessionId}/images/{imageId}/media")]
        public HttpResponseMessage GetImageMedia(string sessionId, string imageId)
        {
            var session = _acquisitionManager.GetSession(sessionId);
            if (session == null)
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, $"Session {sessionId} not found");
            }
            
            VerifySessionAccess(session);
            
            var image = session.GetImage(imageId);
            if (image == null)
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, $"Image {imageId} not found");
            }

            if (!File.Exists(image.ImagePhysicalPath))
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, $"Image {imageId} not found");
            }

            return CreateFileResponse(image.ImagePhysicalPath);
        }

        /// <summary>
        /// Works like GetImageMedia but serves the preview file path instead of the full image.
        /// </summary>
        [HttpGet]
        [Route("{sessionId}/images/{imageId}/preview")]
        public HttpResponseMessage GetImageMediaPreview(string sessionId, string imageId)
        {
            var session = _acquisitionManager.GetSession(sessionId);
            if (session == null)
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, $"Session {sessionId} not found");
            }
            
            VerifySessionAccess(session);
            
            var image = session.GetImage(imageId);
            if (image == null)
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, $"Image {imageId} not found");
            }

            if (!File.Exists(image.ImagePreviewPhysicalPath))
            {
                return Request.CreateErrorResponse(HttpStatusCode.NotFound, $"Image {imageId} not found");
            }

            return CreateFileResponse(image.ImagePreviewPhysicalPath);
        }

        #region -- Helpers --

        // Not static - requires access to the current user context.
        private void VerifySessionAccess(IAcquisitionSession session)
        {
            // Throws instead of returning a result, so callers can use it as a plain statement. A
            // caller who passed authorization but has no user id gets 401. Any owner mismatch gets
            // 403 with a text body, including a session whose Session is null.
            var userId = User?.Identity?.GetUserId();
            if (string.IsNullOrEmpty(userId))
            {
                Log.Error("WebApi authorization completed, but the current user has no Id!");
                throw new HttpResponseException(HttpStatusCode.Unauthorized);
            }

            if (session.Session?.UserId != userId)
            {
                Log.Warn($"The caller does not have access rights to session {session.SessionId}");
                throw new HttpResponseException(new HttpResponseMessage(HttpStatusCode.Forbidden)
                {
                    Content = new StringContent($"You do not have access rights to session {session.SessionId}")
                });
            }
        }

        /// <summary>
        /// Checks the file again, picks a MIME type from the file extension, and opens a read-only
        /// FileStream that the StreamContent owns and disposes with the response.
        /// </summary>
        private HttpResponseMessage CreateFileResponse(string filePath)
        {
            Log.Debug("Creating response for file " + filePath);
            
            if (!File.Exists(filePath))
            {
                return new HttpResponseMessage(HttpStatusCode.NotFound);
            }

            // For example, a .png path maps to image/png; octet-stream is the fallback when the
            // lookup yields nothing.
            var contentType = MimeMapping.GetMimeMapping(filePath);
            if (string.IsNullOrEmpty(contentType))
            {
                Log.Warn("Content Type MIME cannot be determined");
                contentType = "application/octet-stream";
            }

            // 3600 seconds is one hour, sent as Cache-Control: public, max-age=3600, so shared
            // caches may also keep the file.
            const int cacheSeconds = 3600;
            return new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StreamContent(new FileStream(filePath, FileMode.Open, FileAccess.Read))
                {
                    Headers = 
                    {
                        ContentType = new MediaTypeHeaderValue(contentType)
                    }
                },
                Headers = 
                {
                    CacheControl = new CacheControlHeaderValue()
                    {
                        Public = true,
                        MaxAge = TimeSpan.FromSeconds(cacheSeconds)
                    }
                }
            };
        }

        /// <summary>
        /// With an interval of 1000, the heartbeat payload is {"Interval":1000}, unless the
        /// configured serializer settings rename properties.
        /// </summary>
        private void PushClientHeartbeatData(ClientSubscription<PluginAcquisitionStatus> client)
        {
            var payload = new { Interval = client.HeartbeatInterval };
            
            var payloadContent = JsonConvert.SerializeObject(payload, Formatting.None, _webConfig.Formatters.JsonFormatter.SerializerSettings);
            client.SendEventData(EventType.Heartbeat, payloadContent);
        }

        /// <summary>
        /// A null status is logged and dropped without sending anything; otherwise it is converted
        /// to V1 and sent as a Data event using the shared serializer settings.
        /// </summary>
        private void PushClientEventData(ClientSubscription<PluginAcquisitionStatus> client, PluginAcquisitionStatus payload)
        {
            Log.Info("Pushing acquisition status event data");
            
            if (payload == null)
            {
                Log.Warn("Empty or missing payload - ignoring push for acquisition status event");
                return;
            }

            var data = payload.ToV1AcquisitionStatus();
            var settings = _webConfig.Formatters.JsonFormatter.SerializerSettings;
            var content = JsonConvert.SerializeObject(data, Formatting.None, settings);
            client.SendEventData(EventType.Data, content);
        }

        #endregion
    }
}
