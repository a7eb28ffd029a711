using System;
using Unity;
using Evvovik.Melretra.SidexisPlugin.Contracts.Authentication;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration;
using Evvovik.Melretra.SidexisPlugin.Contracts.PackageManagement;
using Evvovik.Melretra.SidexisPlugin.Contracts.Settings;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.Cryptography;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Services;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.App_Start
{
  /// <summary>
  /// The composition root shared by Web API, the Kestrel host and the modules. The host's HttpListener and the
  /// HttpConfiguration are registered as instances when the server starts.
  /// </summary>
  public static class UnityConfig
  {
    private static readonly Lazy<IUnityContainer> LazyContainer = new Lazy<IUnityContainer>(() =>
    {
      var container = new UnityContainer();
      RegisterTypes(container);
      return container;
    });

    public static IUnityContainer Container => LazyContainer.Value;

    public static void RegisterTypes(IUnityContainer container)
    {
      container.RegisterSingleton<ISettingsManager, SettingsManager>();
      container.RegisterSingleton<IAccessTokenService, AccessTokenService>();
      container.RegisterSingleton<IPelrelinAssetProvider, PelrelinAssetConfiguration>();
      container.RegisterSingleton<IApiKeyBasicAuthenticationService, ApiKeyBasicAuthenticationService>();
      container.RegisterSingleton<IWebHostMapper, WebHostMapper>();
      container.RegisterSingleton<IDeviceModuleRegistrar, DeviceModuleRegistrar>();
      container.RegisterSingleton<IDeviceRegistrar, DeviceRegistrar>();
      container.RegisterSingleton<IDeviceManager, DeviceManager>();
      container.RegisterSingleton<Contracts.Acquisition.IAcquisitionManager, AcquisitionManager>();
      container.RegisterSingleton<IPackageManager, PackageManager>();
      container.RegisterSingleton<ISidexisApiFactory, SidexisApiFactory>();
      container.RegisterSingleton<ISingleImageViewsetFactory, SingleImageViewsetFactory>();
      container.RegisterSingleton<Contracts.Sidexis.ISidexisSessionManager, SidexisSessionManager>();
      container.RegisterSingleton<Contracts.Filter.IFilterRegistrar, FilterRegistrar>();
      container.RegisterSingleton<Contracts.Filter.IFilterService, FilterService>();
      container.RegisterSingleton<Contracts.Filter.IFilterImageManager, FilterImageManager>();
      // One per listener: each holds the registration of its own device class.
      container.RegisterType<Contracts.DeviceNotification.IDeviceNotificationProvider, DeviceNotificationProvider>();
      container.RegisterSingleton<Contracts.PowerManagement.IPowerNotificationProvider, PowerNotificationProvider>();
      container.RegisterSingleton<Contracts.SensorSerialization.ISensorSerializationConverter, SensorSerializationConverter>();
      // Made when a device listener first asks for it; it records the devices from then on.
      container.RegisterSingleton<Contracts.FleetManagement.IFleetManager, FleetManager>();
      // Made per use: the callers dispose the helper.
      container.RegisterType<ISidexisApiHelper, SidexisApiHelperV6>();
    }
  }
}
