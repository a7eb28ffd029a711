/*
 * Groups snippet texts into five arrays, one per imaging kind plus a common set; any array is null
 * until it is assigned.
 */
namespace Evvovik.Api.AppServices.V6.Types.Indication
{
    public class SnippetsCollection
    {
        public LocalizedSnippetText[] CommonSnippets { set; get; }

        public LocalizedSnippetText[] CephSnippets { set; get; }

        public LocalizedSnippetText[] VolumeSnippets { set; get; }

        public LocalizedSnippetText[] PanSnippets { set; get; }

        public LocalizedSnippetText[] IntraoralSnippets { set; get; }
    }
}
