// Stand-in for the firmware download result codes of the vendor's CyUSB library: only the members the Velocity USB
// host names. The simulated Velocity interface (a stand-in) refuses the flash requests, so downloads end FAILED.
namespace CyUSB
{
    public enum FX3_FWDWNLOAD_ERROR_CODE
    {
        SUCCESS,
        FAILED,
        INVALID_FILE,
        SPILASH_ERASE_FAILED
    }
}
