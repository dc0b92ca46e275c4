/*
 * Collects the documents open in Word, Excel and PowerPoint, running each host's enumeration on
 * its own STA background thread. GetSnapshot starts or joins every host's run, waits up to a time
 * limit, then merges the finished results. For a host that has not finished, it uses that host's
 * last result if it is under 30 seconds old and an empty result otherwise. A host counts as
 * enumerated only when its run finished without setting the Incomplete flag.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;

namespace Lornetec.Office.OpenDocuments
{
    public sealed class OpenOfficeDocumentsProbe
    {
        private static readonly ILog Log = LogManager.GetLogger(typeof(OpenOfficeDocumentsProbe));
        /// <summary>
        /// Age limit for reusing a host's last result when a new run has not finished in time.
        /// </summary>
        private static readonly TimeSpan StaleAfter = TimeSpan.FromSeconds(30);
        private readonly HostProbe[] _probes;

        /// <summary>Probes the running Word, Excel and PowerPoint through their interop.</summary>
        public OpenOfficeDocumentsProbe()
            : this(host => host switch
            {
                OfficeHost.Word => Word.WordOpenDocuments.Enumerate(),
                OfficeHost.Excel => Excel.ExcelOpenDocuments.Enumerate(),
                _ => PowerPoint.PowerPointOpenDocuments.Enumerate(),
            })
        {
        }

        /// <summary>
        /// Takes the enumeration as a function of host, so tests can supply results without Office.
        /// </summary>
        internal OpenOfficeDocumentsProbe(Func<OfficeHost, List<OpenOfficeDocument>> enumerate)
        {
            _probes = new[] { OfficeHost.Word, OfficeHost.Excel, OfficeHost.PowerPoint }
                .Select(host => new HostProbe(host, () => enumerate(host))).ToArray();
        }

        /// <summary>
        /// Returns within about maxWait even if Office hangs. Runs still going keep executing, and
        /// a later call joins them instead of starting new ones.
        /// </summary>
        public OpenOfficeDocumentsSnapshot GetSnapshot(TimeSpan maxWait)
        {
            var running = _probes.Select(host => (Host: host, Task: host.StartOrGetSnapshot())).ToArray();
            // Wait returns false on timeout without cancelling anything, and the per-task checks
            // below decide what each host contributes.
            Task.WhenAll(running.Select(item => item.Task)).Wait(maxWait);

            // A run that failed or timed out falls back to that host's cached result.
            var snapshots = running.Select(item =>
                item.Task.IsCompletedSuccessfully ? item.Task.Result : item.Host.GetFreshSnapshotOrUnavailable()).ToArray();
            return new OpenOfficeDocumentsSnapshot(
                snapshots.SelectMany(snapshot => snapshot.Documents).ToArray(),
                snapshots.SelectMany(snapshot => snapshot.HostsEnumerated).ToArray(),
                DateTime.UtcNow);
        }

        private sealed class HostProbe
        {
            private readonly OfficeHost _host;
            private readonly Func<List<OpenOfficeDocument>> _enumerate;
            private readonly object _gate = new object();
            private OpenOfficeDocumentsSnapshot _lastKnown = OpenOfficeDocumentsSnapshot.Unavailable;
            private Task<OpenOfficeDocumentsSnapshot> _running;

            internal HostProbe(OfficeHost host, Func<List<OpenOfficeDocument>> enumerate)
            {
                _host = host;
                _enumerate = enumerate;
            }

            /// <summary>
            /// Reused results keep their documents but list no enumerated host, so callers do not
            /// treat stale data as complete. Example: a result taken 12 seconds ago is reused; one
            /// taken 30 or more seconds ago becomes Unavailable.
            /// </summary>
            internal OpenOfficeDocumentsSnapshot GetFreshSnapshotOrUnavailable()
            {
                lock (_gate)
                {
                    return DateTime.UtcNow - _lastKnown.TakenAtUtc >= StaleAfter
                        ? OpenOfficeDocumentsSnapshot.Unavailable
                        : new OpenOfficeDocumentsSnapshot(_lastKnown.Documents, Array.Empty<OfficeHost>(), _lastKnown.TakenAtUtc);
                }
            }

            /// <summary>
            /// Only one run per host exists at a time. Callers that arrive while it runs get the
            /// same task.
            /// </summary>
            internal Task<OpenOfficeDocumentsSnapshot> StartOrGetSnapshot()
            {
                lock (_gate)
                {
                    if (_running != null)
                    {
                        return _running;
                    }

                    // SetResult is called while holding _gate, so continuations are pushed off
                    // this thread rather than run inline under the lock.
                    var completion = new TaskCompletionSource<OpenOfficeDocumentsSnapshot>(
                        TaskCreationOptions.RunContinuationsAsynchronously);
                    _running = completion.Task;
                    var thread = new Thread(() =>
                    {
                        OpenOfficeDocumentsSnapshot snapshot;
                        try
                        {
                            // The flag is per thread, and this thread is new, so clearing it
                            // isolates this run's Incomplete marks.
                            OfficeInteropSafety.Incomplete = false;
                            var documents = _enumerate();
                            var hostsEnumerated = OfficeInteropSafety.Incomplete
                                ? Array.Empty<OfficeHost>() : new[] { _host };
                            snapshot = new OpenOfficeDocumentsSnapshot(documents, hostsEnumerated, DateTime.UtcNow);
                            Log.Debug($"Open documents in {_host}: {documents.Count}, complete: {hostsEnumerated.Length != 0}");
                        }
                        catch (Exception ex)
                        {
                            Log.Warn($"Could not enumerate open documents in {_host}", ex);
                            snapshot = new OpenOfficeDocumentsSnapshot(
                                Array.Empty<OpenOfficeDocument>(), Array.Empty<OfficeHost>(), DateTime.UtcNow);
                        }

                        // The cache is updated, the task completed and _running cleared under one
                        // lock, so a new run cannot begin before the result is stored.
                        lock (_gate)
                        {
                            _lastKnown = snapshot;
                            completion.SetResult(snapshot);
                            _running = null;
                        }
                    })
                    {
                        Name = $"OpenOfficeDocumentsProbe-{_host}",
                        IsBackground = true
                    };
                    // Office COM objects are called from a single-threaded apartment thread.
                    thread.SetApartmentState(ApartmentState.STA);
                    thread.Start();
                    return completion.Task;
                }
            }
        }
    }
}
