/*
 * Holds the settings for a surface acquisition, which Assert checks before use. It throws
 * InvalidDataException for an empty patient guid or a jaw region that names no JawRegion member.
 */
namespace Evvovik.Api.AppServices.V6.Types.Media
{
    using System;
    using System.IO;

    public class SurfaceAcquisitionInfo
    {
        public Guid PatientGuid { get; set; }

        /// <summary>
        /// Assert does not check this, so Guid.Empty passes.
        /// </summary>
        public Guid OrderGuid { get; set; }

        public JawRegion JawRegion { get; set; } = JawRegion.UNSPECIFIED;

        public bool SwapMeshNormals { get; set; }

        public bool WasTriggeredByUser { get; set; }

        public string Md5IntegrityHash { get; set; }

        public bool NotifyOnImport { get; set; } = true;

        public void Assert()
        {
            if (this.PatientGuid == Guid.Empty)
            {
                throw new InvalidDataException("Api call failed. Reason: The patient guid is not set.");
            }

            // Catches integers cast to JawRegion that match no named member, since an enum field
            // can hold any value of its underlying type.
            if (!Enum.IsDefined(typeof(JawRegion), this.JawRegion))
            {
                throw new InvalidDataException("Api call failed. Reason: The jaw region is invalid.");
            }
        }
    }
}
