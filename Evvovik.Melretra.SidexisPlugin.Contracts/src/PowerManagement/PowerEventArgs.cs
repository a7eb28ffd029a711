/*
 * Event data holding which PowerEvents value was received.
 */
namespace Evvovik.Melretra.SidexisPlugin.Contracts.PowerManagement
{
    public class PowerEventArgs
    {
        public PowerEvents PowerEvent { get; set; }
    }
}
