using System;
using System.Diagnostics;
using log4net;
using Lornetec.WebFrame.Transport;

namespace Lornetec.WebFrame.Queries
{
    /// <summary>
    /// Context object passed to query handlers, allowing them to call back to the JS side
    /// </summary>
    public sealed class QueryContext : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(QueryContext));
        private readonly string _queryId;
        private readonly string _queryName;
        private readonly TransportHost _transport;
        private readonly Action _unregister;
        private readonly object _sync = new object();
        private DateTime _lastActivity = DateTime.UtcNow;
        private bool _disposed;

        // Interval between auto-keepalives.
        private const double AutoKeepaliveThresholdMs = 8000;

        public string QueryId => _queryId;

        internal QueryContext(string queryId, string queryName, TransportHost transport)
        {
            _queryId = queryId;
            _queryName = queryName;
            _transport = transport;

            // Register with the shared heartbeat so auto-keepalives are sent while we're alive.
            _unregister = transport.RegisterHeartbeat(OnHeartbeatTick);
            Logger.Debug($"QueryContext created for {queryName} (id: {queryId})");
        }

        /// <summary>
        /// Runs on the shared heartbeat, so a keepalive goes out on the first tick at least 8000 ms
        /// after the last activity; with ticks every 3000 ms that is at 9000 ms.
        /// </summary>
        private void OnHeartbeatTick()
        {
            bool shouldSend = false;
            lock (_sync)
            {
                if (_disposed) return;
                // The stamp is updated inside the lock so that two overlapping ticks cannot both
                // decide to send.
                if ((DateTime.UtcNow - _lastActivity).TotalMilliseconds >= AutoKeepaliveThresholdMs)
                {
                    _lastActivity = DateTime.UtcNow;
                    shouldSend = true;
                }
            }
            // The send happens outside the lock so a slow transport does not block Progress or
            // Dispose.
            if (shouldSend)
            {
                Logger.Debug($"Sending auto-keepalive for query {_queryId}");
                SendActivity();
            }
        }

        /// <summary>
        /// Report progress for this query. Progress events and the activity marker tell the JS side
        /// that the handler is still making headway.
        /// </summary>
        public void Progress(int current, int total, string? message = null)
        {
            lock (_sync)
            {
                if (_disposed) return; // no-op after dispose
                _lastActivity = DateTime.UtcNow;
            }
            
            // Uses the second dot-separated segment as the event prefix: "files.scan.deep" gives
            // "scan.progress"; a name without a dot is used whole.
            var nameParts = _queryName.Split('.');
            var sanitizedName = nameParts.Length > 1 ? nameParts[1] : _queryName;
            var eventName = $"{sanitizedName}.progress";
            _transport.PushEvent(eventName, new
            {
                current = current,
                total = total,
                message = message
            });
            
            // Tell the JS side to reset its query timeout.
            SendActivity();
        }

        /// <summary>
        /// Send a keepalive to reset the JS-side timeout without reporting any progress.
        /// </summary>
        public void KeepAlive()
        {
            lock (_sync)
            {
                if (_disposed) return;
                _lastActivity = DateTime.UtcNow;
            }
            SendActivity();
        }

        /// <summary>
        /// Create an <see cref="IProgress{T}"/> that reports to this query context
        /// </summary>
        public IProgress<(int current, int total, string? message)> AsProgress()
        {
            // Progress<T> posts to the synchronization context captured here, so create it on the
            // thread whose context should carry the reports.
            return new Progress<(int current, int total, string? message)>(p => 
                Progress(p.current, p.total, p.message));
        }

        /// <summary>
        /// Create a simple <see cref="IProgress{T}"/> that reports count/total to this query context
        /// </summary>
        public IProgress<(int current, int total)> AsSimpleProgress()
        {
            return new Progress<(int current, int total)>(p => 
                Progress(p.current, p.total));
        }

        // raw message Keepalive
        private void SendActivity()
        {
            // Keepalive failures are logged and swallowed so they never fail the query itself.
            try
            {
                _transport.PushEvent("query.activity", new { id = _queryId });
            }
            catch (Exception ex)
            {
                Logger.Warn($"Failed to send activity for query {_queryId}: {ex.Message}");
            }
        }

        public void Dispose()
        {
            lock (_sync)
            {
                // Guards against a second dispose so the heartbeat is unregistered only once.
                if (_disposed) return; // Already disposed
                _disposed = true;
            }
            
            _unregister();
            Logger.Debug($"QueryContext disposed for query {_queryId}");
        }
    }
}
