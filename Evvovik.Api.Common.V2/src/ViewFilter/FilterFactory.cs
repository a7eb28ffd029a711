namespace Evvovik.Api.Common.V2.ViewFilter
{
    /// <summary>
    /// Creates a view filter.
    /// </summary>
    public delegate object FilterFactory();
}
