using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Lornetec.Bind.Engine.Workers;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;
using Lornetec.Bind.Worker.Contracts;

namespace Lornetec.Bind.Engine.Jobs
{
    /// <summary>
    /// Prepares one source and remembers what it prepared.
    ///
    /// A preparation's identity is its bytes: the kind of artefact, the source's hash, the read
    /// version, the format and the worker's components.  Nothing else goes in.  Which library the
    /// source came from is not part of it, because a preparation is a function of bytes.
    /// </summary>
    public sealed class SourcePreparation : IPreparedSources
    {
        /// <summary>
        /// The read-back document's version, part of its cache key: a document this build cannot
        /// read -- written by a different worker, or by this one's own past -- is prepared again
        /// rather than read wrongly, however the worker's components version looks.
        /// </summary>
        public const string ReadVersion = "bx455/1";

        private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(SourcePreparation));

        private string root;
        private TaskRunner run;
        private string components;
        private readonly ArtefactStore store;
        private readonly ConcurrentDictionary<string, PreparedSource> sources =
            new ConcurrentDictionary<string, PreparedSource>(StringComparer.Ordinal);

        /// <summary>
        /// Raised whenever a prepared source is added.
        /// </summary>
        public event Action Added;

        /// <summary>
        /// Where a version's usable content belongs: the hash of its unlocked bytes if it has been
        /// unlocked, else its own hash.
        /// </summary>
        public static string ContentOf(SourceVersion version)
        {
            // Find(document, version) looks up under this hash, so a preparation is only found by
            // version if it was added under it.
            return version.Unlocked?.Sha256 ?? version.Sha256;
        }

        internal ArtefactStore Store
        {
            get { return store; }
        }

        public SourcePreparation(string root, TaskRunner run, string components)
        {
            this.root = root;
            this.run = run;
            this.components = components;
            this.store = new ArtefactStore(root);
        }

        /// <summary>
        /// The prepared source for one of the library's own versions, if preparing it has run in
        /// this process -- the library's question, kept apart from the pool's lookup by version
        /// hash so library and engine stay out of one another's types.
        /// </summary>
        public PreparedSource Find(LibraryDocument document, int version)
        {
            SourceVersion v = document.Versions.FirstOrDefault(x => x.Version == version);
            // Both an unknown version number and a version not yet prepared give null.
            return v == null ? null : sources.GetValueOrDefault(ContentOf(v));
        }

        /// <summary>
        /// Store a version's bytes, prepare its T and inventory, and remember the result under the
        /// version's hash.
        /// </summary>
        public async Task<PreparedSource> PrepareAsync(
            string versionHash, string s1Hash, byte[] s2, int pages, CancellationToken ct)
        {
            // The source reaches the artefact store as it leaves its owner -- here, a version's bytes
            // -- so inputs are stored by their own hash and the task names the stored copy.
            PreparedSource source = await ReadAsync(
                versionHash, s1Hash, store.Put(s2), pages, ct).ConfigureAwait(false);
            Add(versionHash, source);
            return source;
        }

        public bool Has(string versionHash)
        {
            return sources.ContainsKey(versionHash);
        }

        public PreparedSource Find(string versionHash)
        {
            return sources.GetValueOrDefault(versionHash);
        }

        public void Add(string versionHash, PreparedSource source)
        {
            // Replaces any earlier preparation under the hash and raises Added every time,
            // replacements included; handlers run synchronously on the calling thread and their
            // exceptions reach the caller.
            sources[versionHash] = source;
            Added?.Invoke();
        }

        /// <summary>
        /// An office-format source's PDF; a PDF source is its own.  A conversion is remembered by
        /// its source, kind, format and the worker's components.
        /// </summary>
        public async Task<string> ConvertAsync(string s0Hash, string format, CancellationToken ct,
            IProgress<TaskEvent.Progress> progress = null)
        {
            // A %PDF source is its own rendition; an office one converts.
            string src = store.PathOf(s0Hash);
            long size = new FileInfo(src).Length;
            // The header outranks the declared format, so a PDF under an office extension is keyed
            // and dispatched as "pdf".
            if (IsPdf(src)) format = "pdf";
            string kind = ConvertOptions.KindFor(format)
                ?? throw new PreparationException("unsupported", s0Hash + ": nothing converts ." + format);
            // Changing any part of the key, the constant included, makes every earlier conversion
            // a miss and runs it again.
            string key = ArtefactStore.Key("s1", s0Hash, kind, format, 4.ToString(CultureInfo.InvariantCulture), components);
            string stored = store.Find(key);
            // A cached conversion returns before any staging directory is named or any task
            // dispatched.
            if (stored != null) return stored;
            string staging = Path.Combine(root, "tmp", $"convert-{Guid.NewGuid():N}");
            try
            {
                var options = new Dictionary<string, string> { ["outDir"] = staging, ["format"] = format };
                // The input is the store's own copy: conversion is offered the source it was prepared
                // from, keyed by that source's hash, so no two sources staging into one directory
                // share a connector base name (LibreOffice names its output after it).
                var spec = TaskSpec.Of($"convert-{s0Hash[..12]}-{Guid.NewGuid():N}", kind,
                    ConvertOptions.Deadline(kind, size), options,
                    new TaskInput(s0Hash, src));
                TaskEvent done = await run(
                    DispatchRequest.Convert(spec, PriorityClass.P2, size), ct, progress).ConfigureAwait(false);
                string produced;
                switch (done)
                {
                    // A completion whose Outputs is null matches neither case and ends as an
                    // internal failure.
                    case TaskEvent.Completed settled when settled.Outputs is { Length: 0 }:
                        // the pass wrote no PDF: its .pdf is the source
                        produced = s0Hash;
                        break;
                    case TaskEvent.Completed settled when settled.Outputs is { Length: > 0 }:
                        produced = store.Adopt(settled.Outputs[0]);
                        break;
                    // A worker-side cancellation surfaces as an ordinary cancellation, not as a
                    // preparation failure.
                    case TaskEvent.Failed failed when failed.ErrorKey == "cancelled":
                        throw new OperationCanceledException();
                    case TaskEvent.Failed failed:
                        throw new PreparationException(failed.ErrorKey, $"{kind} on {s0Hash}: {failed}") { Retryable = failed.Retryable };
                    default:
                        throw new PreparationException("internal", $"{kind} on {s0Hash} ended {done}");
                }
                store.Remember(key, produced);
                return produced;
            }
            finally { EngineScratch.Remove(staging); }
        }

        /// <summary>Whether a file's bytes start with the PDF header.</summary>
        private static bool IsPdf(string path)
        {
            Span<byte> magic = stackalloc byte[5];
            using (FileStream stream = File.OpenRead(path))
                return stream.ReadAtLeast(magic, magic.Length, throwOnEndOfStream: false) == magic.Length
                    && "%PDF-"u8.SequenceEqual(magic);
        }

        /// <summary>
        /// Remove a password from an encrypted source and return the bytes that answer for it.
        /// Office formats come back as a PDF whatever their extension; a PDF comes back as a PDF.
        /// </summary>
        public async Task<string> UnlockAsync(string s0Hash, string format, string password, CancellationToken ct)
        {
            string src = store.PathOf(s0Hash);
            long size = new FileInfo(src).Length;
            // A file whose bytes are already PDF is unlocked as a PDF whatever format it was
            // declared as.
            bool office = ConvertOptions.OfficeFormats.Contains(format) && !IsPdf(src);
            string staging = Path.Combine(root, "tmp", $"unlock-{Guid.NewGuid():N}");
            try
            {
                var options = new Dictionary<string, string> { ["outDir"] = staging };
                if (office) options["format"] = format;
                // s0Hash[..12] throws on a hash shorter than twelve characters; the same holds for
                // every task name built this way.
                var spec = TaskSpec.Of(
                    // a password is not the engine's to persist
                    $"unlock-{s0Hash[..12]}-{Guid.NewGuid():N}", "unlock",
                    office ? ConvertOptions.Deadline("convert.office", size) : TimeSpan.FromSeconds(30),
                    options, new TaskInput(s0Hash, src)) with { Secret = password };
                TaskEvent done = await run(
                    DispatchRequest.Convert(spec, PriorityClass.P0, size), ct, null).ConfigureAwait(false);
                switch (done)
                {
                    case TaskEvent.Completed settled when settled.Outputs?.Length >= 1:
                        return store.Adopt(settled.Outputs[0]);
                    // A missing or wrong password returns null rather than throwing, which leaves
                    // the caller to tell a refused password from a failure.
                    case TaskEvent.Failed failed when failed.ErrorKey == "needsPassword":
                        return null;
                    case TaskEvent.Failed failed when failed.ErrorKey == "cancelled":
                        throw new OperationCanceledException();
                    case TaskEvent.Failed failed:
                        throw new PreparationException(failed.ErrorKey, "unlock on " + s0Hash + " failed " + failed.ErrorKey) { Retryable = failed.Retryable };
                    default:
                        throw new PreparationException("internal", "unlock on " + s0Hash + " ended " + done.GetType().Name);
                }
            }
            finally { EngineScratch.Remove(staging); }
        }

        /// <summary>
        /// Prepare the version whatever its format: extract its text and take its mark inventory on
        /// the worker, reusing either from the store when it was prepared before.
        /// </summary>
        public async Task<PreparedSource> ReadAsync(
            string versionHash, string s1Hash, string hash, int? pages, CancellationToken ct)
        {
            // One staging directory serves both the text and the inventory tasks and is removed
            // once, after both.
            string p = store.PathOf(hash), staging = Path.Combine(root, "tmp", $"prepare-{Guid.NewGuid():N}");
            // The document's generous upper bound: ten seconds plus a fifth of a second a page, the
            // page count estimated from the document's size where the library did not give it.
            var info = new FileInfo(p);
            // With pages unknown, a 300,000-byte file counts as 100 pages and gets 10 + 0.2 × 100
            // = 30 seconds; a file under 3,000 bytes still counts as one page and gets 10.2
            // seconds.
            TimeSpan budget = TimeSpan.FromSeconds(10.0 + 0.2 * (pages ?? Math.Max(1L, info.Length / 3000L)));

            async Task<T> Prepare<T>(string kind, string keyKind, int format, Func<Stream, T> decode)
            {
                T Open(string artefactHash)
                {
                    using (FileStream stream = store.OpenRead(artefactHash))
                        return decode(stream);
                }

                async Task<TaskOutput> RunAsync()
                {
                    for (int attempt = 1; ; attempt++)
                    {
                        var spec = TaskSpec.Of($"prepare-{keyKind}-{hash[..12]}-{Guid.NewGuid():N}", kind, budget,
                            new Dictionary<string, string> { ["outDir"] = staging }, new TaskInput(hash, p));
                        TaskEvent done = await run(
                            new DispatchRequest(spec, PriorityClass.P2), ct, null).ConfigureAwait(false);
                        switch (done)
                        {
                            case TaskEvent.Completed settled when settled.Outputs is { Length: 1 }:
                                return settled.Outputs[0];
                            case TaskEvent.Failed failed when failed.ErrorKey == "cancelled":
                                throw new OperationCanceledException();
                            // Only the first attempt may retry, so a task runs at most twice; a
                            // second retryable failure, or a completion without exactly one
                            // output, reaches the default throw.
                            case TaskEvent.Failed failed when failed.Retryable && attempt == 1:
                                // a retryable failure gets one more try
                                continue;
                            default:
                                throw new InvalidOperationException($"{kind} on {hash} ended {done}");
                        }
                    }
                }

                string key = ArtefactStore.Key(keyKind, hash, ReadVersion, format.ToString(CultureInfo.InvariantCulture), components);
                string found = store.Find(key);
                if (found != null)
                {
                    try
                    {
                        // Only data, JSON and I/O errors count as a bad cached copy; any other
                        // exception from decoding propagates.
                        return Open(found);
                    }
                    catch (Exception e) when (e is InvalidDataException || e is JsonException || e is IOException)
                    {
                        Log.Warn($"{kind} on {hash}: cached {found} unreadable, rerunning\n{FailureCause.Of(e)}");
                        // Deleting the unreadable copy and falling through runs the task again;
                        // the new artefact is then remembered under the same key and replaces the
                        // stale mapping.
                        File.Delete(store.PathOf(found));
                    }
                }
                string produced = store.Adopt(await RunAsync().ConfigureAwait(false));
                // The output is decoded before its key is remembered, so an artefact that cannot
                // be read never becomes the cached answer; a decode failure here propagates
                // instead of rerunning.
                T result = Open(produced);
                store.Remember(key, produced);
                return result;
            }

            try
            {
                // The text is prepared first: it tells how many pages the version has when the
                // library did not say.
                DocumentText text = await Prepare("text.extract", "t", 2,
                    s => new DocumentTextJson().Read(s)).ConfigureAwait(false);
                // A page count the library gave is checked against the text, not replaced by it.
                pages ??= text.Pages.Count;
                // A text failure or page mismatch sits outside the inventory's catch and fails the
                // whole preparation.
                if (text.Pages.Count != pages) throw new InvalidDataException(
                    $"{versionHash}: T has {text.Pages.Count} pages, the library {pages}");

                MarkInventory inventory;
                // Any inventory failure but cancellation, a disagreeing page count included,
                // leaves the version with text alone; cancellation still escapes because a
                // "cancelled" result was already turned into OperationCanceledException.
                try
                {
                    inventory = await Prepare("mark.inventory", "inventory", 2,
                        MarkInventoryJson.Read).ConfigureAwait(false);
                    if (inventory.PageCount != pages)
                        throw new InvalidDataException($"the inventory has {inventory.PageCount} pages, the library {pages}");
                }
                catch (Exception e) when (!(e is OperationCanceledException))
                {
                    // No inventory leaves the source preparable as text alone -- a comparison that
                    // wants its boxes refuses this version, and nothing else is in the way.
                    Log.Warn($"{versionHash}: no inventory, so its image and object marks refuse\n{FailureCause.Of(e)}");
                    inventory = null;
                }

                // The prepared source carries the hash of the bytes that were read, not
                // versionHash; the two need not match.
                return new PreparedSource(hash, p, pages.Value, text, inventory, s1Hash);
            }
            finally { EngineScratch.Remove(staging); }
        }
    }
}
