/*
 * Input for creating a hardware set under a device named by Guid, with its string uid, its name
 * and a nullable type code.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public class NewHardwareSetInfo
    {
        public NewHardwareSetInfo()
        {
            
        }

        public NewHardwareSetInfo(string hardwareSetUId, string name, Guid device, int? hardwareSetType)
        {
            HardwareSetUId = hardwareSetUId;
            Name = name;
            Device = device;
            HardwareSetType = hardwareSetType;
        }

        public string HardwareSetUId { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// Holds the device's Guid, not a DeviceInfo object.
        /// </summary>
        public Guid Device { get; set; }

        public int? HardwareSetType { get; set; }
    }
}
