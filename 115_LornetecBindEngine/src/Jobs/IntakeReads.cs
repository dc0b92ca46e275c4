using System.Collections.Concurrent;
using Lornetec.Bind.Engine.Bridge;
using Lornetec.Bind.Engine.Operations;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>Hashes an intake's files concurrently, optionally storing their bytes in the artefact store.
/// A document-system file is stored once and reused, keyed on its reference.</summary>
internal sealed class IntakeReads
{
    /// <summary>
    /// Upper bound on files read and hashed at once; each in-flight file holds its whole byte array
    /// in memory.
    /// </summary>
    public const int AtOnce = 4;

    /// <summary>
    /// Reference key to stored hash, for document-system files only; ordinal, so keys differing
    /// only in case stay apart.
    /// </summary>
    readonly ConcurrentDictionary<string, string> taken = new(StringComparer.Ordinal);

    /// <summary>Hashes every file, at most <see cref="AtOnce"/> at a time, storing the bytes when
    /// <paramref name="keep"/> is set; <paramref name="progress"/> reports the count done so far
    /// while the work runs.</summary>
    public string[] Hashes(ArtefactStore store, IReadOnlyList<IntakeFile> files, bool keep, Action<int, int>? progress = null)
    {
        var hashes = new string[files.Count];
        var moved = 0;
        // Each index writes only its own slot, so the array needs no lock; the counter is bumped
        // atomically.
        var settled = Parallel.ForEachAsync(Enumerable.Range(0, files.Count),
            new ParallelOptions { MaxDegreeOfParallelism = AtOnce },
            (i, _) => { hashes[i] = Hash(store, files[i], keep); Interlocked.Increment(ref moved); return ValueTask.CompletedTask; });
        while (Task.WaitAny([settled], EventCoalescer.Frame) < 0) progress?.Invoke(Volatile.Read(in moved), files.Count);
        // Rethrows a failure from any file unwrapped, so no hashes are returned when one file
        // fails.
        settled.GetAwaiter().GetResult();
        return hashes;
    }

    /// <summary>Stores one file's bytes and forgets any cached entry for its reference.</summary>
    public string Take(ArtefactStore store, IntakeFile file)
    {
        var hash = Hash(store, file, keep: true);
        // Dropping the entry makes the next Hash for this reference read and store the document
        // again.
        taken.TryRemove(IntakeHandlers.RefKey(file.Ref.Node<SourceRef>()), out _);
        return hash;
    }

    string Hash(ArtefactStore store, IntakeFile file, bool keep)
    {
        var key = file.Ref is SourceRefDms ? IntakeHandlers.RefKey(file.Ref.Node<SourceRef>()) : null;

        // A cached hash is reused only while its artefact file still exists; otherwise the bytes
        // are read and stored again.
        if (key is not null && taken.TryGetValue(key, out var held) && File.Exists(store.PathOf(held))) return held;

        var bytes = file.Read();                            // one read for the whole call
        // Document-system files are always stored whatever keep says, so a cached hash always
        // names stored bytes.
        return key is null ? (keep ? store.Put(bytes) : Sha256Hex.Of(bytes))
                           : (taken[key] = store.Put(bytes));
    }
}
