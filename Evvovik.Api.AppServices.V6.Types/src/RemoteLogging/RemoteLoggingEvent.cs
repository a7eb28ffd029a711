/*
 * Describes one log entry whose TimeStamp defaults to local time at construction unless it is set.
 */
using System;

namespace Evvovik.Api.AppServices.V6.Types.RemoteLogging
{
    public class RemoteLoggingEvent
    {
        public DateTime TimeStamp { get; set; } = DateTime.Now;

        public string Message { get; set; }

        public RemoteLoggingSeverity Severity { get; set; }
    }
}
