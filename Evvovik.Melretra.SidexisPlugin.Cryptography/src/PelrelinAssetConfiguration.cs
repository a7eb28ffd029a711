/*
 * Reads and writes credentials for two APIs as attributes of the pelrelinAsset element in an XML
 * file, and encrypts or decrypts that section through the .NET configuration API. When no path is
 * given, every entry point uses PelrelinAsset.config in the application base directory.
 * LoadConfiguration fills the four internal string properties, and both credential properties wrap
 * those values. SaveConfiguration writes them back into the same file, which must already exist
 * and hold the section. ClearConfiguration chains a load and a save, while Protect and Unprotect
 * report failure by returning false instead of throwing.
 */
using System;
using System.Configuration;
using System.IO;
using System.Xml;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.Authentication;
using Evvovik.Melretra.SidexisPlugin.Types.Authentication;

namespace Evvovik.Melretra.SidexisPlugin.Cryptography
{
  public class PelrelinAssetConfiguration : IPelrelinAssetProvider
  {
    private static readonly ILog log = LogManager.GetLogger(typeof(PelrelinAssetConfiguration));
    private readonly string PelrelinAssetSectionName = "pelrelinAsset";

    /// <summary>Gets the registration secret of the PELRELIN asset.</summary>
    public DeviceRegistrationSecret DeviceRegistrationSecret
    {
      get {
        // A new credentials object and secret are built on each read, so callers do not share one
        // instance.
        DeviceCredentials deviceCredentials = new DeviceCredentials()
        {
          DeviceRegistrationName = "ACU",
          DeviceModel = "Unit-O-Matik XTD",
          DeviceSerialNo = "PC21123"
        };
        return new DeviceRegistrationSecret(deviceCredentials, "<device-registration-secret>");
      }
    }

    /// <summary>Gets the asset credential data.</summary>
    internal BasicAuthCredentials AcquisitionCredentials
    {
      // Built from the current property values on each access, so it reflects the last load or
      // assignment. Before LoadConfiguration runs, both fields are null.
      get => new BasicAuthCredentials(this.AcquisitionUserName, this.AcquisitionApiKey);
    }

    /// <summary>Gets the configuration credential data.</summary>
    internal BasicAuthCredentials ConfigurationCredentials
    {
      get => new BasicAuthCredentials(this.ConfigurationUserName, this.ConfigurationApiKey);
    }

    /// <summary>Gets or sets the token used to authenticate with the acquisition api.</summary>
    internal string AcquisitionUserName { get; set; }

    /// <summary>Gets or sets the API Key used to authenticate with the acquisition api.</summary>
    internal string AcquisitionApiKey { get; set; }

    /// <summary>
    /// Gets or sets the token used to authenticate with the configuration api.
    /// </summary>
    internal string ConfigurationUserName { get; set; }

    /// <summary>
    /// Gets or sets the API Key used to authenticate with the configuration api.
    /// </summary>
    internal string ConfigurationApiKey { get; set; }

    /// <summary>
    /// Exceptions from LoadConfiguration propagate, such as a missing file or section. The load
    /// must come first so the key check below sees the file's contents rather than stale in-memory
    /// values.
    /// </summary>
    internal void ClearConfiguration()
    {
      log.Info("Clearing existing configuration file");
      this.LoadConfiguration();
      // Nothing is written unless both API keys are non-empty. For example, if the file has
      // configurationApiKey="", the method returns and all four attributes stay as they are.
      if (string.IsNullOrEmpty((string) this.AcquisitionCredentials.ApiKey) || string.IsNullOrEmpty((string) this.ConfigurationCredentials.ApiKey))
        return;
      this.AcquisitionUserName = null;
      this.AcquisitionApiKey = null;
      this.ConfigurationUserName = null;
      this.ConfigurationApiKey = null;
      this.SaveConfiguration();
    }

    /// <summary>
    /// The file is parsed fresh on each call. XmlDocument.Load throws for a missing file or
    /// malformed XML, and these exceptions reach the caller.
    /// </summary>
    internal void LoadConfiguration(string configPath = null)
    {
      if (string.IsNullOrEmpty(configPath))
        configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelrelinAsset.config");
      log.InfoFormat("Loading configuration from file {0}", (object) configPath);
      XmlDocument xmlDocument = new XmlDocument();
      xmlDocument.Load(configPath);
      // The path is resolved from the document node, so the root element must be named
      // configuration for the section to be found.
      XmlElement xmlElement = xmlDocument.SelectSingleNode("configuration/" + this.PelrelinAssetSectionName) as XmlElement;
      if (xmlElement == null)
        throw new ConfigurationErrorsException("pelrelinAsset section was not found", configPath, 0);
      // All four attributes must be present: a missing one makes the indexer return null, and
      // reading .Value then throws. The file attributes userName and password feed the acquisition
      // user name and API key.
      this.ConfigurationUserName = xmlElement.Attributes["configurationUserName"].Value;
      this.ConfigurationApiKey = xmlElement.Attributes["configurationApiKey"].Value;
      this.AcquisitionUserName = xmlElement.Attributes["userName"].Value;
      this.AcquisitionApiKey = xmlElement.Attributes["password"].Value;
    }

    /// <summary>
    /// The existing file is reloaded and edited in place, so any other content in it is kept. Only
    /// the four credential attributes are updated or added before the whole document is saved back.
    /// </summary>
    internal void SaveConfiguration(string configPath = null)
    {
      if (string.IsNullOrEmpty(configPath))
        configPath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelrelinAsset.config");
      log.InfoFormat("Saving configuration to file {0}", (object) configPath);
      XmlDocument xmlDocument = new XmlDocument();
      xmlDocument.Load(configPath);
      XmlElement xmlElement = xmlDocument.SelectSingleNode("configuration/" + this.PelrelinAssetSectionName) as XmlElement;
      if (xmlElement == null)
        throw new ConfigurationErrorsException("Could not save configuration as the target configuration file is invalid.");
      SetAttribute("configurationUserName", this.ConfigurationUserName);
      SetAttribute("configurationApiKey", this.ConfigurationApiKey);
      SetAttribute("userName", this.AcquisitionUserName);
      SetAttribute("password", this.AcquisitionApiKey);
      xmlDocument.Save(configPath);

      // A local function that captures xmlElement and xmlDocument from the enclosing method. It
      // appends an attribute that is missing instead of failing, so a bare section gains all four.
      void SetAttribute(string key, string value)
      {
        XmlAttribute attribute = xmlElement.Attributes[key];
        if (attribute == null)
        {
          attribute = xmlDocument.CreateAttribute(key);
          xmlElement.Attributes.Append(attribute);
        }
        attribute.InnerText = value;
      }
    }

    internal bool Protect(string configPath = null)
    {
      // Falls back to the same default file as LoadConfiguration and SaveConfiguration, so all
      // four entry points agree on which file they touch.
      return this.ProtectConfig(!string.IsNullOrEmpty(configPath) ? configPath : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelrelinAsset.config"));
    }

    internal bool Unprotect(string configPath = null)
    {
      return this.UnprotectConfig(!string.IsNullOrEmpty(configPath) ? configPath : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PelrelinAsset.config"));
    }

    /// <summary>
    /// Delegates to DpaAppSettingProtector and logs a false result as insufficient rights. Only
    /// FileNotFoundException and XmlException are caught and logged; other exceptions propagate.
    /// The method returns nothing, so a caller cannot tell whether it succeeded.
    /// </summary>
    private void ProtectDeviceConfigurationToolConfig(string configPath)
    {
      log.InfoFormat("Encrypting part of the configuration file {0}", (object) configPath);
      try
      {
        if (new DpaAppSettingProtector().EncryptDpaAppSetting(configPath))
          return;
        log.ErrorFormat("Could not protect configuration of configuration file {0}. Insufficient user rights.", (object) configPath);
      }
      catch (FileNotFoundException ex)
      {
        log.Error((object) ex);
      }
      catch (XmlException ex)
      {
        log.Error((object) ex);
      }
    }

    /// <summary>
    /// Mirrors the protect variant using DecryptDpaAppSetting, with the same caught exception
    /// types, but it logs no start message.
    /// </summary>
    private void UnprotectDeviceConfigurationToolConfig(string configPath)
    {
      try
      {
        if (new DpaAppSettingProtector().DecryptDpaAppSetting(configPath))
          return;
        log.ErrorFormat("Could not decrypt configuration of configuration file {0}. Insufficient user rights.", (object) configPath);
      }
      catch (FileNotFoundException ex)
      {
        log.Error((object) ex);
      }
      catch (XmlException ex)
      {
        log.Error((object) ex);
      }
    }

    /// <summary>
    /// Opens the file as a mapped executable configuration. GetSection yields null when the section
    /// cannot be resolved, which is reported as false. Any exception, including one from the save,
    /// is also turned into false, with its details logged only at Debug level.
    /// </summary>
    private bool ProtectConfig(string configPath)
    {
      log.InfoFormat("Encrypting configuration file {0}", (object) configPath);
      try
      {
        ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
        fileMap.ExeConfigFilename = configPath;
        ConfigurationSection section = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None).GetSection(this.PelrelinAssetSectionName) as ConfigurationSection;
        if (section == null)
        {
          log.ErrorFormat("Could not find {0} section of configuration file to protect", (object) this.PelrelinAssetSectionName);
          return false;
        }
        // Encrypts the section with the Windows DPAPI-based provider that ships with .NET
        // configuration.
        section.SectionInformation.ProtectSection("DataProtectionConfigurationProvider");
        // ForceSave makes Save write this section even when the configuration system sees no other
        // change, and Full mode writes all of its properties.
        section.SectionInformation.ForceSave = true;
        section.CurrentConfiguration.Save(ConfigurationSaveMode.Full);
        return true;
      }
      catch (Exception ex)
      {
        log.ErrorFormat("Encryption of configuration file {0} failed.", (object) configPath);
        log.Debug((object) ex);
        return false;
      }
    }

    /// <summary>
    /// Follows the same open, check, save and catch sequence as ProtectConfig, but removes the
    /// section's protection instead of applying it.
    /// </summary>
    private bool UnprotectConfig(string configPath)
    {
      log.InfoFormat("Decrypting configuration file {0}", (object) configPath);
      try
      {
        ExeConfigurationFileMap fileMap = new ExeConfigurationFileMap();
        fileMap.ExeConfigFilename = configPath;
        ConfigurationSection section = ConfigurationManager.OpenMappedExeConfiguration(fileMap, ConfigurationUserLevel.None).GetSection(this.PelrelinAssetSectionName) as ConfigurationSection;
        if (section == null)
        {
          log.ErrorFormat("Could not find {0} section of configuration file to decrypt", (object) this.PelrelinAssetSectionName);
          return false;
        }
        section.SectionInformation.UnprotectSection();
        section.SectionInformation.ForceSave = true;
        section.CurrentConfiguration.Save(ConfigurationSaveMode.Full);
        return true;
      }
      catch (Exception ex)
      {
        log.ErrorFormat("Decryption of configuration file {0} failed.", (object) configPath);
        log.Debug((object) ex);
        return false;
      }
    }
  }
}
