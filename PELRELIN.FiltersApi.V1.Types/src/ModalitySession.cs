/*
 * Pairs a session identifier with an image identifier, both plain strings.
 */
namespace PELRELIN.FiltersApi.V1.Types
{
    public class ModalitySession
    {
        public string SessionId { get; set; }
        public string ImageId { get; set; }
    }
}
