/*
 * Names the two-letter classic take type codes, one constant per X-ray kind, so callers compare
 * against these constants rather than against literals.
 */
namespace Evvovik.Api.AppServices.V6.Types
{
    public class Constants
    {
        public const string ClassicTakeType_XrayIntraoral = "XI";
        public const string ClassicTakeType_XrayVolume = "XV";
        public const string ClassicTakeType_XrayExtraoralCeph = "XC";
        public const string ClassicTakeType_XrayExtraoralPanorama = "XP";
        public const string ClassicTakeType_XrayExtraoralSagital = "XS";
    }
}
