/*
 * Describes a hardware set as the hub of the quality-check model: it points to its device, its
 * components and its acceptance quality checks, and each of those types can hold a hardware set
 * reference back.
 */
using System;
using System.Collections.Generic;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    public sealed class HardwareSetInfo
    {
        public HardwareSetInfo()
        {
            
        }

        /// <summary>
        /// Sets every property from its arguments, so passing null for the device, components or
        /// checks leaves those links null.
        /// </summary>
        public HardwareSetInfo(
            Guid guid,
            string name,
            bool isDeleted,
            bool isActive,
            DeviceInfo device,
            IEnumerable<HardwareComponentInfo> hardwareComponents,
            IEnumerable<AcceptanceQualityCheckInfo> qualityChecks,
            int? hardwareSetType,
            string hardwareSetUId)
        {
            Guid = guid;
            Name = name;
            IsDeleted = isDeleted;
            IsActive = isActive;
            Device = device;
            HardwareComponents = hardwareComponents;
            QualityChecks = qualityChecks;
            HardwareSetType = hardwareSetType;
            HardwareSetUId = hardwareSetUId;
        }
        
        public Guid Guid { get; set; }

        public string Name { get; set; }

        public bool IsDeleted { get; set; }

        public DeviceInfo Device { get; set; }

        public IEnumerable<HardwareComponentInfo> HardwareComponents { get; set; }

        public IEnumerable<AcceptanceQualityCheckInfo> QualityChecks { get; set; }

        /// <summary>
        /// A nullable int type code whose values are not defined here.
        /// </summary>
        public int? HardwareSetType { get; set; }

        /// <summary>
        /// A string identifier kept separately from the Guid key.
        /// </summary>
        public string HardwareSetUId { get; set; }

        public bool IsActive { get; set; }
    }
}
