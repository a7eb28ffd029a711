/*
 * Holds a measured exposure Value alongside Low, High and Optimum reference values, all as
 * doubles.
 */
namespace Evvovik.Api.AppServices.V6.Types.Media
{
    public class ExposureQuality
    {
        public double Low { get; set; }
        public double High { get; set; }
        public double Optimum { get; set; }
        public double Value { get; set; }
    }
}
