/*
 * Exposure figures of an image: Min and Max are whole numbers, while Low, High, Optimum and Value
 * are doubles.
 */
namespace PELRELIN.ModalityApi.V1.Types
{
    public class ExposureInfo
    {
        public int Min { get; set; }
        public int Max { get; set; }
        public double Low { get; set; }
        public double High { get; set; }
        public double Optimum { get; set; }
        public double Value { get; set; }
    }
}
