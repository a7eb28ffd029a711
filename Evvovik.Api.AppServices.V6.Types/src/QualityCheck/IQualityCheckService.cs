/*
 * Declares the contract for managing devices, hardware sets, hardware components and their
 * acceptance and constancy quality checks, and for linking them together. Lookups and listings
 * return Info objects, while changes take a Guid for the target record plus a separate New, Update
 * or request payload. Each kind of record has a Delete and an Undelete method, and the listing
 * methods take includeDeleted and includeInactive flags that default to false. The same file also
 * defines ReportDataType with fixed values 0 and 1.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.QualityCheck
{
    /// <summary>
    /// Manages devices, hardware sets, hardware components and their quality checks.
    /// </summary>
    public interface IQualityCheckService
    {
        /// <summary>
        /// Devices alone can also be found by their vendor string Uid, with the Guid overload
        /// below.
        /// </summary>
        DeviceInfo TryGetDeviceByUid(string deviceUid);

        DeviceInfo TryGetDeviceByGuid(Guid guid);

        /// <summary>
        /// deviceTypeFilter defaults to null, so callers may omit it.
        /// </summary>
        DeviceInfo[] GetDevices(string deviceTypeFilter = null, bool includeDeleted = false, bool includeInactive = false);

        DeviceInfo AddDevice(NewDeviceInfo device);

        /// <summary>
        /// Takes the old and new string Uid rather than a Guid, so it works on the vendor
        /// identifier.
        /// </summary>
        void ChangeDeviceUid(string oldDeviceUid, string newDeviceUid);

        void DeleteDevice(Guid device);

        void UndeleteDevice(Guid device);

        HardwareSetInfo[] GetHardwareSets(bool includeDeleted = false, bool includeInactive = false);

        HardwareSetInfo TryGetHardwareSetByName(string name);

        HardwareSetInfo TryGetHardwareSetByUid(string hardwareSetUId);

        HardwareSetInfo AddHardwareSet(NewHardwareSetInfo hardwareSet);

        void UpdateHardwareSet(Guid hardwareSet, UpdateHardwareSetInfo hardwareSetInfo);

        void DeleteHardwareSet(Guid hardwareSet);

        void UndeleteHardwareSet(Guid hardwareSet);

        HardwareComponentInfo[] GetHardwareComponents(bool includeDeleted = false, bool includeInactive = false);

        HardwareComponentInfo[] GetHardwareComponentsBySerialNumber(string serialNumber);

        HardwareComponentInfo TryGetHardwareComponentByName(string name);

        HardwareComponentInfo AddHardwareComponent(NewHardwareComponentInfo hardwareComponent);

        void UpdateHardwareComponent(Guid hardwareComponent, UpdateHardwareComponentInfo hardwareComponentInfo);

        void DeleteHardwareComponent(Guid hardwareComponent);

        void UndeleteHardwareComponent(Guid hardwareComponent);

        QualityCheckInfo[] GetQualityChecks(bool includeDeleted = false, bool includeInactive = false);

        QualityCheckInfo TryGetQualityCheckByGuid(Guid guid);

        /// <summary>
        /// Acceptance and constancy checks have their own typed lists and lookups next to the
        /// general QualityCheckInfo ones.
        /// </summary>
        AcceptanceQualityCheckInfo[] GetAcceptanceQualityChecks(bool includeDeleted = false, bool includeInactive = false);

        AcceptanceQualityCheckInfo TryGetAcceptanceQualityCheckByGuid(Guid guid);

        ConstancyQualityCheckInfo[] GetConstancyQualityChecks(bool includeDeleted = false, bool includeInactive = false);

        ConstancyQualityCheckInfo TryGetConstancyQualityCheckByGuid(Guid guid);

        AcceptanceQualityCheckInfo[] GetAcceptanceQualityChecksByDevice(Guid device, bool includeDeleted = false, bool includeInactive = false);

        AcceptanceQualityCheckInfo[] GetAcceptanceQualityChecksByHardwareSet(Guid hwSet, bool includeDeleted = false, bool includeInactive = false);

        AcceptanceQualityCheckInfo AddAcceptanceQualityCheck(NewAcceptanceQualityCheckInfo acceptanceQualityCheck);

        ConstancyQualityCheckInfo AddConstancyQualityCheck(NewConstancyQualityCheckInfo constancyQualityCheck);

        void DeleteQualityCheck(Guid qualityCheck);

        void UndeleteQualityCheck(Guid qualityCheck);

        void UpdateQualityCheck(Guid qualityCheckGuid, QualityCheckUpdateRequest qualityCheckUpdateRequest);

        /// <summary>
        /// Pairs with RemoveHardwareSetToComponentAssociation below, and both take the hardware set
        /// Guid first and then the component Guid.
        /// </summary>
        void AssociateHardwareSetToComponent(Guid hardwareSet, Guid hardwareComponent);

        void RemoveHardwareSetToComponentAssociation(Guid hardwareSet, Guid hardwareComponent);

        /// <summary>
        /// Takes the root media Guid first, and the interface declares no matching removal method.
        /// </summary>
        void AssociateMediaToQualityCheck(Guid rootMedia, Guid qualityCheck);
    }

    /// <summary>
    /// Defines how reports are stored in BASE.
    /// </summary>
    public enum ReportDataType
    {
        /// <summary>
        /// Report aka SCU file.
        /// </summary>
        Report = 0,

        /// <summary>
        /// Report result aka SCR file.
        /// </summary>
        ReportResult = 1,
    }
}
