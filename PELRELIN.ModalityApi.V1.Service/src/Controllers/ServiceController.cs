using System.Net.Http;
using System.Web.Http;
using Microsoft.Web.Http;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;

namespace PELRELIN.ModalityApi.V1.Service.Controllers
{
    /// <summary>
    /// Controller for modality API service version 1.
    /// </summary>
    [ApiVersion("1")]
    [RoutePrefix("api/pelrelin/modality/v{version:apiVersion}")]
    [ApiKeyBasicAuthentication]
    [Authorize]
    public class ServiceController : ApiController
    {
        /// <summary>
        /// Gets the API for version 1
        /// </summary>
        [HttpGet]
        [Route("")]
        public IHttpActionResult Get()
        {
            // An empty 200 response is the whole reply; reaching it shows the service is up and
            // the caller passed authentication and authorisation.
            return Ok();
        }
    }}
