namespace Evvovik.Api.Common.V2.MediaWorkspace
{
    /// <summary>
    /// Controls a media workspace.
    /// </summary>
    public interface IWorkspaceController
    {
    }
}
