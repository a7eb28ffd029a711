/*
 * Reads and writes the doseEstimation section of the application config. The section holds a crop
 * threshold, saturation percentages and doses, a collimator area, tube voltage and current, and
 * three switches. GetInstance returns the section as ConfigurationManager has it loaded.
 * SetDoseEnable and SetIsCollimated each open the entry assembly's config file, change one flag,
 * save and refresh the section. All three static methods take one lock, so within the process
 * these reads and saves never interleave.
 */
using System.Configuration;
using System.Reflection;

namespace Evvovik.Melretra.SidexisPlugin.Contracts.Settings
{
    public class DoseEstimationConfigurationSection : ConfigurationSection
    {
        /// <summary>
        /// Static and shared by all three static methods, which serializes this class's access to
        /// the section.
        /// </summary>
        private static readonly object Lock = new object();

        /// <summary>
        /// When the attribute is absent from the file, its DefaultValue is returned; for example,
        /// with no cropThreshold the property reads 99.
        /// </summary>
        [ConfigurationProperty("cropThreshold", DefaultValue = 99d, IsRequired = false, IsKey = true)]
        public double CropThreshold
        {
            get => (double)this["cropThreshold"];
            set { this["cropThreshold"] = value; }
        }

        [ConfigurationProperty("medSaturationPercent", DefaultValue = 1d, IsRequired = false, IsKey = false)]
        public double MedSaturationPercent
        {
            get => (double)this["medSaturationPercent"];
            set { this["medSaturationPercent"] = value; }
        }

        [ConfigurationProperty("maxSaturationPercent", DefaultValue = 30d, IsRequired = false, IsKey = false)]
        public double MaxSaturationPercent
        {
            get => (double)this["maxSaturationPercent"];
            set { this["maxSaturationPercent"] = value; }
        }


        [ConfigurationProperty("medSaturationDose", DefaultValue = 1100d, IsRequired = false, IsKey = false)]
        public double MedSaturationDose
        {
            get => (double)this["medSaturationDose"];
            set { this["medSaturationDose"] = value; }
        }


        [ConfigurationProperty("maxSaturationDose", DefaultValue = 2400d, IsRequired = false, IsKey = false)]
        public double MaxSaturationDose
        {
            get => (double)this["maxSaturationDose"];
            set { this["maxSaturationDose"] = value; }
        }

        
        [ConfigurationProperty("collimatorArea", DefaultValue = 28.274333882308138, IsRequired = false, IsKey = false)]
        public double CollimatorArea
        {
            get => (double)this["collimatorArea"];
            set { this["collimatorArea"] = value; }
        }

        [ConfigurationProperty("doseCalculationEnabled", DefaultValue = false, IsRequired = false, IsKey = false)]
        public bool DoseCalculationEnabled
        {
            get => (bool)this["doseCalculationEnabled"];
            set { this["doseCalculationEnabled"] = value; }
        }

        [ConfigurationProperty("isCollimated", DefaultValue = false, IsRequired = false, IsKey = false)]
        public bool IsCollimated
        {
            get => (bool)this["isCollimated"];
            set { this["isCollimated"] = value; }
        }

        /// <summary>
        /// Both tube settings default to null, so when unset they come back as null rather than as
        /// a number.
        /// </summary>
        [ConfigurationProperty("xRayTubeVoltage", DefaultValue = null, IsRequired = false, IsKey = false)]
        public double? XRayTubeVoltage
        {
            get => (double?)this["xRayTubeVoltage"];
            set { this["xRayTubeVoltage"] = value; }
        }

        [ConfigurationProperty("xRayTubeCurrent", DefaultValue = null, IsRequired = false, IsKey = false)]
        public int? XRayTubeCurrent
        {
            get => (int?)this["xRayTubeCurrent"];
            set { this["xRayTubeCurrent"] = value; }
        }

        [ConfigurationProperty("isQuantizationEnabled", DefaultValue = true, IsRequired = false, IsKey = false)]
        public bool IsQuantizationEnabled
        {
            get => (bool)this["isQuantizationEnabled"];
            set { this["isQuantizationEnabled"] = value;}

        }

        /// <summary>
        /// The as cast yields null when no doseEstimation section is declared, so callers must
        /// handle null. Only a ConfigurationErrorsException, such as from a malformed file, yields
        /// a fresh instance that carries just the defaults.
        /// </summary>
        public static DoseEstimationConfigurationSection GetInstance()
        {
            lock (Lock)
            {
                try
                {
                    var doseEstimationSection = ConfigurationManager.GetSection("doseEstimation") as DoseEstimationConfigurationSection;
                    return doseEstimationSection;
                }

                catch (ConfigurationErrorsException)
                {
                    return new DoseEstimationConfigurationSection();
                }


            }
          
        }

        /// <summary>
        /// Saves only modified values into the entry assembly's config file. If the section is
        /// missing nothing is written, and configuration errors are swallowed, so the caller gets
        /// no sign of either.
        /// </summary>
        public static void SetDoseEnable(bool value)
        {
            lock (Lock)
            {
                try
                {
                    var exeConfiguration = ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly()?.Location);
                    if (exeConfiguration.Sections["doseEstimation"] is DoseEstimationConfigurationSection doseEstimationSection)
                    {
                        doseEstimationSection.DoseCalculationEnabled = value;
                        exeConfiguration.Save(ConfigurationSaveMode.Modified);
                        // Without this refresh, GetInstance would keep returning the values cached
                        // before the save.
                        ConfigurationManager.RefreshSection("doseEstimation");
                    }
                }

                catch (ConfigurationErrorsException)
                {
                }
            }
        }

        /// <summary>
        /// Same save-and-refresh sequence as SetDoseEnable, applied to isCollimated. Here a null
        /// configuration also skips the write.
        /// </summary>
        public static void SetIsCollimated(bool value)
        {
            lock (Lock)
            {
                try
                {
                    var exeConfiguration = ConfigurationManager.OpenExeConfiguration(Assembly.GetEntryAssembly()?.Location);
                    if (exeConfiguration?.Sections["doseEstimation"] is DoseEstimationConfigurationSection doseEstimationSection)
                    {
                        doseEstimationSection.IsCollimated = value;
                        exeConfiguration.Save(ConfigurationSaveMode.Modified);
                        ConfigurationManager.RefreshSection("doseEstimation");
                    }
                }

                catch (ConfigurationErrorsException)
                {
                }
            }
        }
    }
}
