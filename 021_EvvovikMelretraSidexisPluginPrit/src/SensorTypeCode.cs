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
    }
}
