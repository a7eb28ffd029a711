namespace Evvovik.Melretra.SidexisPlugin.Velocity.Contracts
{
    /// <summary>
    /// The type byte of the sensor info (Protocol.Constants SENSOR_TYPE_*): the Elite and 33 sensors of the first
    /// range (0x11 to 0x13), of the second (0x20 and up), and the Velocity sensor.
    /// </summary>
    public enum SensorFamily
    {
        Gen1 = 0x11,
        Gen3a = 0x13,
        Gen2 = 0x20,
        Gen3b = 0x21,
        Gen4 = 0x30
    }
}
