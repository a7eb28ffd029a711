using System;
using System.Configuration;

namespace Evvovik.Melretra.SidexisPlugin.Types
{
    /// <summary>
    /// Helpers around the running process' configuration.
    /// </summary>
    public static class RuntimeEnvironment
    {
        private const string BaseDirParameter = "baseDir";

        /// <summary>
        /// Gives every provider of the protected configuration section a "baseDir" parameter, the
        /// application's base directory, where it has none yet. A read-only section (one obtained
        /// from ConfigurationManager.GetSection) is left as it is. The section name is not changed.
        /// </summary>
        public static void EnsureBaseDirInConfigSectionIsSet(ref ProtectedConfigurationSection section, ref string sectionName)
        {
            if (section == null || section.IsReadOnly())
            {
                return;
            }

            foreach (ProviderSettings provider in section.Providers)
            {
                if (string.IsNullOrEmpty(provider.Parameters[BaseDirParameter]))
                {
                    provider.Parameters[BaseDirParameter] = AppDomain.CurrentDomain.BaseDirectory;
                }
            }
        }
    }
}
