namespace Evvovik.Api.Common.V2.ViewFilter
{
    /// <summary>
    /// Tells the viewer that a filter's output is no longer valid.
    /// </summary>
    public interface IFilterUpdater
    {
        void InvalidateFilter();
    }
}
