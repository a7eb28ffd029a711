namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces
{
   /// <summary>
   /// Sidexis API Factory Interface
   /// </summary>
   public interface ISidexisApiFactory
   {
      /// <summary>
      /// Create a Sidexis API Helper
      /// </summary>
      /// <returns>A Sidexis API Helper</returns>
      ISidexisApiHelper CreateSidexisApiHelper();
   }
}
