namespace Evvovik.Melretra.SidexisPlugin.Types.Devices
{
    /// <summary>
    /// Battery state of a wireless device.
    /// </summary>
    public class BatteryInfo
    {
        public bool HasBattery { get; set; }
        public double PercentRemaining { get; set; }
        public BatteryLevel Level { get; set; }
    }
}
