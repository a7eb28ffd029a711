/*
 * Immutable record of one material: a name, its attenuation at 50 keV, and a mean with an optional
 * sigma, all set once by the constructor.
 */
namespace Evvovik.Api.AppServices.V6.Types.Media
{
    public class MaterialInformation
    {
        public MaterialInformation(
            string developerReadableName,
            float attenuationAt50KeV,
            ushort mean,
            float? sigma
        )
        {
            this.DeveloperReadableName = developerReadableName;
            this.AttenuationAt50KeV = attenuationAt50KeV;
            this.Mean = mean;
            this.Sigma = sigma;
        }

        public string DeveloperReadableName { get; }

        public float AttenuationAt50KeV { get; }

        public ushort Mean { get; }

        /// <summary>
        /// Null when no sigma was supplied, while the mean always has a value.
        /// </summary>
        public float? Sigma { get; }
    }
}
