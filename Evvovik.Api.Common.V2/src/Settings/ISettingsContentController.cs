namespace Evvovik.Api.Common.V2.Settings
{
    /// <summary>
    /// Controls the content of a settings category view.
    /// </summary>
    public interface ISettingsContentController
    {
    }
}
