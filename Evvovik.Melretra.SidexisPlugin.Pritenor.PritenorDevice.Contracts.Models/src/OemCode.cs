namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    /// <summary>
    /// Unknown is 255 rather than 0, so a default value reads as Melretra.
    /// </summary>
    public enum OemCode
    {
        Unknown = 255,
        Melretra = 0,
        EvvovikXios = 1,
        Fona = 2,

        /// <summary>
        /// The OEM code 1 ("if it's 1 device is a OEM device", WiFiDevice.GetSensorBrand).
        /// </summary>
        Transoral = EvvovikXios,
    }
}
