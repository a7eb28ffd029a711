/*
 * Defines string constants for descriptor logical names as a dot-separated hierarchy in which each
 * child extends its parent's name, such as XRay3D.Projection.Panorama.TDI under
 * XRay3D.Projection.Panorama. Because they are const, their values are copied into calling
 * assemblies at compile time, so changing one means those callers must be rebuilt.
 */
namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Logical names for well knows descripton organisation structure.
    /// </summary>
    public static class DescriptorLogicalNames
    {
        /// <summary>
        /// nameof yields the text Scan, so renaming this member also changes its value.
        /// </summary>
        public const string Scan = nameof(Scan);

        /// <summary>
        /// Both scan names sit beneath their modality root, XRay2D or XRay3D, rather than beneath
        /// Scan.
        /// </summary>
        public const string XRay2D_Scan = "XRay2D.Scan";

        public const string XRay3D_Scan = "XRay3D.Scan";

        public const string XRay3D_Volume = "XRay3D.Volume";

        public const string XRay3D_Projection = "XRay3D.Projection";

        public const string XRay3D_Projection_Panorama = "XRay3D.Projection.Panorama";

        public const string XRay3D_Projection_Panorama_TDI = "XRay3D.Projection.Panorama.TDI";

        public const string XRay3D_Projection_Transversal = "XRay3D.Projection.Transversal";

        public const string XRay3D_Projection_Longitudinal = "XRay3D.Projection.Longitudinal";

        public const string XRay3D_Projection_Axial = "XRay3D.Projection.Axial";

        public const string XRay3D_Projection_Coronal = "XRay3D.Projection.Coronal";

        public const string XRay3D_Projection_Sagittal = "XRay3D.Projection.Sagittal";

        public const string XRay3D_Projection_Lateral = "XRay3D.Projection.Lateral";

        public const string XRay3D_Projection_AP = "XRay3D.Projection.AP";
        
        public const string XRay3D_Projection_PA = "XRay3D.Projection.PA";

        /// <summary>
        /// Root of the two-dimensional X-ray names that follow, whose Intraoral and Extraoral
        /// branches hold the specific kinds.
        /// </summary>
        public const string XRay2D = "XRay2D";

        public const string XRay2D_Intraoral = "XRay2D.Intraoral";

        public const string XRay2D_Intraoral_Endo = "XRay2D.Intraoral.Endo";

        public const string XRay2D_Intraoral_Bitewing = "XRay2D.Intraoral.Bitewing";

        public const string XRay2D_Intraoral_PhotoStatus = "XRay2D.Intraoral.PhotoStatus";

        public const string XRay2D_Extraoral_Panorama = "XRay2D.Extraoral.Panorama";

        public const string XRay2D_Extraoral_Projection = "XRay2D.Extraoral.Projection";

        public const string XRay2D_Extraoral_Ceph = "XRay2D.Extraoral.Ceph";

        public const string XRay2D_Extraoral_Transversal = "XRay2D.Extraoral.Transversal";

        /// <summary>
        /// Root of the non-X-ray image names, again split into Intraoral and Extraoral branches,
        /// with ColorPhoto directly beneath it.
        /// </summary>
        public const string Image2D = "Image2D";

        public const string Image2D_ColorPhoto = "Image2D.ColorPhoto";

        public const string Image2D_Intraoral = "Image2D.Intraoral";

        public const string Image2D_Intraoral_PhotoStatus = "Image2D.Intraoral.PhotoStatus";

        /// <summary>
        /// The value spells CADCAM in capitals although the member name does not, so code that
        /// compares by text has to use the value.
        /// </summary>
        public const string Image2D_Intraoral_Cadcam = "Image2D.Intraoral.CADCAM";

        public const string Image2D_Extraoral = "Image2D.Extraoral";

        public const string Image2D_Extraoral_PhotoStatus = "Image2D.Extraoral.PhotoStatus";


    }
}
