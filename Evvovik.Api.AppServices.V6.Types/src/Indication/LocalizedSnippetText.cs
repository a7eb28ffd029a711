/*
 * Wraps one snippet text string as an object for transport.
 */
namespace Evvovik.Api.AppServices.V6.Types.Indication
{
    public class LocalizedSnippetText
    {
        public string Text { get; set; }
    }
}
