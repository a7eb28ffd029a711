/*
 * Publishes three dotted logical descriptor names as static readonly strings, set once by the
 * static constructor before the class is first used.
 */
namespace Evvovik.Api.Common.V2.Media
{
    public static class DescriptorLogicalNames
    {
        public static readonly string XRay2D_Extraoral_Panorama;
        public static readonly string XRay2D_Extraoral_Ceph;
        public static readonly string XRay3D_Volume;

        static DescriptorLogicalNames()
        {
            XRay2D_Extraoral_Panorama = "XRay2D.Extraoral.Panorama";
            XRay2D_Extraoral_Ceph = "XRay2D.Extraoral.Ceph";
            XRay3D_Volume = "XRay3D.Volume";
        }
    }
}
