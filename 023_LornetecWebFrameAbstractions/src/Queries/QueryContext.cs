using System;
using log4net;
using Lornetec.WebFrame.Abstractions.Transport;

namespace Lornetec.WebFrame.Abstractions.Queries
{
    /// <summary>
    /// Context provided to query handlers for communicating back to the originating channel.
    /// Supports progress updates and keepalive signals while a query is running.
    /// </summary>
    public sealed class QueryContext : IDisposable
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(QueryContext));

        private readonly string _queryId;
        private readonly string _queryName;
        private readonly TransportHost _transport;
        private readonly Action _disposeHeartbeat;
        private readonly object _lock = new object();

        private DateTime _lastSentTime;
        private bool _isDisposed;

        public string QueryId => _queryId;

        internal QueryContext(string queryId, string queryName, TransportHost transport)
        {
            _queryId = queryId;
            _queryName = queryName;
            _transport = transport;
            _lastSentTime = DateTime.UtcNow;
            // The returned delegate unregisters the heartbeat and is called once from Dispose.
            _disposeHeartbeat = transport.RegisterHeartbeat(Heartbeat);

            Log.Debug($"QueryContext created for {queryName} (id: {queryId})");
        }

        public static QueryContext Start(string queryId, string queryName, TransportHost transport)
        {
            return new QueryContext(queryId, queryName, transport);
        }

        /// <summary>
        /// Sends a keepalive only when nothing has been sent for at least 8000 ms; Progress and
        /// KeepAlive reset that timer.
        /// </summary>
        private void Heartbeat()
        {
            bool shouldSend = false;
            lock (_lock)
            {
                if (_isDisposed)
                    return;
                
                var elapsed = (DateTime.UtcNow - _lastSentTime).TotalMilliseconds;
                // Example: with the last send at 0 ms, heartbeats at 5000 ms and 7999 ms send
                // nothing, and one at 8000 ms sends and resets the time.
                if (elapsed >= 8000)
                {
                    // The timestamp is set inside the lock so that concurrent heartbeats cannot
                    // both send.
                    _lastSentTime = DateTime.UtcNow;
                    shouldSend = true;
                }
            }

            if (shouldSend)
            {
                Log.Debug($"Sending auto-keepalive for query {_queryId}");
                SendActivity();
            }
        }

        /// <summary>
        /// Sends a progress update to the frontend.
        /// </summary>
        /// <param name="current">Current item (e.g., 5 of 10 cards)</param>
        /// <param name="total">Total items</param>
        /// <param name="message">Optional status message</param>
        public void Progress(int current, int total, string message = null)
        {
            lock (_lock)
            {
                if (_isDisposed) return;
                _lastSentTime = DateTime.UtcNow;
            }

            // Derive progress event name from query name
            // "draft.home.pool.cardData" → "home.progress"
            // "search.scryfall.card" → "scryfall.progress"
            var parts = _queryName.Split('.');
            // A name with no dot uses the whole name, e.g. "status" gives "status.progress".
            var eventName = (parts.Length > 1 ? parts[1] : _queryName) + ".progress";

            // This push sits outside the try/catch in SendActivity, so a transport failure here
            // reaches the caller.
            _transport.PushEvent(eventName, new
            {
                current = current,
                total = total,
                message = message
            });

            SendActivity();
        }

        /// <summary>
        /// Sends a keepalive signal without progress data.
        /// Useful for long operations where numeric progress isn't available.
        /// </summary>
        public void KeepAlive()
        {
            lock (_lock)
            {
                if (_isDisposed) return;
                _lastSentTime = DateTime.UtcNow;
            }

            SendActivity();
        }

        /// <summary>
        /// Creates an IProgress implementation for use with progress-reporting libraries.
        /// </summary>
        public IProgress<(int current, int total, string message)> AsProgress()
        {
            // System.Progress posts callbacks to the SynchronizationContext captured on creation,
            // or to the thread pool when there is none, so reports may arrive late or out of
            // order.
            return new System.Progress<(int current, int total, string message)>(p =>
            {
                Progress(p.current, p.total, p.message);
            });
        }

        /// <summary>
        /// Creates an IProgress implementation that tracks current/total without messages.
        /// </summary>
        public IProgress<(int current, int total)> AsSimpleProgress()
        {
            return new System.Progress<(int current, int total)>(p =>
            {
                Progress(p.current, p.total);
            });
        }

        /// <summary>
        /// Sends a query.activity event for this query.
        /// Called by Progress, KeepAlive and the heartbeat.
        /// </summary>
        private void SendActivity()
        {
            try
            {
                _transport.PushEvent("query.activity", new { queryId = _queryId });
            }
            catch (Exception ex)
            {
                Log.Warn($"Failed to send activity for query {_queryId}: {ex.Message}");
            }
        }

        public void Dispose()
        {
            lock (_lock)
            {
                if (_isDisposed) return;
                // Setting the flag under the lock makes Dispose idempotent and keeps later
                // heartbeats and progress calls from sending.
                _isDisposed = true;
            }
            _disposeHeartbeat();
            Log.Debug($"QueryContext disposed for query {_queryId}");
        }
    }
}
