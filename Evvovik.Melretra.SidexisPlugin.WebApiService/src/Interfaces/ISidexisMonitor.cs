using System;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces
{
   /// <summary>
   /// Sidexis Monitor Interface
   /// </summary>
   public interface ISidexisMonitor
   {
      /// <summary>
      /// Is Monitor Active?
      /// </summary>
      bool IsMonitoring
      {
         // Read-only to callers; the value changes only through StartMonitor and StopMonitor.
         get;
      }
      /// <summary>
      /// Start Sidexis Monitor
      /// </summary>
      void StartMonitor();
      /// <summary>
      /// Stop Sidexis Monitor
      /// </summary>
      void StopMonitor();

      /// <summary>
      /// Get/Set Monitor Frequency
      /// </summary>
      TimeSpan MonitorFrequency { get; set; }

      /// <summary>
      /// Get Last Connection Status to Sidexis
      /// </summary>
      bool LastConnectionStatus { get; }
      /// <summary>
      /// Get Last Timestamp
      /// </summary>
      DateTime LastTimestamp { get; }
   }
}
