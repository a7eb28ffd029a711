namespace Evvovik.Api.Common.V2.Shell
{
    /// <summary>
    /// When a command's CanExecute is asked again.
    /// </summary>
    public enum RequeryTimeSpan
    {
        Never
    }
}
