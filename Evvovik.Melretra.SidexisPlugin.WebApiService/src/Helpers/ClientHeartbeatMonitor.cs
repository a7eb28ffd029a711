using System;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using Evvovik.Melretra.SidexisPlugin.Types.Subscriptions;

namespace Evvovik.Melretra.SidexisPlugin.WebApiService.Helpers
{
    public class ClientHeartbeatMonitor<T>
    {
        readonly ILog Log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        private CancellationTokenSource _cancellationTokenSource;
        private Task _monitorTask;
        private readonly object _syncRoot = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="ClientHeartbeatMonitor{T}"/> class.
        /// </summary>
        /// <param name="client">The client.</param>
        public ClientHeartbeatMonitor(ClientSubscription<T> client)
        {
            Client = client;
            StartHeartbeatMonitor();
        }

        /// <summary>
        /// Gets the client.
        /// </summary>
        /// <value>The client.</value>
        public ClientSubscription<T> Client { get; }
        /// <summary>
        /// Gets a value indicating whether this instance is monitor running.
        /// </summary>
        /// <value><c>true</c> if this instance is monitor running; otherwise, <c>false</c>.</value>
        public bool IsMonitorRunning => _monitorTask?.Status == TaskStatus.Running;

        /// <summary>
        /// Starts the heartbeat monitor.
        /// </summary>
        public void StartHeartbeatMonitor()
        {
            if (_monitorTask == null)
            {
                //make sure this client uses streamed results via heartbeat
                if (Client.HeartbeatInterval > 0)
                {
                    lock (_syncRoot)
                    {
                        _cancellationTokenSource = new CancellationTokenSource();
                        _monitorTask = Task.Factory.StartNew(() => MonitorTask(Client, _cancellationTokenSource.Token));
                    }
                }
                else
                {
                    Log.Info("Heartbeat monitor disabled for this client.");
                }
            }
        }

        /// <summary>
        /// Cancels the monitor thread and awaits its completion.
        /// </summary>
        public void StopHeartbeatMonitor()
        {
            _cancellationTokenSource?.Cancel();
            _monitorTask?.Wait();
            _cancellationTokenSource = null;
            _monitorTask = null;
        }

        private void MonitorTask(ClientSubscription<T> client, CancellationToken token)
        {
            var heartbeatInterval = client.HeartbeatInterval;
            // we want the refresh period to be a little shorter than the HeartbeatInterval
            var refreshPeriod = heartbeatInterval*3/4;
            refreshPeriod = Math.Min(Math.Max(refreshPeriod, 500), heartbeatInterval);

            Log.Info($"Heartbeat starting with interval {heartbeatInterval} and refresh period {refreshPeriod}...");
            try
            {
                while (!token.IsCancellationRequested)
                {
                    client.PushHeartbeat(client);
                    Task.Delay(refreshPeriod, token).Wait(token);
                }
            }
            catch (Exception e)
            {
                Log.Error("Heartbeat Monitor exception " + e.Message);
                //close the streamed connection
                client.CloseStream();
            }
            Log.Info("Heartbeat monitor ending");
            lock (_syncRoot)
            {
                _cancellationTokenSource = null;
                _monitorTask = null;
            }
        }
    }
}
