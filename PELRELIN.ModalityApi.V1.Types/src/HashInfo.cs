/*
 * Pixel hash of an image; ToV1HashInfo copies Alg and Hash as strings.
 */
namespace PELRELIN.ModalityApi.V1.Types
{
    public class HashInfo
    {
        public string Alg { get; set; }
        public string Hash { get; set; }
    }
}
