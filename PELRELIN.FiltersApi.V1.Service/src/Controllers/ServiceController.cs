/*
 * Answers an authenticated GET on the versioned API root with an empty 200, which lets callers
 * check reachability and credentials; no role is required.
 */
using System.Web.Http;
using Microsoft.Web.Http;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;

namespace PELRELIN.FiltersApi.V1.Service.Controllers
{
    [ApiVersion("1")]
    [RoutePrefix("api/pelrelin/filters/v{version:apiVersion}")]
    [ApiKeyBasicAuthentication]
    [Authorize]
    public class ServiceController : ApiController
    {
        [HttpGet]
        [Route("")]
        public IHttpActionResult Get()
        {
            return Ok();
        }
    }
}
