/*
 * Values equal the Win32 power-broadcast event codes of the same names, so a raw code casts
 * directly.
 */
namespace Evvovik.Melretra.SidexisPlugin.Contracts.PowerManagement
{
    public enum PowerEvents
    {
        PBT_APMQUERYSUSPEND = 0,
        PBT_APMQUERYSUSPENDFAILED = 2,
        PBT_APMSUSPEND = 4,
        PBT_APMRESUMECRITICAL = 6,
        PBT_APMRESUMESUSPEND = 7,
        PBT_APMRESUMEAUTOMATIC = 18
    }
}
