/*
 * Gray and gamma settings of an image, copied field by field from the plugin's LutInfo by
 * ToV1LutInfo.
 */
namespace PELRELIN.ModalityApi.V1.Types
{
    public class LutInfo
    {
        public double Gamma { get; set; }
        public int MaximumGray { get; set; }
        public int MinimumGray { get; set; }
        public double Offset { get; set; }
        public double Slope { get; set; }
        public int TotalGrays { get; set; }
    }
}
