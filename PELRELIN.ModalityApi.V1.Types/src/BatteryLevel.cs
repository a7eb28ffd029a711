/*
 * Coarse charge level, declared Low to High, so its values run 0 to 2.
 */
namespace PELRELIN.ModalityApi.V1.Types
{
    public enum BatteryLevel
    {
        Low,
        Medium,
        High
    }
}
