using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.Sweeper.Types.Transport;
using Lornetec.Utilities.NetStandard.Disposable;
using Lornetec.Utilities.NetStandard.Files;
using Lornetec.Utilities.NetStandard.Logging;
using log4net;

namespace Lornetec.Sweeper.UI
{
    /// <summary>
    /// The single, shared registry of current file artefacts.
    /// Each registered artefact owns a persistent temp file; callers reference them by opaque
    /// <see cref="ArtefactHandle"/> and the registry resolves those to real paths. The final temp
    /// file is removed when its artefact is replaced or abandoned, or the registry is disposed.
    /// </summary>
    public sealed class ArtefactRegistry : IDisposable
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ArtefactRegistry));

        private readonly object _gate = new();
        private readonly Dictionary<ArtefactHandle, Entry> _entries = new();
        /// <summary>
        /// Origin lineage keyed by handle. A lineage outlives its entry: it is kept after the
        /// artefact is abandoned.
        /// </summary>
        private readonly Dictionary<ArtefactHandle, ArtefactLineage> _lineage = new();
        private long _counter;
        private bool _disposed;

        /// <summary>Registers a new original artefact owning <paramref name="owner"/>.</summary>
        public ArtefactHandle Register(FilePath source, FileName exportName, TempFile owner) =>
            Register(source, exportName, owner, EArtefactKind.Original, null);

        /// <summary>
        /// Registers a derived artefact.
        /// </summary>
        public ArtefactHandle RegisterDerived(FilePath source, FileName exportName, TempFile owner,
                                              ArtefactHandle parent, EArtefactKind kind,
                                              string profileId = null, string profileName = null) =>
            Register(source, exportName, owner, kind, parent,
                     profileId: profileId, profileName: profileName);

        /// <summary>
        /// Registers a bundle-member archive. <paramref name="source"/> is not owned by the
        /// registry, so the registry copies it into its own store, turning it into a normal
        /// transferable artefact.
        /// </summary>
        public ArtefactHandle StageBundleFromFile(FileName exportName, FilePath source,
                                                  IReadOnlyList<ArtefactHandle> members)
        {
            // The copy is made before the lock is taken. If Register then throws because the
            // registry is disposed, the copy is not adopted by any entry.
            var owned = TempFileFactory.Default.AsCopyOfExistingFile(source, exportName);
            return Register(owned.FilePath, exportName, owned, EArtefactKind.Bundle, null, members);
        }

        /// <summary>
        /// Adopts <paramref name="source"/> as a new owned artefact. Null origin/profile INHERIT
        /// the lineage of <paramref name="parent"/>, so every downstream derivation stays
        /// attributable to the DMS document its root descends from.
        /// </summary>
        private ArtefactHandle Register(FilePath source, FileName exportName, TempFile owner,
                                        EArtefactKind kind, ArtefactHandle? parent,
                                        IReadOnlyList<ArtefactHandle> bundleMembers = null,
                                        DmsFileOriginDto origin = null,
                                        string profileId = null, string profileName = null,
                                        ArtefactHandle? preserveProtectionFrom = null,
                                        bool protectionStripped = false)
        {
            lock (_gate)
            {
                ObjectDisposedException.ThrowIf(_disposed, this);

                // Handles come from an increasing counter under the lock, so they are unique for
                // the life of the registry and are never reused after Abandon.
                var handle = new ArtefactHandle((++_counter).ToString(CultureInfo.InvariantCulture));
                // Lineage inherits from the direct parent; an explicitly supplied origin wins.
                if (parent is { } directParent && _lineage.TryGetValue(directParent, out var parentLineage))
                {
                    origin ??= parentLineage.Origin;
                    profileId ??= parentLineage.ProfileId;
                    profileName ??= parentLineage.ProfileName;
                }
                if (kind == EArtefactKind.Bundle)
                {
                    // Bundles are never attributable to one DMS document.
                    origin = null;
                    profileId = null;
                    profileName = null;
                }
                // The origin is cloned so that later changes to the caller's object cannot alter
                // the stored lineage.
                var lineage = new ArtefactLineage(handle, kind, exportName.ToString(),
                    CloneOrigin(origin), parent, (bundleMembers ?? Array.Empty<ArtefactHandle>()).ToArray(),
                    profileId, profileName);
                _lineage.Add(handle, lineage);

                // A stripped protection carries over from the source entry (or the parent) and
                // from any bundle member.
                var inherited = InheritedProtection(preserveProtectionFrom ?? parent, bundleMembers);
                _entries.Add(handle, new Entry(source, exportName, owner, lineage)
                {
                    ProtectionStripped = protectionStripped || inherited.Stripped,
                    DecryptedAs = inherited.DecryptedAs,
                });
                return handle;
            }
        }

        /// <summary>
        /// Reports whether <paramref name="handle"/> or any of <paramref name="members"/> is a
        /// registered entry whose protection was stripped, together with that entry's decrypted
        /// form. Must be called under the registry gate.
        /// </summary>
        private (bool Stripped, string DecryptedAs) InheritedProtection(ArtefactHandle? handle,
                                                                        IReadOnlyList<ArtefactHandle> members)
        {
            IEnumerable<ArtefactHandle> candidates = members ?? Array.Empty<ArtefactHandle>();
            if (handle is { } first)
            {
                // The direct handle is checked before the bundle members, so its DecryptedAs wins
                // over theirs.
                candidates = candidates.Prepend(first);
            }
            foreach (var candidate in candidates)
            {
                if (_entries.TryGetValue(candidate, out var entry) && entry.ProtectionStripped)
                {
                    return (true, entry.DecryptedAs);
                }
            }
            return (false, null);
        }

        /// <summary>
        /// Registers <paramref name="bytes"/> as a new original artefact held in an owned temp file.
        /// </summary>
        public ArtefactHandle StageBytes(FileName exportName, byte[] bytes, DmsFileOriginDto origin = null,
                                         bool protectionStripped = false)
        {
            // The temp file is written outside the lock, so large payloads never block other
            // callers.
            var owned = TempFileFactory.Default.FromBytes(exportName, bytes);
            return Register(owned.FilePath, exportName, owned, EArtefactKind.Original, null,
                            origin: origin, protectionStripped: protectionStripped);
        }

        /// <summary>
        /// Copies <paramref name="source"/> into the registry's store as a new original artefact.
        /// A stripped protection of <paramref name="derivedFrom"/> carries over.
        /// </summary>
        public ArtefactHandle StageFromFile(FileName exportName, FilePath source, ArtefactHandle? derivedFrom = null)
        {
            var owned = TempFileFactory.Default.AsCopyOfExistingFile(source, exportName);
            return Register(owned.FilePath, exportName, owned, EArtefactKind.Original, null,
                            preserveProtectionFrom: derivedFrom);
        }

        /// <summary>
        /// A decrypted copy was produced for an existing handle: swap the artefact's source and
        /// owning temp file. The previous owning temp file is deleted, or kept until the last
        /// lease on the entry is released.
        /// </summary>
        public void ReplaceWithDecryptedCopy(ArtefactHandle handle, TempFile replacement, string decryptedAs = null)
        {
            TempFile toDelete = null;
            Exception error = null;

            lock (_gate)
            {
                if (_disposed)
                {
                    error = new ObjectDisposedException(GetType().FullName);
                }
                else if (!_entries.TryGetValue(handle, out var entry))
                {
                    error = new UnknownArtefactException(handle);
                }
                else
                {
                    var previous = entry.SourceTempFile;
                    // The path and the temp file are swapped together so that Resolve and Acquire
                    // never hand out a path whose backing temp file belongs to another owner.
                    entry.SourceFilePath = replacement.FilePath;
                    entry.SourceTempFile = replacement;
                    // The new bytes are a decrypted representation of the original protected file.
                    entry.ProtectionStripped = true;
                    entry.DecryptedAs = decryptedAs ?? entry.DecryptedAs;
                    entry.RmsProtected = false;
                    // With no open lease the old file can go at once; otherwise it waits in
                    // Superseded until ReleaseLease sees the lease count drop to zero.
                    if (entry.ReaderLeases == 0)
                    {
                        toDelete = previous;
                    }
                    else
                    {
                        entry.Superseded.Add(previous);
                    }
                }
            }

            // On error no entry adopts the replacement, so nothing else will ever delete it.
            if (error != null)
            {
                toDelete = replacement;
            }

            // File deletion and the throw both happen outside the lock so that slow disk I/O never
            // holds up other registry callers.
            if (toDelete != null)
            {
                DeleteBestEffort(toDelete);
            }

            if (error != null)
            {
                throw error;
            }
        }

        /// <summary>
        /// Resolve a single artefact handle via <see cref="Resolve(IReadOnlyList{ArtefactHandle})"/>.
        /// </summary>
        public ExportTarget Resolve(ArtefactHandle handle) => Resolve(new[] { handle })[0];

        /// <summary>
        /// Resolve a single artefact handle to its current file path and export name, paired
        /// with whether its protection was stripped, its RMS classification (tri-state) and
        /// its decrypted form.
        /// </summary>
        public ResolvedArtefact ResolveWithProtection(ArtefactHandle handle)
        {
            lock (_gate)
            {
                // Unlike Acquire, this does not check _disposed. After Dispose the entries have
                // been cleared, so every handle reports as unknown.
                if (!_entries.TryGetValue(handle, out var entry))
                {
                    throw new UnknownArtefactException(handle);
                }
                return new ResolvedArtefact(
                    new ExportTarget(entry.SourceFilePath, entry.ExportName),
                    entry.ProtectionStripped, entry.RmsProtected, entry.DecryptedAs);
            }
        }

        /// <summary>
        /// Record whether this artefact's bytes are RMS-protected. Unknown handles are ignored.
        /// </summary>
        public void RecordClassification(ArtefactHandle handle, bool isRmsProtected)
        {
            lock (_gate)
            {
                // An unknown handle is ignored on purpose, so a classification that arrives after
                // Abandon does nothing.
                if (_entries.TryGetValue(handle, out var entry))
                {
                    entry.RmsProtected = isRmsProtected;
                }
            }
        }

        /// <summary>
        /// Resolve many handles to their current file paths and export names.
        /// </summary>
        public ExportTarget[] Resolve(IReadOnlyList<ArtefactHandle> handles)
        {
            // All handles are resolved in one lock, so the targets reflect a single consistent
            // state; a single unknown handle fails the whole call.
            var targets = new ExportTarget[handles.Count];
            lock (_gate)
            {
                for (var i = 0; i < handles.Count; i++)
                {
                    if (!_entries.TryGetValue(handles[i], out var entry))
                    {
                        throw new UnknownArtefactException(handles[i]);
                    }
                    targets[i] = new ExportTarget(entry.SourceFilePath, entry.ExportName);
                }
            }
            return targets;
        }

        /// <summary>
        /// Acquire a lease for the duration of a transfer. While the returned
        /// <see cref="ExportLease"/> is alive, the owning persistent temp file of each referenced
        /// artefact is NOT deleted; releasing the lease removes any such files that a concurrent
        /// Abandon/Replace/Dispose has since orphaned.
        /// </summary>
        public ExportLease Acquire(IReadOnlyList<ArtefactHandle> handles)
        {
            var disposables = new DisposableCollection();
            var targets = new ExportTarget[handles.Count];
            var lineage = new ArtefactLineage[handles.Count];
            var protectionStripped = new bool[handles.Count];

            lock (_gate)
            {
                ObjectDisposedException.ThrowIf(_disposed, this);

                for (var i = 0; i < handles.Count; i++)
                {
                    if (!_entries.TryGetValue(handles[i], out var entry))
                    {
                        // Leases already added for earlier handles are rolled back so that a
                        // single bad handle leaves no counts raised.
                        disposables.Dispose(); // release what was retained so far
                        throw new UnknownArtefactException(handles[i]);
                    }

                    entry.ReaderLeases++;
                    targets[i] = new ExportTarget(entry.SourceFilePath, entry.ExportName);
                    // Each copy is detached, so callers can hold it after the lease without seeing
                    // later registry changes.
                    lineage[i] = entry.Lineage.Copy(); // bundle members travel with the lease
                    protectionStripped[i] = entry.ProtectionStripped;

                    var captured = entry;
                    disposables.Add(new LeaseRelease(this, captured));
                }
            }

            // The lease is built outside the lock. Disposing it releases each entry once, through
            // LeaseRelease.
            return new ExportLease(targets, lineage, protectionStripped, disposables);
        }

        /// <summary>
        /// Origin lineage of an artefact: DMS coordinates (when it descends from a DMS
        /// fetch), the kind, and bundle composition. Unknown handles throw
        /// <see cref="UnknownArtefactException"/>.
        /// </summary>
        public ArtefactLineage GetLineage(ArtefactHandle handle)
        {
            lock (_gate)
            {
                if (!_lineage.TryGetValue(handle, out var lineage))
                {
                    throw new UnknownArtefactException(handle);
                }
                return lineage.Copy();
            }
        }

        /// <summary>
        /// Abandon an artefact: remove it from the registry and delete its temp files once no
        /// lease holds them. An unknown handle is a no-op.
        /// </summary>
        public void Abandon(ArtefactHandle handle)
        {
            var deleteNow = NoTempFiles;
            lock (_gate)
            {
                // Only the entry is removed. The lineage stays, so GetLineage keeps answering for
                // abandoned handles and later derivations can still inherit from them.
                if (!_entries.Remove(handle, out var entry))
                {
                    return;
                }
                entry.IsAbandoned = true;
                // An entry that still has leases is only flagged; the last ReleaseLease sees
                // IsAbandoned and deletes the source along with any superseded files.
                if (entry.ReaderLeases == 0)
                {
                    deleteNow = entry.ReleaseTempFiles();
                }
            }

            DeleteBestEffort(deleteNow);
        }

        /// <summary>
        /// Idempotent: removes every remaining artefact temp file and marks the registry closed.
        /// </summary>
        public void Dispose()
        {
            var deleteNow = new List<TempFile>();
            lock (_gate)
            {
                if (_disposed)
                {
                    return;
                }
                _disposed = true;

                // Entries that are still leased are also deleted here. Any release that comes
                // later finds their Superseded list already empty.
                foreach (var entry in _entries.Values)
                {
                    deleteNow.AddRange(entry.ReleaseTempFiles());
                }
                _entries.Clear();
                _lineage.Clear();
            }

            DeleteBestEffort(deleteNow);
        }

        private IReadOnlyList<TempFile> ReleaseLease(Entry entry)
        {
            lock (_gate)
            {
                // Leases taken before Dispose still decrement here even after the entry has been
                // cleared, since the Entry object is captured by reference. Dispose has already
                // collected its files, so the list returned here never repeats the source.
                entry.ReaderLeases--;
                if (entry.ReaderLeases != 0)
                {
                    return NoTempFiles;
                }
                // The source temp file is deleted only when the entry has also been abandoned,
                // because a live entry still needs it. Superseded files go regardless, since no
                // lease can reach them any more. For example, two leases, a replacement and then
                // both releases: the first release returns nothing, and the second returns only
                // the old file.
                return entry.ReleaseTempFiles(includeSource: entry.IsAbandoned);
            }
        }

        private static void DeleteBestEffort(IReadOnlyList<TempFile> files)
        {
            foreach (var file in files)
            {
                DeleteBestEffort(file);
            }
        }

        private static void DeleteBestEffort(TempFile file)
        {
            try
            {
                file.Delete(true);
            }
            catch (Exception ex)
            {
                // Failures are only logged, so cleanup of the other files keeps going and the
                // caller never sees an exception from a delete.
                Logger.Warn("Failed to delete artefact temp file " + LogSanitizer.LogFilePath(file.FilePath?.ToString()), ex);
            }
        }

        private static readonly IReadOnlyList<TempFile> NoTempFiles = Array.Empty<TempFile>();

        private static DmsFileOriginDto CloneOrigin(DmsFileOriginDto origin) =>
            origin is null ? null : origin with { };

        private sealed class Entry
        {
            public Entry(FilePath sourceFilePath, FileName exportName, TempFile sourceTempFile, ArtefactLineage lineage)
            {
                SourceFilePath = sourceFilePath;
                ExportName = exportName;
                SourceTempFile = sourceTempFile;
                Lineage = lineage;
            }

            public FileName ExportName { get; }
            public ArtefactLineage Lineage { get; }
            public FilePath SourceFilePath { get; set; }
            public TempFile SourceTempFile { get; set; }

            /// <summary>
            /// True when these bytes are a decrypted form of a protected file, either directly
            /// or inherited from the artefact they derive from.
            /// </summary>
            public bool ProtectionStripped { get; set; }
            public string DecryptedAs { get; set; }
            /// <summary>
            /// true = RMS-protected bytes, false = plain content, null = not classified.
            /// </summary>
            public bool? RmsProtected { get; set; }

            public int ReaderLeases { get; set; }
            public bool IsAbandoned { get; set; }
            public List<TempFile> Superseded { get; } = new();

            /// <summary>Collects the temp files this entry still owns for release.</summary>
            public List<TempFile> ReleaseTempFiles(bool includeSource = true)
            {
                var files = new List<TempFile>(Superseded);
                Superseded.Clear();
                if (includeSource)
                {
                    files.Add(SourceTempFile);
                }
                return files;
            }
        }

        /// <summary>Releases one entry's lease once the transfer completes.</summary>
        private sealed class LeaseRelease : IDisposable
        {
            private readonly ArtefactRegistry m_Registry;
            private readonly Entry m_Entry;
            private bool m_Released;

            public LeaseRelease(ArtefactRegistry registry, Entry entry)
            {
                m_Registry = registry;
                m_Entry = entry;
            }

            public void Dispose()
            {
                if (m_Released)
                {
                    return;
                }
                // The flag makes a second Dispose do nothing, so the lease count drops only once
                // per acquired handle.
                m_Released = true;

                DeleteBestEffort(m_Registry.ReleaseLease(m_Entry));
            }
        }
    }
}
