namespace Evvovik.Melretra.SidexisPlugin.Velocity.Contracts
{
    /// <summary>
    /// The OEM byte of the sensor info (Protocol.Constants SENSOR_OEM_*).
    /// </summary>
    public enum SensorBrand
    {
        Xios = 0x01
    }
}
