using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Dms.SharePoint.Telemetry;
using log4net;

namespace Lornetec.Dms.SharePoint.Graph
{
    /// <summary>
    /// HttpMessageHandler pipeline element that proactively pauses an outgoing Graph request when
    /// <c>RateLimit-Remaining</c> drops below 20% of <c>RateLimit-Limit</c> in the most recently
    /// observed response from the same host. Bucket state lives in a static ConcurrentDictionary
    /// keyed by Graph host so a single process-wide bucket view governs every request in the
    /// process. The dictionary gets the next snapshot the moment any response carries the headers.
    /// </summary>
    /// <remarks>
    /// <para>
    /// Thread-safety: static <see cref="ConcurrentDictionary{TKey,TValue}"/> with a readonly bucket
    /// struct stored by value — concurrent reads and tear-free overwrites need no explicit lock.
    /// </para>
    /// </remarks>
    public sealed class RateLimitHandler : DelegatingHandler
    {
        private static readonly ILog Log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod()!.DeclaringType!);

        /// <summary>Hard cap on the proactive sleep so we always emit a final attempt rather than stalling indefinitely.</summary>
        private static readonly TimeSpan MaxProactiveDelay = TimeSpan.FromSeconds(30);

        /// <summary>Per-host monitoring bucket, keyed case-insensitively on Graph hostname (e.g. <c>graph.microsoft.com</c>, <c>graph.microsoft.us</c>).</summary>
        private static readonly ConcurrentDictionary<string, BucketSnapshot> buckets =
            new ConcurrentDictionary<string, BucketSnapshot>(StringComparer.OrdinalIgnoreCase);

        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            var host = request.RequestUri?.Host;

            // A host with no recorded snapshot is never paused, so the first request to each host
            // goes straight through.
            if (!string.IsNullOrEmpty(host)
                && buckets.TryGetValue(host!, out var snapshot)
                && snapshot.ShouldPace(out var delay))
            {
                Log.Info($"[sharepoint.graph.ratelimit.backoff] host={host} delay_ms={delay.TotalMilliseconds:F0} remaining={snapshot.Remaining}/{snapshot.Limit}");
                SharePointCounters.IncGraphRateLimitBackoffs();
                // If cancellation fires during the wait, the exception leaves before the send. The
                // backoff counter is then already incremented, but the sent counter is not.
                await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
            }

            // Counted before the send, so requests whose send throws are still included.
            SharePointCounters.IncGraphRequestsSent();
            var response = await base.SendAsync(request, cancellationToken).ConfigureAwait(false);

            // A 429 is only counted here, not retried; its rate-limit headers are still read
            // below.
            if (response.StatusCode == HttpStatusCode.TooManyRequests)
            {
                SharePointCounters.IncGraphThrottle429();
            }

            if (!string.IsNullOrEmpty(host) && BucketSnapshot.TryRead(response) is { } observed)
            {
                // The last response to finish wins. With concurrent requests, an older snapshot
                // can overwrite a newer one until the next response arrives.
                buckets[host!] = observed;
                EvictStaleEntriesIfNeeded(host!);
            }

            return response;
        }

        private static void EvictStaleEntriesIfNeeded(string justObserved)
        {
            // Cheap defensive cap — there are only a handful of Graph hosts, so the dictionary
            // should never realistically grow past this. Beyond the cap, evict whatever isn't the
            // most recently observed host.
            const int hardCap = 256;
            if (buckets.Count <= hardCap) return;

            // Removes at most one key per call, so an over-cap dictionary shrinks by one entry for
            // each observed response. Enumerating Keys while other threads add or remove entries
            // does not throw.
            foreach (var k in buckets.Keys)
            {
                // Skips the host just written so the snapshot that was just recorded survives.
                if (string.Equals(k, justObserved, StringComparison.OrdinalIgnoreCase)) continue;
                buckets.TryRemove(k, out _);
                return;
            }
        }

        /// <summary>
        /// One rate-limit bucket view, recorded from a server response.
        /// </summary>
        private readonly struct BucketSnapshot : IEquatable<BucketSnapshot>
        {
            public int Limit { get; init; }
            public int Remaining { get; init; }
            public DateTimeOffset ResetAt { get; init; }

            public BucketSnapshot(int limit, int remaining, DateTimeOffset resetAt)
            {
                Limit = limit;
                Remaining = remaining;
                ResetAt = resetAt;
            }

            /// <summary>
            /// True when <c>Remaining / Limit</c> drops below 20% AND there's still time on the meter
            /// before the bucket refills. <paramref name="delay"/> caps at <see cref="RateLimitHandler.MaxProactiveDelay"/>.
            /// </summary>
            public bool ShouldPace(out TimeSpan delay)
            {
                delay = TimeSpan.Zero;
                // Guards the division below; a zero or negative Limit disables pacing instead of
                // producing an infinite or NaN ratio.
                if (Limit <= 0) return false;

                var ratio = (double)Remaining / Limit;
                if (ratio >= 0.20) return false;

                var untilReset = ResetAt - DateTimeOffset.UtcNow;
                // A reset time already past means the bucket has refilled, so the stale low
                // Remaining must not cause a wait.
                if (untilReset <= TimeSpan.Zero) return false;

                // Linear pacing curve: 0% remaining → full severity, 20% remaining → 0 wait.
                // Divide by 4 so a freshly-tripped bucket doesn't idle the whole window in one go —
                // the response headers update on the next call so the wait is self-correcting.
                var severity = Math.Max(0.0, (0.20 - ratio) / 0.20);
                // With Limit 100, Remaining 5 and 40 s until reset: ratio 0.05, severity 0.75,
                // wait 40000 × 0.75 / 4 = 7500 ms. A negative Remaining pushes severity above 1,
                // so only the 30 s cap bounds the wait.
                var wait = TimeSpan.FromMilliseconds(untilReset.TotalMilliseconds * severity / 4.0);
                delay = wait > MaxProactiveDelay ? MaxProactiveDelay : wait;
                // A wait that rounds to zero reports false, so callers never log or count a no-op
                // backoff.
                return delay > TimeSpan.Zero;
            }

            /// <summary>
            /// Parse the three RateLimit headers. Returns null on any missing/malformed header so
            /// the caller leaves the previous snapshot in place rather than yanking the bucket
            /// down to a half-observation.
            /// </summary>
            public static BucketSnapshot? TryRead(HttpResponseMessage response)
            {
                var headers = response.Headers;
                if (!headers.TryGetValues("RateLimit-Limit", out var limits) ||
                    !headers.TryGetValues("RateLimit-Remaining", out var remainings) ||
                    !headers.TryGetValues("RateLimit-Reset", out var resets))
                {
                    return null;
                }

                var limitStr = ReadFirst(limits);
                var remainingStr = ReadFirst(remainings);
                var resetStr = ReadFirst(resets);

                // Both values must parse as invariant-culture integers; one bad header discards
                // the whole observation.
                if (!int.TryParse(limitStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out var limit))
                    return null;
                if (!int.TryParse(remainingStr, NumberStyles.Integer, CultureInfo.InvariantCulture, out var remaining))
                    return null;

                var epoch = ParseEpochSeconds(resetStr);
                if (epoch is null) return null;

                return new BucketSnapshot(limit, remaining, epoch.Value);
            }

            private static string? ReadFirst(IEnumerable<string>? values)
            {
                if (values is null) return null;
                // Only the first value of a repeated header is used; any later ones are ignored.
                foreach (var v in values) return v;
                return null;
            }

            private static DateTimeOffset? ParseEpochSeconds(string? raw)
            {
                if (string.IsNullOrWhiteSpace(raw)) return null;
                // NumberStyles.Float accepts decimal points and exponents, so a header such as
                // "1.5" parses.
                if (!double.TryParse(raw, NumberStyles.Float, CultureInfo.InvariantCulture, out var n)) return null;

                // Fractional seconds are floored, so 2.7 becomes 2, which can only shorten the
                // computed wait.
                var seconds = (long)Math.Floor(n);
                // Values below this threshold are taken as seconds from now, not an absolute
                // instant. A negative value yields a reset time already past, so ShouldPace
                // returns false for that snapshot.
                if (seconds < 1_009_152_000L)
                {
                    // Too small to be an absolute epoch timestamp. Treat as a relative offset
                    // rather than rejecting outright, so the rate limiter degrades gracefully
                    // instead of permanently disabling itself.
                    return DateTimeOffset.UtcNow.AddSeconds(seconds);
                }
                return DateTimeOffset.FromUnixTimeSeconds(seconds);
            }

            public override string ToString()
            {
                var builder = new StringBuilder();
                builder.Append(nameof(BucketSnapshot));
                builder.Append(" { ");
                if (PrintMembers(builder)) builder.Append(' ');
                builder.Append('}');
                return builder.ToString();
            }

            private bool PrintMembers(StringBuilder builder)
            {
                builder.Append("Limit = ");
                builder.Append(Limit.ToString());
                builder.Append(", Remaining = ");
                builder.Append(Remaining.ToString());
                builder.Append(", ResetAt = ");
                builder.Append(ResetAt.ToString());
                return true;
            }

            public static bool operator !=(BucketSnapshot left, BucketSnapshot right) => !(left == right);
            public static bool operator ==(BucketSnapshot left, BucketSnapshot right) => left.Equals(right);

            public override int GetHashCode()
            {
                // Combines the same three fields compared in Equals, so equal snapshots hash
                // equally.
                return ((EqualityComparer<int>.Default.GetHashCode(Limit) * -1521134295 +
                         EqualityComparer<int>.Default.GetHashCode(Remaining)) * -1521134295) +
                       EqualityComparer<DateTimeOffset>.Default.GetHashCode(ResetAt);
            }

            public override bool Equals(object? obj) => obj is BucketSnapshot snapshot && Equals(snapshot);

            public bool Equals(BucketSnapshot other) =>
                EqualityComparer<int>.Default.Equals(Limit, other.Limit) &&
                EqualityComparer<int>.Default.Equals(Remaining, other.Remaining) &&
                EqualityComparer<DateTimeOffset>.Default.Equals(ResetAt, other.ResetAt);

            public void Deconstruct(out int limit, out int remaining, out DateTimeOffset resetAt)
            {
                limit = Limit;
                remaining = Remaining;
                resetAt = ResetAt;
            }
        }
    }
}
