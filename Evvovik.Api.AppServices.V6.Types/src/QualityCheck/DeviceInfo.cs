/*
 * Describes a device with its hardware sets; the identity, type, deletion and active flags are
 * get-only and fixed by the constructor, while Name and Location stay settable.
 */
using System;
using System.Collections.Generic;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public sealed class DeviceInfo
    {
        public DeviceInfo(Guid guid, string deviceUid, string deviceType, bool isDeleted, bool isActive, IEnumerable<HardwareSetInfo> hardwareSets,string name, string location)
        {
            Guid = guid;
            DeviceUid = deviceUid;
            DeviceType = deviceType;
            IsDeleted = isDeleted;
            IsActive = isActive;
            HardwareSets = hardwareSets;
            Name = name;
            Location = location;
        }
        
        public Guid Guid { get; }

        public string DeviceUid { get; }

        public string DeviceType { get; }

        /// <summary>
        /// Each HardwareSetInfo can point back to a device through its Device property, so a device
        /// and its sets can reference each other.
        /// </summary>
        public IEnumerable<HardwareSetInfo> HardwareSets { get; }
 
        public bool IsDeleted { get; }

        public bool IsActive { get; }

        public string Name { get; set; }

        public string Location { get; set; }
    }
}
