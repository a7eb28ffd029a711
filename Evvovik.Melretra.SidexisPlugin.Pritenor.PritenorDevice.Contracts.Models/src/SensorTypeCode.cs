namespace Evvovik.Melretra.SidexisPlugin.Pritenor.PritenorDevice.Contracts.Models
{
    /// <summary>
    /// Hex and decimal are mixed: 0x11 is 17 and 0x20 is 32, so the codes run 17 to 19 and 32 to
    /// 35.
    /// </summary>
    public enum SensorTypeCode
    {
        Unknown = 0,
        Simulator = 1,
        Synergy = 0x11,
        SynergyCutCorner = 18,
        Maximus = 19,
        SynergyG2 = 0x20,
        MaximusG2 = 33,
        Fona33 = 34,
        Fona33G2 = 35,

        // A Select sensor is the Elite and a Supreme the 33 (WiFiDevice.GetSensorModel), whose type codes
        // are 0x11/0x13 and, in the second generation, 0x20/0x21 (the Velocity host's SENSOR_TYPE_ codes).
        Gen1Select = Synergy,
        Gen1Supreme = Maximus,
        Gen2Select = SynergyG2,
        Gen2Supreme = MaximusG2,

        // No code for these in the tree; values of their own.
        Gen1Elite = 0x40,
        Gen2Mini = 0x41,
    }
}
