/*
 * Derives a sensor's family, generation, brand, model name and size from its serial number.
 */
namespace Evvovik.Melretra.SidexisPlugin.Contracts.SensorSerialization
{
    public interface ISensorSerializationConverter
    {
        string GetSensorFamily(string serialNumber);

        string GetSensorGeneration(string serialNumber);

        string GetSensorBrand(string serialNumber);

        string GetSensorModel(string serialNumber);

        int GetSensorSize(string serialNumber);
    }
}
