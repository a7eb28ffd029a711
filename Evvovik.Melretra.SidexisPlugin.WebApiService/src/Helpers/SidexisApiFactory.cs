/*
 * Creates Sidexis API helpers; every helper produced is the V6 implementation, built with the
 * settings manager given to the constructor.
 */
using Evvovik.Melretra.SidexisPlugin.Contracts.Settings;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers
{
    public class SidexisApiFactory : ISidexisApiFactory
    {
        private readonly ISettingsManager _settingsManager;

        public SidexisApiFactory(ISettingsManager settingsManager)
        {
            _settingsManager = settingsManager;
        }

        public ISidexisApiHelper CreateSidexisApiHelper()
        {
            // Each call returns a new instance.
            return new SidexisApiHelperV6(_settingsManager);
        }
    }
}
