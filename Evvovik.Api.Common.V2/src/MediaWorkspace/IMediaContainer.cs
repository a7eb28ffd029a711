namespace Evvovik.Api.Common.V2.MediaWorkspace
{
    /// <summary>
    /// Holds media shown in a workspace.
    /// </summary>
    public interface IMediaContainer
    {
    }
}
