/*
 * Exposes two boolean dose-estimation settings, DoseCalculationEnabled and IsCollimated, for
 * reading and writing over HTTP. Every route requires API-key basic authentication and the
 * s4sp.dose role. Each setter writes through DoseEstimationConfigurationSection and then calls its
 * getter, so the response is the value read back from the configuration section rather than an
 * echo of the request body.
 */
using System.Net.Http;
using System.Web.Hosting;
using System.Web.Http;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.Settings;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Controllers
{
    [ApiKeyBasicAuthentication]
    [Authorize(Roles = "s4sp.dose")]
    [RoutePrefix("api/dose")]
    public class DoseEstimationController : ApiController
    {
      private static readonly ILog Log =
               LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

              [HttpGet, Route("enable")]
              public bool GetDoseEnable()
              {
                Log.Info("Request to read DoseCalculationEnabled setting");
                // Reads through the section instance on every call, so the value reflects the
                // latest write made by the setter.
                return DoseEstimationConfigurationSection.GetInstance().DoseCalculationEnabled;
              }

              // HTTP POST api/dose/enable
              [HttpPost, Route("enable")]
              public bool SetDoseEnable([FromBody] bool doseEnable)
              {
                Log.Info($"Request to write setting DoseCalculationEnabled = {doseEnable} in configuration file");
                DoseEstimationConfigurationSection.SetDoseEnable(doseEnable);
                // Returns what the section reports after the write, which is what the client
                // should treat as the current setting.
                return GetDoseEnable();
              }

              [HttpGet, Route("collimator")]
              public bool GetIsCollimated()
              {
                Log.Info("Request to read IsCollimated setting");
                return DoseEstimationConfigurationSection.GetInstance().IsCollimated;
              }

              // HTTP POST api/dose/collimator
              [HttpPost, Route("collimator")]
              public bool SetIsCollimated([FromBody] bool isCollimated)
              {
                Log.Info($"Request to write setting IsCollimated = {isCollimated} in config file");
                DoseEstimationConfigurationSection.SetIsCollimated(isCollimated);
                // Same write-then-read pattern as SetDoseEnable, so the response shows the stored
                // collimator flag.
                return GetIsCollimated();
              }
            }
}
