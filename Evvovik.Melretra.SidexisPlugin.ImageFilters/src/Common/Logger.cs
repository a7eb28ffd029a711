/*
 * Adapts log4net to the ILogger interface. Each instance wraps one log4net logger, fetched by name
 * and optionally within a named repository, and forwards every level call to it. The params
 * overloads go through the log4net Format methods, so messages use String.Format placeholders such
 * as {0}. The Exception overloads pass the exception to log4net without formatting the message.
 */
using log4net;
using System;
using Evvovik.Api.Common.V2.CoreServices;

namespace Evvovik.Melretra.SidexisPlugin.ImageFilters.Common
{
    public class Logger : ILogger
    {
        private readonly ILog _log4NetLogger;

        public Logger(string name)
        {
            _log4NetLogger = LogManager.GetLogger(name);
        }

        public Logger(string name, string repositoryName)
        {
            // log4net takes the repository first and the logger name second, the reverse of this
            // constructor's parameter order.
            _log4NetLogger = LogManager.GetLogger(repositoryName, name);
        }

        public void Debug(string message, params object[] args)
        {
            _log4NetLogger.DebugFormat(message, args);
        }

        public void Debug(string message, Exception exception)
        {
            _log4NetLogger.Debug(message, exception);
        }

        public void Info(string message, Exception exception)
        {
            _log4NetLogger.Info(message, exception);
        }

        public void Info(string message, params object[] args)
        {
            _log4NetLogger.InfoFormat(message, args);
        }

        public void Warn(string message, Exception exception)
        {
            _log4NetLogger.Warn(message, exception);
        }

        public void Warn(string message, params object[] args)
        {
            _log4NetLogger.WarnFormat(message, args);
        }

        public void Error(string message, Exception exception)
        {
            _log4NetLogger.Error(message, exception);
        }

        public void Error(string message, params object[] args)
        {
            _log4NetLogger.ErrorFormat(message, args);
        }
    }
}
