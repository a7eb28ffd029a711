using System.Configuration;
using System.IO;

namespace Evvovik.Melretra.SidexisPlugin.Types.Authentication
{
    /// <summary>
    /// Protects or unprotects the appSettings section of a configuration file with DPAPI.
    /// </summary>
    public class DpaAppSettingProtector
    {
        private const string ProviderName = "DataProtectionConfigurationProvider";

        /// <summary>
        /// Returns false when the section could not be changed or saved (for example for want of
        /// rights). A missing file throws FileNotFoundException.
        /// </summary>
        public bool EncryptDpaAppSetting(string path)
        {
            return Change(path, true);
        }

        public bool DecryptDpaAppSetting(string path)
        {
            return Change(path, false);
        }

        private static bool Change(string path, bool protect)
        {
            if (!File.Exists(path))
            {
                throw new FileNotFoundException("Configuration file not found", path);
            }

            try
            {
                var configuration = ConfigurationManager.OpenMappedExeConfiguration(
                    new ExeConfigurationFileMap { ExeConfigFilename = path }, ConfigurationUserLevel.None);
                var sectionInformation = configuration.AppSettings.SectionInformation;
                if (protect && !sectionInformation.IsProtected)
                {
                    sectionInformation.ProtectSection(ProviderName);
                }
                else if (!protect && sectionInformation.IsProtected)
                {
                    sectionInformation.UnprotectSection();
                }

                sectionInformation.ForceSave = true;
                configuration.Save(ConfigurationSaveMode.Modified);
                return true;
            }
            catch (ConfigurationException)
            {
                return false;
            }
        }
    }
}
