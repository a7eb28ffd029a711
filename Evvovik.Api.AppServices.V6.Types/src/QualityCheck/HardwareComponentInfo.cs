/*
 * Describes a hardware component, its deletion and active flags, and the hardware sets it is
 * linked to; every property is settable.
 */
using System;
using System.Collections.Generic;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public sealed class HardwareComponentInfo
    {
        /// <summary>
        /// Leaves the strings and HardwareSets null and both flags false until the properties are
        /// assigned.
        /// </summary>
        public HardwareComponentInfo()
        {
            
        }

        public HardwareComponentInfo( 
            Guid guid,
            string name,
            string serialNumber,
            string componentType,
            bool isDeleted,
            bool isActive,
            IEnumerable<HardwareSetInfo> hardwareSets)
        {
            Guid = guid;
            Name = name;
            SerialNumber = serialNumber;
            ComponentType = componentType;
            IsDeleted = isDeleted;
            IsActive = isActive;
            HardwareSets = hardwareSets;
        }

        public Guid Guid { get; set; }

        public string Name { get; set; }

        public string SerialNumber { get; set; }

        public string ComponentType { get; set; }

        /// <summary>
        /// HardwareSetInfo lists its components as well, so these links can form reference cycles.
        /// </summary>
        public IEnumerable<HardwareSetInfo> HardwareSets { get; set; }

        public bool IsDeleted { get; set; }

        public bool IsActive { get; set; }
    }
}
