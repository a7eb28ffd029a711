namespace Evvovik.Api.Common.V2.CoreServices
{
    /// <summary>
    /// Creates loggers by name.
    /// </summary>
    public interface ILoggerFactory
    {
        ILogger GetLogger(string name);

        ILogger GetLogger(string name, string repositoryName);
    }
}
