/*
 * Fixed strings that describe a sensor by brand, family, generation and model name, each group
 * with its own Unknown value. Three integer sizes sit alongside them. These match the string and
 * int kinds that ISensorSerializationConverter returns.
 */
namespace Evvovik.Melretra.SidexisPlugin.Contracts.Constants
{
    public static class SensorInfoConstants
    {
        public const string XiosBrand = "XIOS";
        public const string MelretraBrand = "Melretra";
        public const string UnknownBrand = "Unknown";

        public const string SelectFamily = "Select";
        public const string SupremeFamily = "Supreme";
        public const string VelocityFamily = "Velocity";
        public const string UnknownFamily = "Unknown";

        public const string Gen1Generation = "Gen1";
        public const string Gen2Generation = "Gen2";
        /// <summary>
        /// The name says Hss but the value is "Gen3", so comparisons against "Gen3" match this
        /// constant.
        /// </summary>
        public const string HssGeneration = "Gen3";
        public const string UnknownGeneration = "Unknown";

        public const string XiosXgSelectModelName = "Xios XG Select";
        public const string XiosXgSupremeModelName = "Xios XG Supreme";

        public const string MelretraEliteModelName = "Melretra Elite";
        public const string Melretra33ModelName = "Melretra 33";

        public const string XiosAeModelName = "Xios AE";
        public const string MelretraAeModelName = "Melretra AE";

        public const string SimulatorModelName = "USB Simulator";
        public const string UnknownModelName = "Unknown";

        /// <summary>
        /// Sizes are bare integers 0, 1 and 2, with no Unknown value unlike the string groups.
        /// </summary>
        public const int Size0 = 0;
        public const int Size1 = 1;
        public const int Size2 = 2;
    }
}
