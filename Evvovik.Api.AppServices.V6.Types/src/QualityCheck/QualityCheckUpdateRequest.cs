/*
 * Carries standard, comment, description and nullable interval values for a quality check.
 */
namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public class QualityCheckUpdateRequest
    {
        public QualityCheckStandard Standard { get; set; }
   
        public string Comment { get; set; }
   
        public string Description { get; set; }
  
        public int? Interval { get; set; }
    }
}
