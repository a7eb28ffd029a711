/*
 * Carries one autocal value for an acquisition as a settable property.
 */
namespace Evvovik.Api.AppServices.V6.Types.Media
{
    public class AutoCorrAcquisitionInfo
    {
        public double AutoCal { get; set; }
    }
}
