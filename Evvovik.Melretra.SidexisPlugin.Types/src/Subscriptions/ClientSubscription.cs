using System;
using System.IO;
using System.Text;

namespace Evvovik.Melretra.SidexisPlugin.Types.Subscriptions
{
    /// <summary>
    /// A client subscribed to events of type T over a text/event-stream response. The owner sets
    /// PushEvent and PushHeartbeat, which turn an event or a heartbeat into data and call
    /// SendEventData. Each call writes one whole event and flushes it; calls from the heartbeat
    /// thread and from event senders do not interleave.
    /// </summary>
    public class ClientSubscription<T>
    {
        private readonly object _lock = new object();
        private readonly StreamWriter _writer;

        public ClientSubscription(Stream stream)
        {
            _writer = new StreamWriter(stream, new UTF8Encoding(false));
        }

        public Action<ClientSubscription<T>, T> PushEvent { get; set; }

        public Action<ClientSubscription<T>> PushHeartbeat { get; set; }

        /// <summary>
        /// Milliseconds between heartbeats; 0 turns the heartbeat off.
        /// </summary>
        public int HeartbeatInterval { get; set; }

        /// <summary>
        /// Writes "event: name", "data: data" and an empty line. Throws when the client has gone.
        /// </summary>
        public void SendEventData(EventType eventType, string data)
        {
            lock (_lock)
            {
                _writer.Write("event: " + (eventType == EventType.Heartbeat ? "heartbeat" : "message") + "\n");
                _writer.Write("data: " + data + "\n\n");
                _writer.Flush();
            }
        }

        /// <summary>
        /// Closes the stream, which ends the response.
        /// </summary>
        public void CloseStream()
        {
            lock (_lock)
            {
                try
                {
                    _writer.Dispose();
                }
                catch (IOException)
                {
                    // The client is gone already.
                }
                catch (ObjectDisposedException)
                {
                }
            }
        }
    }
}
