/*
 * Issues access tokens to Sidexis clients that present a TLS client certificate, and reports
 * device state to callers holding either such a certificate or a valid access token. Both token
 * routes validate the certificate through ClientCertificateAuthorizationService, then hand off to
 * HandleAuthenticationTokenRequest, which maps the authentication reason to a role set and asks
 * IAccessTokenService for a token. The GET route supplies no intermediate certificates and the
 * Unspecified reason, while the POST route takes both from its body. The Unity container is kept
 * so device-status requests can resolve the device registrar when they run.
 */
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Web;
using log4net;
using log4net.Repository.Hierarchy;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ModelBinding;
using Evvovik.Melretra.SidexisPlugin.Contracts.Authentication;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces;
using Unity;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Authentication;
using Microsoft.Extensions.Primitives;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Kestrel.Services;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Kestrel.Controllers
{
  [Route("api/sidexis-auth")]
  public class SidexisAuthController : Controller
  {
    private static readonly ILog Log = LogManager.GetLogger(
      System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    private IUnityContainer _unityContainer;

    private IAccessTokenService _accessTokenService;

    private readonly ClientCertificateAuthorizationService _clientCertificateAuthorizationService;

    public SidexisAuthController(IUnityContainer unityContainer, ClientCertificateAuthorizationService clientCertificateAuthorizationService)
    {
      _unityContainer = unityContainer;
      _clientCertificateAuthorizationService = clientCertificateAuthorizationService;

      // Resolved once per controller instance; the same service creates tokens here and validates
      // them in GetDeviceStatus.
      _accessTokenService = _unityContainer.Resolve<IAccessTokenService>();
    }

    [HttpGet]
    public async Task<ActionResult> GetAuthenticationToken()
    {
      var clientCertificate = await HttpContext.Connection.GetClientCertificateAsync();

      // Passing null intermediates lets the validation service fetch them itself for
      // Sidexis-issued certificates.
      var certIsValid = await _clientCertificateAuthorizationService.ValidateCertificate(clientCertificate, null);

      if (!certIsValid)
      {
        return Unauthorized("Certificate not valid for this request.");
      }

      // Unspecified falls through to the default branch below, which grants the full role set.
      return HandleAuthenticationTokenRequest(clientCertificate, DeviceAuthenticationReason.Unspecified);
    }

    [HttpPost]
    public async Task<ActionResult> GetAuthenticationToken([FromBody] AuthenticationTokenRequest authenticationTokenRequest)
    {
      var clientCertificate = await HttpContext.Connection.GetClientCertificateAsync();

      X509Certificate2Collection intermediateCerts = null;

      // Checked before certificate validation, so a missing body yields 400 even when the
      // certificate would be rejected.
      if (authenticationTokenRequest == null)
      {
        return BadRequest("A request body is required for this operation.");
      }

      // Intermediates are imported only when provided; otherwise null is passed on and the
      // validation service may fetch them.
      if (authenticationTokenRequest.IntermediateCertificates != null)
      {
        intermediateCerts = new X509Certificate2Collection();
        intermediateCerts.Import(authenticationTokenRequest.IntermediateCertificates);
      }

      var certIsValid = await _clientCertificateAuthorizationService.ValidateCertificate(clientCertificate, intermediateCerts);

      if (!certIsValid)
      {
        return Unauthorized("Certificate not valid for this request.");
      }

      return HandleAuthenticationTokenRequest(clientCertificate, authenticationTokenRequest.Reason);
    }

    [HttpGet, Route("device-status")]
    public async Task<ActionResult> GetDeviceStatus()
    {
      Log.Info("Handling request for device status");

      var clientCertificate = await HttpContext.Connection.GetClientCertificateAsync();

      var certIsValid = await _clientCertificateAuthorizationService.ValidateCertificate(clientCertificate, null);

      // Callers without a valid certificate may still get status by presenting the access token
      // header; without that header the request stays unauthorized.
      if (!certIsValid)
      {
        Log.Debug("Client certificate missing or invalid - checking access token...");

        if (Request.Headers.ContainsKey(SidexisHeaderNames.SidexisAccessToken))
        {
          StringValues headerValues = Request.Headers[SidexisHeaderNames.SidexisAccessToken];
          // A null result from the token service means the token was rejected.
          var accessToken = _accessTokenService.ValidateAccessToken(headerValues);

          certIsValid = accessToken != null;
        }
      }

      if (certIsValid)
      {
        // Resolved per request from the container rather than injected through the constructor.
        var deviceRegistrar = _unityContainer.Resolve<IDeviceRegistrar>();
        return Ok(deviceRegistrar.DeviceState);
      }

      Log.Error("Request for device status is unauthorized.");
      return Unauthorized();
    }

    /// <summary>
    /// Builds the token response for a certificate the caller has already validated. The
    /// certificate subject identifies the client, the optional client and server Uid headers are
    /// passed along as client id and device serial, and a null token from the service yields 401.
    /// </summary>
    private ActionResult HandleAuthenticationTokenRequest(X509Certificate2 clientCertificate, DeviceAuthenticationReason reason)
    {
      Log.Info("Sidexis client is requesting an access token.");

      if (clientCertificate == null)
      {
        return Unauthorized("A certificate is required for this operation.");
      }

      string sidexisClientUid = null;

      string deviceSerial = null;

      var sidexisSubjectName = clientCertificate.Subject;

      Log.Info($"Sidexis client authenticated successfully with Subject: {sidexisSubjectName}, Reason: {reason}");

      // Both Uid headers are optional; an absent header leaves its value null when passed to
      // CreateAccessToken.
      if (Request.Headers.ContainsKey(SidexisHeaderNames.SidexisClientUid))
      {
        sidexisClientUid = (string)Request.Headers[SidexisHeaderNames.SidexisClientUid];
        Log.Info("Sidexis Client Uid: " + sidexisClientUid);
      }

      if (Request.Headers.ContainsKey(SidexisHeaderNames.SidexisServerUid))
      {
        deviceSerial = (string)Request.Headers[SidexisHeaderNames.SidexisServerUid];
        Log.Info("Sidexis Server Uid: " + deviceSerial);
      }

      // Each reason selects a fixed list of role names: Acquisition gets six, DeviceSettings four,
      // DeviceStatus only s4sp.sidexis.
      string[] permissionTypes;
      if (reason == DeviceAuthenticationReason.Acquisition)
      {
        Log.Info("Setting permissions for Acquisition");
        permissionTypes = new[]{
          "pelrelin.devices",
          "pelrelin.images",
          "pelrelin.filters",
          "s4sp.sidexis",
          "s4sp.rescue",
          "s4sp.devices"};
      }
      else if (reason == DeviceAuthenticationReason.DeviceSettings)
       {
          Log.Info("Setting permissions for Device Settings");
          permissionTypes = new[]{
          "s4sp.sidexis",
          "s4sp.devices",
          "s4sp.rescue",
          "s4sp.upgrade"
          };
       }
       else if (reason == DeviceAuthenticationReason.DeviceStatus)
       {
        Log.Info("Setting permissions for Device Status");
        permissionTypes = new[]{
          "s4sp.sidexis"
        };
      }
       else
       {
          // Unspecified and any other reason get the union of the Acquisition and DeviceSettings
          // lists, seven roles in all.
          Log.Warn("No reason provided with Authentication request. Setting required permissions.");
          permissionTypes = new[]{
          "pelrelin.devices",
          "pelrelin.images",
          "pelrelin.filters",
          "s4sp.sidexis",
          "s4sp.devices",
          "s4sp.rescue",
          "s4sp.upgrade"};
       }

      // The token service receives the certificate subject as the client identity together with
      // the chosen roles and the header values.
      var accessToken = _accessTokenService.CreateAccessToken(sidexisSubjectName, permissionTypes, sidexisClientUid, deviceSerial);
       if (accessToken != null)
       {
        Log.Info($"Access token created for Sidexis with reason: {reason}");
        return Ok(new AuthenticationTokenResponse()
         {
           AccessToken = accessToken.AccessToken,
           Expires = accessToken.Expires
         });
        }

        return Unauthorized();
    }
  }
}
