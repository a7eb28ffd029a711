/*
 * Creates Logger instances for the filter library, passing the name and optional repository
 * straight through, with a new wrapper on every call.
 */
using Evvovik.Api.Common.V2.CoreServices;

namespace Evvovik.Melretra.SidexisPlugin.ImageFilters.Common
{
    public class LoggerFactory: ILoggerFactory
    {
        public ILogger GetLogger(string name)
        {
            return new Logger(name);
        }

        public ILogger GetLogger(string name, string repositoryName)
        {
            return new Logger(name, repositoryName);
        }
    }
}
