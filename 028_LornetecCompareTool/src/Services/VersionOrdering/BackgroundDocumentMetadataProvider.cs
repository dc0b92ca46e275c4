/*
 * Wraps another metadata provider so that callers never wait on a read. TryRead returns a result
 * only when a completed entry is less than five seconds old. Otherwise it queues the path for a
 * single background worker and returns null. All shared state (the entry map, the queue, the
 * counters and the worker flag) is guarded by gate. The worker calls the inner provider outside
 * the lock, stores the result and signals the entry's completion source. WhenReadyAsync forces
 * queuing for a set of files and waits up to a timeout, while ForGroup gives an all-or-nothing
 * snapshot for a set of files.
 */
using System.IO;
using log4net;

using Lornetec.Dms.InputFile;

namespace Lornetec.CompareTool.Services.VersionOrdering;

public sealed class BackgroundDocumentMetadataProvider : IDocumentMetadataProvider
{
    private static readonly ILog Log = LogManager.GetLogger(typeof(BackgroundDocumentMetadataProvider));
    /// <summary>
    /// Completed results are served for this long, and the worker drops queued entries older than
    /// this without reading them.
    /// </summary>
    private static readonly TimeSpan MetadataTtl = TimeSpan.FromSeconds(5);
    private readonly IDocumentMetadataProvider inner;
    private readonly TimeProvider timeProvider;
    private readonly object gate = new();
    private readonly Dictionary<string, QueueEntry> entries = new(StringComparer.Ordinal);
    private readonly Queue<QueueEntry> pendingEntries = new();
    /// <summary>
    /// Set and cleared only under gate, so at most one WorkerLoop runs at a time.
    /// </summary>
    private bool workerRunning;
    /// <summary>
    /// Counts entries queued but not yet finished; non-forced reads stop queuing once it reaches
    /// 64.
    /// </summary>
    private int pendingCount;

    public BackgroundDocumentMetadataProvider(IDocumentMetadataProvider inner, TimeProvider timeProvider = null)
    {
        this.inner = inner;
        this.timeProvider = timeProvider ?? TimeProvider.System;
    }

    public DocumentMetadata TryRead(IInputFile file) => TryRead(file, force: false);

    /// <summary>
    /// force bypasses only the 64-pending cap; the 512-entry cap still applies.
    /// </summary>
    private DocumentMetadata TryRead(IInputFile file, bool force)
    {
        if (file is null || string.IsNullOrWhiteSpace(file.ResourcePath) || !IsSupported(file.ResourcePath))
            return null;

        var path = file.ResourcePath;
        lock (gate)
        {
            var now = timeProvider.GetUtcNow();
            if (entries.TryGetValue(path, out var existing))
            {
                if (existing.Pending)
                    return null;
                // For example, an entry completed at t=10s and read at t=14s returns its stored
                // value, even a null from a failed read; at t=15s it is removed and queued again.
                if (now - existing.CompletedUtc < MetadataTtl)
                    return existing.Value;
                entries.Remove(path);
            }

            if (pendingCount >= 64 && !force)
                return null;

            // At 512 entries the entry with the oldest completion time is evicted; if every entry
            // is pending, nothing is queued.
            if (entries.Count >= 512)
            {
                var completed = entries.Where(pair => !pair.Value.Pending).ToList();
                if (completed.Count == 0)
                    return null;
                entries.Remove(completed.MinBy(pair => pair.Value.CompletedUtc).Key);
            }

            var queued = new QueueEntry(file, path, now);
            entries.Add(path, queued);
            pendingEntries.Enqueue(queued);
            pendingCount++;
            if (!workerRunning)
            {
                workerRunning = true;
                // The flag is set before starting, under the lock, so concurrent callers cannot
                // start a second loop.
                _ = Task.Run(WorkerLoop);
            }
            return null;
        }
    }

    public IDocumentMetadataProvider ForGroup(IReadOnlyList<IInputFile> files)
    {
        return new GroupMetadataProvider(this, files);
    }

    /// <summary>
    /// Holds gate across the loop so each file is queued and its pending completion captured before
    /// the worker can finish it; Monitor is reentrant, so the nested lock in TryRead is fine. It
    /// returns on completion or timeout, whichever comes first, and does not throw on timeout.
    /// </summary>
    public async Task WhenReadyAsync(IReadOnlyList<IInputFile> files, TimeSpan timeout)
    {
        List<Task> waits = new();
        lock (gate)
        {
            foreach (var file in files)
            {
                TryRead(file, force: true);
                if (file is not null && file.ResourcePath is { } path
                    && entries.TryGetValue(path, out var entry) && entry.Pending)
                    waits.Add(entry.Completion.Task);
            }
        }

        if (waits.Count == 0)
            return;

        using var cancellation = new CancellationTokenSource();
        var ready = Task.WhenAll(waits);
        await Task.WhenAny(ready, Task.Delay(timeout, timeProvider, cancellation.Token)).ConfigureAwait(false);
        // Stops the delay timer when the reads finished first.
        await cancellation.CancelAsync().ConfigureAwait(false);
    }

    /// <summary>
    /// The TryRead calls queue any missing files as a side effect; the result is null if a path is
    /// blank or unsupported, or if any entry is still pending.
    /// </summary>
    private Dictionary<string, DocumentMetadata> EnsureGroup(IReadOnlyList<IInputFile> files)
    {
        return files.Any(file => string.IsNullOrWhiteSpace(file.ResourcePath) || !IsSupported(file.ResourcePath))
            ? null
            : (new Func<Dictionary<string, DocumentMetadata>>(() =>
            {
                lock (gate)
                {
                    Dictionary<string, DocumentMetadata> metadata = new(StringComparer.Ordinal);
                    var complete = true;
                    foreach (var file in files)
                    {
                        metadata[file.ResourcePath] = TryRead(file);
                        if (!entries.TryGetValue(file.ResourcePath, out var entry) || entry.Pending)
                            complete = false;
                    }
                    return complete ? metadata : null;
                }
            }))();
    }

    private void WorkerLoop()
    {
        while (true)
        {
            QueueEntry entry;
            lock (gate)
            {
                // Clearing the flag under the same lock TryRead checks means a later enqueue
                // starts a fresh worker.
                if (!pendingEntries.TryDequeue(out entry))
                {
                    workerRunning = false;
                    break;
                }

                // The entry expired before being reached, so it is removed unread and its waiters
                // are released; the next TryRead queues it anew.
                if (timeProvider.GetUtcNow() - entry.CreatedUtc >= MetadataTtl)
                {
                    entries.Remove(entry.Path);
                    pendingCount--;
                    entry.Completion.TrySetResult();
                    continue;
                }
            }

            DocumentMetadata metadata = null;
            // Runs outside the lock so TryRead callers are not blocked by the inner read; a thrown
            // exception is logged and cached as a null result.
            try
            {
                metadata = inner.TryRead(entry.File);
            }
            catch (Exception exception)
            {
                Log.Debug("Background document metadata unavailable", exception);
            }

            lock (gate)
            {
                entry.Value = metadata;
                entry.CompletedUtc = timeProvider.GetUtcNow();
                entry.Pending = false;
                pendingCount--;
            }

            // RunContinuationsAsynchronously keeps waiter continuations off this worker thread.
            entry.Completion.TrySetResult();
        }
    }

    /// <summary>
    /// Compares the extension case-insensitively.
    /// </summary>
    private static bool IsSupported(string path) =>
        Path.GetExtension(path).ToLowerInvariant() is ".docx" or ".docm" or ".dotx" or ".dotm"
            or ".xlsx" or ".xlsm" or ".xltx" or ".xltm" or ".pptx" or ".pptm" or ".potx" or ".potm"
            or ".ppsx" or ".ppsm";

    private sealed class GroupMetadataProvider : IDocumentMetadataProvider
    {
        private readonly Lazy<Dictionary<string, DocumentMetadata>> metadata;

        public GroupMetadataProvider(BackgroundDocumentMetadataProvider owner, IReadOnlyList<IInputFile> files)
        {
            // Lazy takes the snapshot once, on the first TryRead, and a null (incomplete) result
            // stays null for this provider's lifetime.
            metadata = new Lazy<Dictionary<string, DocumentMetadata>>(() => owner.EnsureGroup(files));
        }

        public DocumentMetadata TryRead(IInputFile file)
        {
            var values = metadata.Value;
            if (values is null)
                return null;
            // Files outside the group yield null.
            return values.GetValueOrDefault(file.ResourcePath);
        }
    }

    private sealed class QueueEntry
    {
        public QueueEntry(IInputFile file, string path, DateTimeOffset createdUtc)
        {
            File = file;
            Path = path;
            CreatedUtc = createdUtc;
            Pending = true;
            Completion = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
        }

        public IInputFile File { get; }
        public string Path { get; }
        public DateTimeOffset CreatedUtc { get; }
        public bool Pending { get; set; }
        public DateTimeOffset CompletedUtc { get; set; }
        public DocumentMetadata Value { get; set; }
        public TaskCompletionSource Completion { get; }
    }
}
