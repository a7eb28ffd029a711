using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using System.Windows.Media.Imaging;
using Evvovik.Filters.Omega.V1.Types;
using Evvovik.Melretra.Filters;
using Evvovik.Melretra.SidexisPlugin.Contracts.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration;
using Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement;
using Evvovik.Melretra.SidexisPlugin.Types.Acquisition;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Media;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Order;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Patient;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Session;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Site;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.UserRoles;
using Evvovik.Melretra.SidexisPlugin.Types.Sidexis.Viewsets;
using OrderCreateInfo = Evvovik.Api.AppServices.V6.Types.Order.OrderCreateInfo;
using OrderUpdateInfo = Evvovik.Api.AppServices.V6.Types.Order.OrderUpdateInfo;
using OrderState = Evvovik.Api.AppServices.V6.Types.Order.OrderState;
using MediaInfo = Evvovik.Api.AppServices.V6.Types.Media.MediaInfo;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces
{
   /// <summary>
   /// Sidexis API Helper Interface
   /// </summary>
   public interface ISidexisApiHelper
   {
      /// <summary>
      /// Gets/Sets the configured Sidexis Server Name
      /// </summary>
      string SidexisServerName
      {
         // A setter lets the target server change at runtime; members such as SidexisEndpointUrl
         // are expected to follow the server set here.
         get;
         set;
      }

      /// <summary>
      /// Gets the Sidexis Endpoint Url
      /// </summary>
      string SidexisEndpointUrl { get; }

      /// <summary>
      /// Is the configured Sidexis Server available?
      /// </summary>
      /// <returns>True if the Sidexis Server is online, False otherwise</returns>
      Task<bool> IsSidexisServerAvailable();
      /// <summary>
      /// Search for Sidexis Servers
      /// </summary>
      /// <param name="scanTimeSeconds">Scan Time in Seconds, defaults to 5 seconds</param>
      /// <returns>A list of Sidexis Servers, or empty if none found</returns>
      Task<IEnumerable<SidexisServerInfo>> SearchForServers(int scanTimeSeconds = 5);
      /// <summary>
      /// Get the Sidexis Server instance identifier
      /// </summary>
      /// <returns>The Sidexis Server instance identifier</returns>
      Task<string> GetServerInstanceIdentifier();
      /// <summary>
      /// Get the Intermediate Certificates to install on the Sensor
      /// </summary>
      /// <returns>A collection of Intermediate Certificates, or an empty collection if not needed</returns>
      Task<X509Certificate2Collection> GetIntermediateCertificates();
      /// <summary>
      /// Register or Update the Device
      /// </summary>
      /// <param name="deviceRegistrationInfo">The device registration information</param>
      /// <returns>True if device registration/update is successful, False otherwise</returns>
      Task<bool> RegisterOrUpdateDevice(DeviceRegistrationInfo deviceRegistrationInfo);
      /// <summary>
      /// Unregister the Device
      /// </summary>
      /// <param name="deviceUid">The device identifier</param>
      /// <returns>True if device unregister is successful, False otherwise</returns>
      Task<bool> UnregisterDevice(string deviceUid);
      /// <summary>
      /// Get the list of available packages on the Sidexis Server
      /// </summary>
      /// <returns>A collection of Package Information objects, or empty if no packages found</returns>
      Task<IEnumerable<PackageInfo>> GetPackages();
      /// <summary>
      /// Upload Package binary to Sidexis
      /// </summary>
      /// <param name="packageName">Package Name</param>
      /// <param name="packageStream">Package data stream</param>
      /// <returns>True if upload is successful, False otherwise</returns>
      Task<bool> UploadPackage(string packageName, Stream packageStream);

      /// <summary>
      /// Get the Viewset Templates compatible with the requested locale
      /// </summary>
      /// <param name="locale">Culture locale</param>
      /// <returns>A collection of viewset templates</returns>
      Task<IEnumerable<ViewsetTemplate>> GetViewsetTemplates(string locale);
      /// <summary>
      /// Create a new viewset instance
      /// </summary>
      /// <param name="template">The viewset template</param>
      /// <param name="patientId">The Patient identifier</param>
      /// <param name="orderId">Optional Order identifier</param>
      /// <returns>The instance identifier</returns>
      Task<string> CreateViewsetInstance(ViewsetTemplate template, string patientId, string orderId);

      /// <summary>
      /// Asynchronously update a viewset instance
      /// </summary>
      /// <param name="viewset">The viewset</param>
      /// <returns>True, if viewset has been updated, false if viewset update failed or viewset not found</returns>
      Task<bool> UpdateViewsetInstance(ViewsetInstance viewset);

      /// <summary>
      /// Asynchronously delete a viewset
      /// </summary>
      /// <param name="viewsetId">The viewset identifier</param>
      /// <returns>True if the viewset has been deleted, false if deletion failed or viewset not found</returns>
      Task<bool> DeleteViewsetInstance(string viewsetId);

      /// <summary>
      /// Asynchronously gets a viewset instance according to the specified culture
      /// </summary>
      /// <param name="viewsetId">The viewset identifier</param>
      /// <param name="cultureResource">The culture resource</param>
      /// <returns>The requested viewset instance or <c>null</c> if the requested viewset can not be found</returns>
      /// <remarks>properties with empty resource keys are language independent, properties with valid resource keys are language dependent and return language specific values according to the specified culture resource</remarks>
      Task<ViewsetInstance> GetViewsetInstance(string viewsetId, string cultureResource);

      /// <summary>
      /// Load Sensor Settings
      /// </summary>
      /// <returns>Sensor Settings</returns>
      Task<SensorSettings> LoadSensorSettings();
      /// <summary>
      /// Save Sensor Settings
      /// </summary>
      /// <param name="sensorSettings">Sensor Settings</param>
      /// <returns>True if Sensor Settings are saved, False otherwise</returns>
      Task<bool> SaveSensorSettings(SensorSettings sensorSettings);

      /// <summary>
      /// Load Omega Sensor Settings from Sidexis
      /// </summary>
      /// <returns>Omega Sensor Settings</returns>
      Task<OmegaFilterInfo> LoadOmegaSensorSettings();

      /// <summary>
      /// Save Omega Sensor Settings to Sidexis
      /// </summary>
      /// <param name="sensorSettings">Omega Sensor Settings</param>
      /// <returns>True if Omega Sensor Settings are saved, False otherwise</returns>
      Task<bool> SaveOmegaSensorSettings(OmegaFilterInfo sensorSettings);
      /// <summary>
      /// Get Indication Snippets for the desired locale
      /// </summary>
      /// <param name="locale">i18n locale (en-us, es-US, etc.)</param>
      /// <returns>A collection of available indications, or empty if none found</returns>
      Task<IEnumerable<string>> GetIndicationSnippets(string locale);

      /// <summary>
      /// Gets the site information
      /// </summary>
      /// <returns>
      ///   <see cref="SiteInfo"/>
      /// </returns>
      Task<SiteInfo> GetSiteInfo();

      /// <summary>
      /// Gets the sensor guidance url
      /// </summary>
      /// <param name="rotation">Rotation in degrees</param>
      /// <param name="anatomy">Anatomy</param>
      /// <returns>Sensor guidance url based on provided values</returns>
      Task<string> GetSensorGuideUrl(int rotation, string anatomy);

      /// <summary>
      /// Gets the Users
      /// </summary>
      /// <returns>
      ///   <see cref="UserRoles"/>
      /// </returns>
      Task<IEnumerable<UserRoles>> GetUsers();

      /// <summary>
      /// Gets the Roles
      /// </summary>
      /// <returns>
      ///   <see cref="Roles"/>
      /// </returns>
      Task<IEnumerable<Roles>> GetRoles();

      /// <summary>
      /// Get Patient details from GetPatientList
      /// </summary>
      /// <param name="lastName">Patient last name filter</param>
      /// <param name="firstName">Patient first name filter</param>
      /// <param name="cardId">Patient card id filter</param>
      /// <param name="birthDate">Patient birth date filter</param>
      /// <param name="useStrictSearch">Patient use strict search filter</param>
      /// <returns>Patient details from list</returns>
      Task<IEnumerable<PatientInfo>> GetPatientList(string lastName, string firstName, string cardId, DateTime? birthDate, bool useStrictSearch);

      /// <summary>
      /// Get's Patient info based on Id
      /// </summary>
      /// <param name="patientId">Patient identifier</param>
      /// <returns>Patient Info</returns>
      Task<PatientInfo> GetPatient(string patientId);

      /// <summary>
      /// Gets open orders
      /// </summary>
      /// <returns>
      ///   <see cref="OrderInfo"/>
      /// </returns>
      Task<IEnumerable<OrderInfo>> GetOpenOrders();

      /// <summary>
      /// Gets an order
      /// </summary>
      /// <param name="orderId">Order identifier</param>
      /// <returns>
      ///   <see cref="OrderInfo"/>
      /// </returns>
      Task<OrderInfo> GetOrder(string orderId);

      /// <summary>
      /// Create Order
      /// </summary>
      /// <param name="orderCreateInfo">Object that contains information to create an order in Sidexis</param>
      /// <returns>
      ///   <see cref="OrderInfo"/>
      /// </returns>
      Task<OrderInfo> CreateOrder(OrderCreateInfo orderCreateInfo);

      /// <summary>
      /// Update Order
      /// </summary>
      /// <param name="orderId">Order identifier</param>
      /// <param name="updateInfo">Update information</param>
      /// <returns>Updated Sidexis Order Info</returns>
      Task<OrderInfo> UpdateOrder(string orderId, OrderUpdateInfo updateInfo);

      /// <summary>
      /// Set Order State
      /// </summary>
      /// <param name="orderId">Order identifier</param>
      /// <param name="state">Desired order state</param>
      /// <returns>Updated Sidexis Order Info</returns>
      Task<OrderInfo> SetOrderState(string orderId, OrderState state);

      /// <summary>
      /// Create raster image using the provided parameters
      /// </summary>
      /// <param name="sessionInfo">Sidexis Session Info</param>
      /// <param name="sidexisImageInfo">Raster Image Info (Contains ViewsTo, Column, Row, X/Y Position, etc.)</param>
      /// <param name="imageInfo">Sidexis Image Info from Acquisition</param>
      /// <param name="bitmap">Encoded PNG Bitmap Source</param>
      /// <returns>Raster Image Identifier</returns>
      Task<string> CreateRasterImage(SidexisSessionInfo sessionInfo, SidexisImageInfo sidexisImageInfo, ImageInfo imageInfo, BitmapSource bitmap);

      /// <summary>
      /// Update an existing raster image (i.e. after section has completed)
      /// </summary>
      /// <param name="mediaId">Raster Image Identifier</param>
      /// <param name="updateInfo">Raster Image update information</param>
      /// <returns>True if update is successful, False otherwise</returns>
      Task<bool> UpdateRasterImage(string mediaId, ImageUpdateInfo updateInfo);

      /// <summary>
      /// Download file via supplied url
      /// </summary>
      /// <param name="url">Media Url</param>
      /// <param name="localFilePath">Local file path</param>
      /// <returns>True if successful, false otherwise</returns>
      Task<bool> DownloadFile(string url, string localFilePath);

      /// <summary>
      /// Get the accumulated image info for the provided media info
      /// </summary>
      /// <param name="acquisitionInfoUrl">The acquisition info url</param>
      /// <returns>The accumulated image info</returns>
      Task<AccumulatedAcquisitionInfo> GetAcquisitionInfo(string acquisitionInfoUrl);

      /// <summary>
      /// Gets media list Info for the provided patient Id
      /// </summary>
      /// <param name="patientId">Id of patient whose media list is going to be get</param>
      /// <returns>
      ///   <see cref="MediaInfo"/>
      /// </returns>
      Task<MediaInfo[]> GetMediaList(string patientId);
   }
}
