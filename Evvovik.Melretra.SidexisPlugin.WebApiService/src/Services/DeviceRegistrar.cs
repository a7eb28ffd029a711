using System;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Contracts.Authentication;
using Evvovik.Melretra.SidexisPlugin.Contracts.DeviceRegistration;
using Evvovik.Melretra.SidexisPlugin.Contracts.WebHosting;
using Evvovik.Melretra.SidexisPlugin.WebApiService.Interfaces;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
  /// <summary>
  /// Registers the plugin as a device with Sidexis and keeps the state it registered. While the device is in the
  /// rescue state an update keeps that state; only RecoverDeviceAndRegister leaves it. A failed request is logged and
  /// the state is kept, so the service goes on answering with it.
  /// </summary>
  public class DeviceRegistrar : IDeviceRegistrar
  {
    private static readonly ILog Log = LogManager.GetLogger(typeof(DeviceRegistrar));

    /// <summary>
    /// The Kestrel host of api/sidexis-auth (WebHostProvider's default port).
    /// </summary>
    private const string SidexisAuthUrl = "https://127.0.0.1:43810/api/sidexis-auth";

    private readonly ISidexisApiFactory _sidexisApiFactory;
    private readonly IWebHostMapper _webHostMapper;
    private readonly IPelrelinAssetProvider _pelrelinAssetProvider;

    public DeviceRegistrar(ISidexisApiFactory sidexisApiFactory, IWebHostMapper webHostMapper, IPelrelinAssetProvider pelrelinAssetProvider)
    {
      _sidexisApiFactory = sidexisApiFactory;
      _webHostMapper = webHostMapper;
      _pelrelinAssetProvider = pelrelinAssetProvider;
    }

    public DeviceState DeviceState { get; private set; } = DeviceState.unavailable;

    public event EventHandler RescueStateEntered;

    public Task RegisterOrUpdateDevice(DeviceState deviceState)
    {
      return Register(DeviceState == DeviceState.rescue ? DeviceState.rescue : deviceState);
    }

    public Task RecoverDeviceAndRegister(DeviceState deviceState)
    {
      Log.Info($"Recovering device registration with state {deviceState}");
      return Register(deviceState);
    }

    /// <summary>
    /// The unregistration last started; the stop waits for it, so that it reaches Sidexis before the process ends.
    /// </summary>
    public Task Unregistration { get; private set; } = Task.CompletedTask;

    public Task UnregisterDevice()
    {
      return Unregistration = Unregister();
    }

    private async Task Unregister()
    {
      DeviceState = DeviceState.unavailable;
      ISidexisApiHelper sidexisApi = null;
      try
      {
        sidexisApi = _sidexisApiFactory.CreateSidexisApiHelper();
        await sidexisApi.UnregisterDevice(_pelrelinAssetProvider.DeviceRegistrationSecret.DeviceCredentials.DeviceSerialNo);
      }
      catch (Exception e)
      {
        Log.Error("Unregistering the device from Sidexis failed", e);
      }
      finally
      {
        (sidexisApi as IDisposable)?.Dispose();
      }
    }

    private async Task Register(DeviceState deviceState)
    {
      var enteredRescue = deviceState == DeviceState.rescue && DeviceState != DeviceState.rescue;
      DeviceState = deviceState;
      if (enteredRescue)
      {
        RescueStateEntered?.Invoke(this, EventArgs.Empty);
      }

      ISidexisApiHelper sidexisApi = null;
      try
      {
        var registrationSecret = _pelrelinAssetProvider.DeviceRegistrationSecret;
        var thumbprint = await _webHostMapper.GetServerThumbprint();
        sidexisApi = _sidexisApiFactory.CreateSidexisApiHelper();
        await sidexisApi.RegisterOrUpdateDevice(new DeviceRegistrationInfo
        {
          Uid = registrationSecret.DeviceCredentials.DeviceSerialNo,
          DisplayName = registrationSecret.DeviceCredentials.DeviceRegistrationName,
          CurrentDeviceState = deviceState,
          AcceptedTakeTypes = new[] { ClassicTakeType.XrayIntraoral },
          SupportedScanModes = new[] { ScanMode.Standard },
          UserDefinedInformation = new UserDefinedInformation[0],
          AcquisitionViewUrl = _webHostMapper.AcquisitionUrl,
          SettingsViewUrl = _webHostMapper.ConfigUrl,
          AuthenticationUrl = SidexisAuthUrl,
          DeviceStatusUrl = SidexisAuthUrl + "/device-status",
          ServerThumbprint = thumbprint,
          // The secret travels as the MD5 of the registration secret and the server's certificate thumbprint.
          Secret = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(registrationSecret.Secret + thumbprint))
        });
        Log.Info($"Device registered with Sidexis in state {deviceState}");
      }
      catch (Exception e)
      {
        Log.Error($"Registering the device with Sidexis in state {deviceState} failed", e);
      }
      finally
      {
        (sidexisApi as IDisposable)?.Dispose();
      }
    }
  }
}
