namespace Evvovik.Api.AppServices.V6.Types.Media
{
    /// <summary>
    /// Base class for filter parameters. See <see cref="FilterParameter{T}"/> for details.
    /// </summary>
    public abstract class FilterParameterBase
    {
    }
}
