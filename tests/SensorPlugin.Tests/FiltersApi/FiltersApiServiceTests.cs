/*
 * Runs against the service process shared through ServiceCollection. It checks that the version 1
 * filters route answers the default client and the configuration client, and refuses a client with
 * no caller. It checks that both filter modules appear as loaded in the service's output. Finally
 * it loads the service's exe into the test process to check how FilterRegistrar calls the
 * factories registered under each key.
 */
using System.IO;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using Evvovik.Melretra.SidexisPlugin.Contracts.Filter;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;
using SensorPlugin.Tests.Service;
using Xunit;

namespace SensorPlugin.Tests.FiltersApi
{
    /// <summary>
    /// What of the filters API runs under Mono: the image and filter routes and the filter modules' registration go
    /// through classes that implement WPF-typed interface methods, which Mono can't load (see the README).
    /// </summary>
    [Collection(ServiceCollection.Name)]
    public class FiltersApiServiceTests
    {
        private readonly RunningService _service;

        public FiltersApiServiceTests(RunningService service)
        {
            _service = service;
        }

        [Fact]
        public async Task Service_AnswersVersionOne_ToAnyKnownCaller()
        {
            // The first two clients must get 200, and Client(null), which names no caller, must
            // get 401.
            Assert.Equal(HttpStatusCode.OK, (await _service.Client().GetAsync("api/pelrelin/filters/v1")).StatusCode);
            Assert.Equal(HttpStatusCode.OK, (await _service.Client("configuration", "local-configuration-key").GetAsync("api/pelrelin/filters/v1")).StatusCode);
            Assert.Equal(HttpStatusCode.Unauthorized, (await _service.Client(null).GetAsync("api/pelrelin/filters/v1")).StatusCode);
        }

        [Fact]
        public void FilterModules_AreFoundAndLoadedAtStart()
        {
            // These checks match the service's captured output, so the wording of the
            // module-loading lines must stay exactly as written here.
            Assert.Contains("Loading module Evvovik.Melretra.SidexisPlugin.OmegaFilters.OmegaFiltersModule", _service.Output);
            Assert.Contains("Loading module Evvovik.Melretra.SidexisPlugin.ImageFilters.ImageFiltersModule", _service.Output);
        }

        [Fact]
        public void Registrar_MakesANewFilterPerCall_FromTheFactoryOfItsKey()
        {
            // FilterRegistrar is created by reflection from the service's exe, loaded into this
            // process, so it is tested apart from the running service.
            var service = Assembly.LoadFrom(Path.Combine(_service.Folder, ServiceProcess.ExeName));
            var registrar = (IFilterRegistrar)service.CreateInstance("Evvovik.Melretra.SidexisPlugin.WebApiService.Services.FilterRegistrar");
            int omega = 0, select = 0;
            registrar.RegisterFilter(SidexisFilterInfo.OmegaFilterParam.FILTER_KEY, () => { omega++; return null; });
            registrar.RegisterFilter(SidexisFilterInfo.SelectFilterParam.FILTER_KEY, () => { select++; return null; });

            // Two Omega requests and one for the Supreme key, for which no factory is registered;
            // that request must not throw and must not run another key's factory.
            registrar.CreateFilter(SidexisFilterInfo.OmegaFilterParam.FILTER_KEY);
            registrar.CreateFilter(SidexisFilterInfo.OmegaFilterParam.FILTER_KEY);
            registrar.CreateFilter(SidexisFilterInfo.SupremeFilterParam.FILTER_KEY);

            // The Omega factory runs once per call, so the registrar does not cache a created
            // filter, and the Select factory never runs because its key was never asked for.
            Assert.Equal(2, omega);
            Assert.Equal(0, select);
        }
    }
}
