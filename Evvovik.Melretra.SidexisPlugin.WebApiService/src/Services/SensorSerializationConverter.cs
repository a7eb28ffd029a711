using Evvovik.Melretra.SidexisPlugin.Contracts.Constants;
using Evvovik.Melretra.SidexisPlugin.Contracts.SensorSerialization;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Services
{
  /// <summary>
  /// The devices ask for a sensor's family, generation, brand, model and size by its serial number only when the
  /// sensor's own type and OEM codes don't tell them. The numbering scheme of the serials is not part of this
  /// code, so such a sensor is reported with the Unknown values of SensorInfoConstants.
  /// </summary>
  public class SensorSerializationConverter : ISensorSerializationConverter
  {
    public string GetSensorFamily(string serialNumber) => SensorInfoConstants.UnknownFamily;

    public string GetSensorGeneration(string serialNumber) => SensorInfoConstants.UnknownGeneration;

    public string GetSensorBrand(string serialNumber) => SensorInfoConstants.UnknownBrand;

    public string GetSensorModel(string serialNumber) => SensorInfoConstants.UnknownModelName;

    public int GetSensorSize(string serialNumber) => SensorInfoConstants.Size0;
  }
}
