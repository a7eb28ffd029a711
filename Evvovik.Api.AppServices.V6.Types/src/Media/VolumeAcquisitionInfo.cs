namespace Evvovik.Api.AppServices.V6.Types.Media
{
    using System;

    /// <summary>
    /// This class contains information about the synthetic media acquisition session and its results.
    /// </summary>
    public class VolumeAcquisitionInfo
    {
        /// <summary>
        /// Gets or sets a value indicating whether a notification is sent on import.
        /// </summary>
        public bool NotifyOnImport { get; set; } = true;

        /// <summary>
        /// Gets or sets additional dynamic json information blocks. The array is created even if empty.
        /// </summary>
        public DynamicJsonInformation[] DynamicJsonInformation { get; set; } = new DynamicJsonInformation[0];

        /// <summary>
        /// Initializes new instance of the class <see cref="VolumeAcquisitionInfo"/>.
        /// </summary>
        public VolumeAcquisitionInfo()
        {
        }

        /// <summary>
        /// Initializes new instance of the class <see cref="VolumeAcquisitionInfo"/>.
        /// </summary>
        /// <param name="patient">Contains the guid of a patient the volume is attached to.</param>
        /// <param name="mediaStoragePathWhenNoPatientIsGiven">Contains the media's storage folder if the media is not attached to a patient.</param>
        /// <param name="scanDescriptor">Description of volume scan type (is derived from workflow).</param>
        /// <param name="volumeDescriptor">The volume descriptor.</param>
        /// <param name="orderId">The reference to the order.</param>
        /// <param name="wasTriggeredByUser">A value indicating whether this volume was initiated by a patient's acquisition.</param>
        /// <param name="isBillingRelevant">A value indicating whether this volume is billing relevant.</param>
        /// <param name="anatomicRegions">An array of anatomic regions. The array is created even if empty.</param>
        /// <param name="volumeHeader">The volume header content.</param>
        /// <param name="generalAcquisitionInfo">Block containing general information about the acquisition.</param>
        /// <param name="spatialInformation">Spatial information (rotationcenter, iop, origin).</param>
        /// <param name="simpleMaterialInformation">Simple material information (structureoffset).</param>
        /// <param name="materialInformation">An array of material information. The array is created even if empty.</param>
        /// <param name="dynamicJsonInformation">Additional dynamic json information blocks. The array is created even if empty.</param>
        /// <param name="md5IntegrityHash">An MD5 hash value for integrity check.</param>
        public VolumeAcquisitionInfo(
            Guid? patient,
            string mediaStoragePathWhenNoPatientIsGiven,
            string scanDescriptor,
            string volumeDescriptor,
            Guid? orderId,
            bool wasTriggeredByUser,
            bool isBillingRelevant,
            string[] anatomicRegions,
            VolumeHeader volumeHeader,
            GeneralAcquisitionInfo generalAcquisitionInfo,
            SpatialInformation spatialInformation,
            SimpleMaterialInformation simpleMaterialInformation = null,
            MaterialInformation[] materialInformation = null,
            DynamicJsonInformation[] dynamicJsonInformation = null,
            string md5IntegrityHash = null)
        {
            // The parameterless constructor leaves AnatomicRegions and MaterialInformation null;
            // only this constructor guarantees non-null arrays for them.
            this.Patient = patient;
            this.MediaStoragePathWhenNoPatientIsGiven = mediaStoragePathWhenNoPatientIsGiven;
            this.ScanDescriptor = scanDescriptor;
            this.VolumeDescriptor = volumeDescriptor;
            this.OrderId = orderId;
            this.WasTriggeredByUser = wasTriggeredByUser;
            this.IsBillingRelevant = isBillingRelevant;
            // A null input becomes an empty array, so consumers of an instance built here never
            // see a null region list.
            this.AnatomicRegions = anatomicRegions ?? new string[0];
            this.VolumeHeader = volumeHeader;
            this.GeneralAcquisitionInfo = generalAcquisitionInfo;
            this.SpatialInformation = spatialInformation;
            this.SimpleMaterialInformation = simpleMaterialInformation;
            // Null becomes an empty array. An empty array means no material data, the same as
            // passing nothing.
            this.MaterialInformation = materialInformation ?? new MaterialInformation[0];
            // This replaces the property initializer's empty array. A null argument yields a new
            // empty array, so the property stays non-null.
            this.DynamicJsonInformation = dynamicJsonInformation ?? new DynamicJsonInformation[0];
            // A null hash means no integrity value is supplied. The hash is stored as given,
            // without a format check.
            this.Md5IntegrityHash = md5IntegrityHash;
        }

        /// <summary>
        /// Contains the guid of a patient the volume is attached to. When set to null during openvolumeattach, the volume
        /// is attached to the Drawer. If this property is Guid.Empty, then the volume is not yet attached to the drawer but is saved to a local storage.
        /// </summary>
        public Guid? Patient { get; set; }

        /// <summary>
        /// Contains the media's storage folder if the media is not attached to a patient (property "Patient" is NULL).
        /// </summary>
        public string MediaStoragePathWhenNoPatientIsGiven { get; set; }

        /// <summary>
        /// Description of volume scan type (is derived from workflow).
        /// </summary>
        public string ScanDescriptor { get; set; }

        /// <summary>
        /// Gets or sets the volume descriptor.
        /// </summary>
        public string VolumeDescriptor { get; set; }

        /// <summary>
        /// Gets or sets the reference to the order.
        /// </summary>
        public Guid? OrderId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this volume was initiated by a patient's acquisition.
        /// </summary>
        public bool WasTriggeredByUser { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this volume was imported.
        /// </summary>
        public bool IsImport { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether this volume is billing relevant .
        /// </summary>
        public bool IsBillingRelevant { get; set; }

        /// <summary>
        /// Gets or sets an array of anatomic regions. The array is created even if empty.
        /// </summary>
        public string[] AnatomicRegions { get; set; }

        /// <summary>
        /// Gets or sets volume header content.
        /// </summary>
        public VolumeHeader VolumeHeader { get; set; }

        /// <summary>
        /// Gets or sets general acquisition information.
        /// </summary>
        public GeneralAcquisitionInfo GeneralAcquisitionInfo { get; set; }

        /// <summary>
        /// Gets or sets spatial information (rotationcenter, iop, origin).
        /// </summary>
        public SpatialInformation SpatialInformation { get; set; }

        /// <summary>
        /// Gets or at sets simple material information (structureoffset).
        /// </summary>
        public SimpleMaterialInformation SimpleMaterialInformation { get; set; }

        /// <summary>
        /// Gets or sets an array of material information (material attenuation and mean/sigma of structure offset).
        /// </summary>
        public MaterialInformation[] MaterialInformation { get; set; }

        /// <summary>
        /// Md5 integrity check
        /// </summary>
        public string Md5IntegrityHash { get; set; }
    }
}
