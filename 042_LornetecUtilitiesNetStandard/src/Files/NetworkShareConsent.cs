namespace Lornetec.Utilities.NetStandard.Files
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Per-server "may this host be contacted" gate.
    ///
    /// Unknown servers are put to the user in one batch through the supplied prompt.
    /// The answer is cached with hostname granularity (case-insensitive). An acceptance
    /// is kept for the session; a refusal answers itself until the cooldown has passed,
    /// after which the server is asked again.
    /// </summary>
    public sealed class NetworkShareConsent : IDisposable
    {
        /// <summary>A remembered refusal keeps answering itself this long — past it the host is asked again.</summary>
        public static readonly TimeSpan RefusalCooldown = TimeSpan.FromMinutes(1);

        private readonly Func<IReadOnlyList<string>, CancellationToken, Task<bool?>> ask;
        private readonly Func<DateTime> utcNow;
        private readonly ConcurrentDictionary<string, (bool accepted, DateTime when)> answers =
            new ConcurrentDictionary<string, (bool, DateTime)>(StringComparer.OrdinalIgnoreCase);
        private readonly SemaphoreSlim gateLock = new SemaphoreSlim(1, 1);

        /// <summary><paramref name="ask"/> shows the prompt for one or more servers and returns true when accepted, false when refused and null when there was no answer.</summary>
        public NetworkShareConsent(
            Func<IReadOnlyList<string>, CancellationToken, Task<bool?>> ask,
            Func<DateTime> utcNow = null)
        {
            this.ask = ask;
            this.utcNow = utcNow ?? (() => DateTime.UtcNow);
        }

        /// <summary>
        /// Non-blocking cache peek: true when every server is already
        /// accepted, false when any server is refused (inside the cooldown), null when a server
        /// is still unknown — the caller must await <see cref="RefusedAsync"/> first.
        /// </summary>
        public bool? Answer(IEnumerable<string> servers)
        {
            // With no servers at all the result stays true.
            var result = (bool?)true;
            foreach (var server in servers)
            {
                var cached = cachedAnswer(server);
                if (cached == null)
                {
                    result = null;
                    continue;
                }
                // A single refusal settles the result, while an unknown server only downgrades it
                // to null and the loop keeps looking for a refusal.
                if (!cached.Value) { return false; }
            }
            return result;
        }

        /// <summary>
        /// Resolves every not-yet-known server in one batch. Known hosts use the cache;
        /// unknown ones are asked behind a gate so concurrent batches never prompt at the
        /// same time. Returns the servers that were refused or left unanswered.
        /// </summary>
        public async Task<IReadOnlyCollection<string>> RefusedAsync(
            IReadOnlyCollection<string> servers,
            CancellationToken ct)
        {
            // Waiting for the gate can be cancelled through ct. Because it sits outside the try, a
            // cancelled wait never reaches the Release below.
            await this.gateLock.WaitAsync(ct).ConfigureAwait(false);
            try
            {
                // Checked under the gate, so a server answered by a batch that held the gate just
                // before is not asked again.
                var unknown = servers.Where(server => this.cachedAnswer(server) == null)
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(server => server, StringComparer.OrdinalIgnoreCase)
                    .ToList();
                if (unknown.Count > 0)
                {
                    var accepted = await this.ask(unknown, ct).ConfigureAwait(false);
                    // A null answer writes nothing, so every server in the batch is asked again on
                    // the next call.
                    if (accepted != null)
                    {
                        // One timestamp for the whole batch, so all its refusals expire together.
                        var when = this.utcNow();
                        foreach (var server in unknown)
                        {
                            // Overwrites any older entry, including one whose refusal cooldown has
                            // just passed.
                            this.answers[server] = (accepted.Value, when);
                        }
                    }
                }

                // Re-read after the prompt, so a server whose prompt got no answer stays unknown
                // and is returned with the refused ones.
                return servers.Where(server => this.cachedAnswer(server) != true).ToList();
            }
            finally
            {
                this.gateLock.Release();
            }
        }

        /// <summary>Convenience for full paths: resolves every network server found in the paths and returns the paths on refused or unanswered servers.</summary>
        public async Task<IReadOnlyCollection<string>> RefusedPathsAsync(
            IEnumerable<string> paths, CancellationToken ct)
        {
            // Null entries are dropped by OfType before the network-path test.
            var servers = paths.OfType<string>().Where(NetworkPath.IsNetworkPath).ToList();
            if (servers.Count == 0) { return Array.Empty<string>(); }
            var refused = await this.RefusedAsync(NetworkPath.ServersOf(servers), ct).ConfigureAwait(false);
            var refusedServers = new HashSet<string>(refused, StringComparer.OrdinalIgnoreCase);
            // Matched by server, so every path on a refused or unanswered server is returned, not
            // one path per server.
            return servers.Where(path => refusedServers.Contains(NetworkPath.ServerOf(path))).ToList();
        }

        public void Dispose()
        {
            this.gateLock.Dispose();
        }

        /// <summary>The cached answer for a server, or null when unknown or the refusal cooldown elapsed.</summary>
        private bool? cachedAnswer(string server)
        {
            if (!this.answers.TryGetValue(server, out var entry)) { return null; }
            // An acceptance never expires, while a refusal counts only while younger than
            // RefusalCooldown. A refusal at 10:00:00 answers false until 10:00:59.999 and then
            // reads as unknown.
            return entry.accepted || this.utcNow() - entry.when < RefusalCooldown ? entry.accepted : null;
        }
    }
}
