using PELRELIN.ModalityApi.V1.Service.Extensions;
using PELRELIN.ModalityApi.V1.Types;
using Microsoft.Web.Http;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using System.Web.Http;
using System.Web.Http.Description;

namespace PELRELIN.ModalityApi.V1.Service.Controllers
{
    /// <summary>
    ///     Modality service related REST API implementation.
    /// </summary>
    [ApiVersion("1")]
    [RoutePrefix("api/pelrelin/modality/v{version:apiVersion}")]
    [ApiKeyBasicAuthentication]
    [Authorize]
    public class ServiceController : ApiController
    {
        /// <summary>
        ///     Check if service is available.
        /// </summary>
        /// <returns></returns>
        [HttpGet]
        [Route("")]
        public IHttpActionResult Get()
        {
            return Ok();
        }
    }
}
