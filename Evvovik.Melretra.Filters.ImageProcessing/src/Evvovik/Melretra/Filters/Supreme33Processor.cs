/*
 * Holds the logger passed in at construction and implements the standard dispose pattern, where
 * the public Dispose forwards to a virtual Dispose(bool) that subclasses can override to add
 * cleanup.
 */
using System;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using Evvovik.Api.Common.V2.CoreServices;


namespace Evvovik.Melretra.Filters
{
    public class Supreme33Processor : IDisposable
    {
        private ILogger _logger;

        public Supreme33Processor(ILogger logger)
        {
            _logger = logger;
        }

        private void ProcessImage()
        {
        }

        private void ProcessImageNext()
        {
        }

        [HandleProcessCorruptedStateExceptions]
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            // Runs after Dispose(true), so the runtime skips any finalization of an object whose
            // cleanup has already run.
            GC.SuppressFinalize(this);
        }
    }
}
