/*
 * Lists the media classes a descriptor can register under, grouped as extraoral, intraoral and a
 * plain Photo.
 */
namespace Evvovik.Api.AppServices.V6.Types.Descriptor
{
    public enum RegistrationMediaClassification
    {
        // ExtraoralXRay, Photo and Video
        ExtraoralXRay,
        ExtraoralXRayOPG,
        ExtraoralXRayCeph,
        ExtraoralXRayCephLateral,
        ExtraoralXRayBitewing,
        ExtraoralXRayTMJ,
        ExtraoralXRaySinus,
        ExtraoralXRayVolume,
        ExtraoralPhoto,
        ExtraoralPhotoStatus,
        ExtraoralVideo,

        // IntraoralXRay, Photo and Video
        IntraoralXRay,
        IntraoralXRayStatus,
        IntraoralXRayBitewing,
        IntraoralXRayEndoSequence,
        IntraoralPhoto,
        IntraoralPhotoStatus,
        IntraoralVideo,

        /// <summary>
        /// Values are implicit, so Photo is 18, and inserting a member earlier renumbers everything
        /// after it.
        /// </summary>
        Photo

    }
}
