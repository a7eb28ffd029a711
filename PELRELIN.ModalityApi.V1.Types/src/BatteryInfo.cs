/*
 * Battery state of a device; Level is mapped, PercentRemaining copied.
 */
namespace PELRELIN.ModalityApi.V1.Types
{
    public class BatteryInfo
    {
        public bool HasBattery { get; set; }
        public double PercentRemaining { get; set; }
        public BatteryLevel Level { get; set; }
    }
}
