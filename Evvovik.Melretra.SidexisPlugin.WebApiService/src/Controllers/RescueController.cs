/*
 * Serves abandoned Sidexis sessions to callers with the s4sp.rescue role. Callers can list the
 * sessions, read a session's info or viewset, resend its images, export them as a zip, or delete
 * the session. Each per-session endpoint first resolves the id through the session manager and
 * throws 404 when the session is unknown. A resend runs in the background while the session's
 * IsResending flag is raised. An export streams the created archive and then deletes the file. A
 * delete removes the session, schedules immediate cleanup of its folder, and marks the device
 * available once no abandoned sessions remain.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using System.Web.Http;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRecovery;
using Evvovik.Melretra.SidexisPlugin.Contracts.Sidexis;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis;
using IAcquisitionManager = Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition.IAcquisitionManager;
using Services_DeviceRegistrar = Evvovik.Melretra.SidexisPlugin.WebApiService.Services.DeviceRegistrar;
using DeviceState = Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration.DeviceState;
using IDeviceRegistrar = Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration.IDeviceRegistrar;
using ISidexisApiHelper = Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces.ISidexisApiHelper;
using ISidexisSessionManager = Evvovik.Melretra.SidexisPlugin.Contracts.Sidexis.ISidexisSessionManager;
using SidexisSessionInfo = Evvovik.Melretra.SidexisPlugin.Types.Sidexis.SidexisSessionInfo;
using ViewsetInstance = Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets.ViewsetInstance;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Controllers
{
  [RoutePrefix("api/rescue")]
  [ApiKeyBasicAuthentication]
  [Authorize(Roles = "s4sp.rescue")]
  public class RescueController : ApiController
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(RescueController));

    private readonly IAcquisitionManager _acquisitionManager;
    private readonly ISidexisSessionManager _sidexisSessionManager;
    private readonly ISidexisApiHelper _sidexisApiHelper;
    private readonly IDeviceRegistrar _deviceRegistrar;

    /// <summary>
    /// The helper is disposed only when the injected implementation is IDisposable; otherwise only
    /// the base disposal runs.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
      
      (_sidexisApiHelper as IDisposable)?.Dispose();
      base.Dispose(disposing);
    }

    public RescueController(
      IAcquisitionManager acquisitionManager,
      ISidexisSessionManager sidexisSessionManager,
      ISidexisApiHelper sidexisApiHelper,
      IDeviceRegistrar deviceRegistrar)
    {
      _acquisitionManager = acquisitionManager;
      _sidexisSessionManager = sidexisSessionManager;
      _sidexisApiHelper = sidexisApiHelper;
      _deviceRegistrar = deviceRegistrar;
    }

    [HttpGet]
    [Route("")]
    public IEnumerable<string> GetSessions()
    {
      Log.InfoFormat("Get Rescue Sessions called");
      // Only the session ids are returned; the full info is fetched per id from the other
      // endpoints.
      return _sidexisSessionManager.GetAbandonedSessions().Select(info => info.SessionId);
    }
    
    [HttpGet]
    [Route("{sessionId}")]
    public SidexisSessionInfo GetAbandonedSessionInfo(string sessionId)
    {
      Log.Debug($"Gets Sidexis session info for session id {sessionId}");
      var session = _sidexisSessionManager.GetAbandonedSession(sessionId);
      if (session == null)
      {
        Log.DebugFormat("Abandoned session not found {0}", sessionId);
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }
      return _sidexisSessionManager.GetAbandonedSessionInfo(session);
    }

    [HttpPost]
    [Route("{sessionId}/resend")]
    public SidexisSessionInfo ResendImages(string sessionId)
    {
      Log.Debug($"Resend Images for session id {sessionId}");
      var session = _sidexisSessionManager.GetAbandonedSession(sessionId);
      if (session == null)
      {
        Log.Debug($"Abandoned session not found {sessionId}");
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      // A session whose info cannot be obtained is rejected before its IsResending flag is
      // touched.
      if (_sidexisSessionManager.GetAbandonedSessionInfo(session) == null)
      {
        Log.Debug($"Abandoned session info not found {sessionId}");
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      // The flag is raised before the resend starts, so it is already set when the response is
      // built below.
      session.IsResending = true;
      // The continuation is not awaited, so the request returns while the resend runs. A
      // continuation only runs once its task has finished, and IsCompleted is true for faulted and
      // canceled tasks too, so the flag is cleared however the resend ends.
      _sidexisSessionManager.ResendAbandonedImages(session).ContinueWith(task =>
      {
        if (task.IsCompleted)
        {
          session.IsResending = false;
          Log.Info($"Finished resending images for SessionId: {session.SessionId}, IsResending: {session.IsResending}");
        }
      });
      // The session is looked up again by id, so if it was removed in the meantime, this throws
      // 404.
      return GetAbandonedSessionInfo(sessionId);
    }

    [HttpGet]
    [Route("{sessionId}/viewset")]
    public ViewsetInstance GetAbandonedViewset(string sessionId)
    {
      Log.Debug($"Resend Images for session id {sessionId}");
      var session = _sidexisSessionManager.GetAbandonedSession(sessionId);
      if (session == null)
      {
        Log.DebugFormat("Abandoned session not found {0}", sessionId);
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }
      return _sidexisSessionManager.GetAbandonedViewset(session);
    }

    [HttpGet]
    [Route("{sessionId}/export")]
    public async Task<HttpResponseMessage> DownloadImages(string sessionId)
    {
      Log.Debug($"Downloading Images for session {sessionId}");
      var session = _sidexisSessionManager.GetAbandonedSession(sessionId);
      if (session == null)
      {
        Log.DebugFormat("Abandoned session not found {0}", sessionId);
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      // A missing archive file gives a returned 404 response, not a thrown exception.
      var zipFile = await _sidexisSessionManager.CreateAbandonedImageArchive(session);
      if (File.Exists(zipFile))
      {
        var response = Request.CreateResponse(HttpStatusCode.OK);
        // The callback runs while the response is being written. The finally block closes the
        // stream, which ends the body, and deletes the archive even if the copy fails, so each
        // export removes the file it produced.
        response.Content = new PushStreamContent(
          (stream, content, context) =>
          {
            try
            {
              using (var fileStream = File.OpenRead(zipFile))
              {
                fileStream.CopyTo(stream);
              }
            }
            finally
            {
              stream.Close();
              File.Delete(zipFile);
            }
          }, "application/zip");
        return response;
      }
      return Request.CreateResponse(HttpStatusCode.NotFound);
    }

    [HttpDelete]
    [Route("{sessionId}")]
    public void DeleteSession(string sessionId)
    {
      Log.Info($"DeleteSession for session id {sessionId}");
      var session = _sidexisSessionManager.GetAbandonedSession(sessionId);
      if (session == null)
      {
        Log.Debug($"Abandoned session not found {sessionId}");
        throw new HttpResponseException(HttpStatusCode.NotFound);
      }

      // The path is read before the session is removed, because the cleanup call after the removal
      // still needs it.
      var sessionPath = session.SessionPath;
      try
      {
        Log.Debug($"Removing session folder {sessionPath}.");
        _sidexisSessionManager.RemoveAbandonedSession(sessionId);
        // A zero delay schedules cleanup of the session folder right away.
        _acquisitionManager.ScheduleSessionCleanup(System.TimeSpan.Zero, sessionId, sessionPath);

        var abandonedSessions = _sidexisSessionManager.GetAbandonedSessions();
        // A null or empty list counts as no rescue sessions left. The recovery call runs only when
        // the injected registrar is the concrete DeviceRegistrar; any other implementation skips
        // it without notice.
        if (abandonedSessions == null || !abandonedSessions.Any())
        {
          Log.Info("No more rescue session - setting status to Available.");
          (_deviceRegistrar as Services_DeviceRegistrar)?.RecoverDeviceAndRegister(DeviceState.available);
        }
        Log.Info($"Finished DeleteSession for session id {sessionId}");
      }
      catch (Exception e)
      {
        // The error is logged and then rethrown with throw;, which keeps the original stack trace
        // for the caller.
        Log.Error("Exception occurred while removing session folder.", e);
        throw;
      }
    }
  }
}
