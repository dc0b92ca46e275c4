using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace Lornetec.Dms.SharePoint.Graph
{
    /// <summary>
    /// Process-wide token bucket that paces outgoing Graph requests: it holds up to
    /// <c>capacity</c> tokens, refills at <c>refillPerSecond</c> tokens per second, and each request
    /// takes one token, waiting until one is available.
    /// </summary>
    public sealed class OutboundTokenBucket
    {
        private readonly double _capacity;
        private readonly double _refillPerSecond;
        private readonly object _gate = new object();
        private double _tokens;
        private long _lastRefillTicks;

        public OutboundTokenBucket(int capacity, int refillPerSecond)
        {
            _capacity = capacity;
            _refillPerSecond = refillPerSecond;
            _tokens = capacity;
            _lastRefillTicks = Stopwatch.GetTimestamp();
        }

        /// <summary>
        /// Takes one token, waiting for the refill when the bucket is empty.
        /// </summary>
        public async Task WaitAsync(CancellationToken cancellationToken)
        {
            while (true)
            {
                TimeSpan wait;
                lock (_gate)
                {
                    long now = Stopwatch.GetTimestamp();
                    double elapsedSeconds = (now - _lastRefillTicks) / (double)Stopwatch.Frequency;
                    _tokens = Math.Min(_capacity, _tokens + elapsedSeconds * _refillPerSecond);
                    _lastRefillTicks = now;

                    if (_tokens >= 1)
                    {
                        _tokens -= 1;
                        return;
                    }

                    wait = TimeSpan.FromSeconds((1 - _tokens) / _refillPerSecond);
                }

                await Task.Delay(wait, cancellationToken).ConfigureAwait(false);
            }
        }
    }
}
