/*
 * Holds a single display name, fixed at construction and never checked.
 */
namespace Evvovik.Api.Common.V2.ViewFilter
{
    public class DisplayInfo
    {
        public DisplayInfo(string displayName)
        {
            DisplayName = displayName;
        }

        public string DisplayName { get; }
    }
}
