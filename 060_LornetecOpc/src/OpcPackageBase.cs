/*
 * Reads an OPC package's ZIP bytes into memory and indexes its entries so parts can be read under
 * configured size, count and compression-ratio limits. Open buffers the stream and passes it to
 * the private constructor, which checks the raw entry counts, builds the ZipArchive, scans entries
 * and builds the raw index. Callers then run DropEntriesWithoutContentType and
 * DropOrphanRelationshipEntries to prune the maps and raise deferred duplicate errors. Part reads
 * share a lock, a FIFO byte cache and a lease count, and the archive is closed when the last lease
 * is disposed.
 */
namespace Lornetec.Opc;

using System.Buffers;
using System.IO.Compression;

internal sealed class OpcPackageBase : IDisposable
{
    /// <summary>
    /// Serializes cache access, lease counting and archive reads, since one ZipArchive is shared by
    /// every reader.
    /// </summary>
    private readonly Lock @lock = new();
    private readonly MemoryStream? source;
    private readonly ZipArchive? archive;
    /// <summary>
    /// FIFO cache of inflated part bytes; cacheOrder holds insertion order and cachedBytes holds
    /// the summed lengths, and Cache keeps all three in step.
    /// </summary>
    private readonly Dictionary<OpcPartName, byte[]> cache = [];
    private readonly Queue<OpcPartName> cacheOrder = [];
    /// <summary>
    /// Part names seen more than once during the scan; they only become an error if they survive
    /// DropEntriesWithoutContentType.
    /// </summary>
    private readonly HashSet<OpcPartName> duplicates = [];
    /// <summary>
    /// Second and later relationship entries for the same source, kept with their raw names for
    /// DropOrphanRelationshipEntries to judge.
    /// </summary>
    private readonly List<(OpcRelationshipSource Source, string Name)> duplicateRelationshipSources = [];
    private readonly IOpcDiagnosticsObserver? observer;
    /// <summary>
    /// Lease count: it starts at one for the creator, AddLease raises it, and Dispose lowers it and
    /// closes the archive when it reaches zero.
    /// </summary>
    private int isOpen = 1;
    private bool disposed;
    private long cachedBytes;

    /// <summary>
    /// Builds an empty base with no stream or archive; Close tolerates the null fields, so Create
    /// can hand this out directly.
    /// </summary>
    private OpcPackageBase(
        OpcReadLimits limits,
        IOpcDiagnosticsObserver? observer)
    {
        this.Limits = limits;
        this.observer = observer;
        this.Entries = new Dictionary<OpcPartName, ZipArchiveEntry>();
        this.RelationshipEntries = new Dictionary<OpcRelationshipSource, ZipArchiveEntry>();
        this.RawIndex = OpcRawZipIndex.Empty;
    }

    private OpcPackageBase(
        byte[] bytes,
        int length,
        OpcReadLimits limits,
        IOpcDiagnosticsObserver? observer)
        : this(limits, observer)
    {
        this.source = new MemoryStream(bytes, 0, length, writable: false);
        try
        {
            // Both raw-byte entry-count checks run before ZipArchive is constructed over the
            // buffer.
            ValidateEntryCountCeiling(bytes, length, limits.MaxEntries);
            ValidateCentralDirectoryCeiling(bytes, length, limits.MaxEntries);
            this.archive = new ZipArchive(this.source, ZipArchiveMode.Read, leaveOpen: true);
            this.ScanEntries();
            this.RawIndex = OpcRawZipIndex.Build(bytes, length, this.archive.Entries);
        }
        catch (OpcPackageException)
        {
            // Releases the stream and any archive already opened before the failure propagates.
            this.Close();
            throw;
        }
        catch (InvalidDataException exception)
        {
            this.Close();
            throw new OpcPackageException(
                OpcPackageError.InvalidZip,
                "Invalid ZIP package",
                innerException: exception);
        }
    }

    internal OpcReadLimits Limits { get; }

    internal Dictionary<OpcPartName, ZipArchiveEntry> Entries { get; }

    internal Dictionary<OpcRelationshipSource, ZipArchiveEntry> RelationshipEntries { get; }

    internal ZipArchiveEntry? ContentTypesEntry { get; private set; }

    internal OpcRawZipIndex RawIndex { get; }

    internal long CachedContentBytes
    {
        get
        {
            using var scope = this.@lock.EnterScope();
            return this.cachedBytes;
        }
    }

    internal static OpcPackageBase Open(
        Stream source,
        OpcReadLimits limits,
        IOpcDiagnosticsObserver? observer)
    {
        ArgumentNullException.ThrowIfNull(source);
        if (!source.CanRead)
        {
            throw new ArgumentException("Source must be readable", nameof(source));
        }

        // A seekable stream can be rejected before any bytes are read, and its remaining length
        // presizes the buffer; a non-seekable stream is checked only while it is read.
        long? remaining = source.CanSeek
            ? Math.Max(0L, source.Length - source.Position)
            : null;
        if (remaining > limits.MaxPackageBytes)
        {
            throw new OpcPackageException(OpcPackageError.LimitExceeded, "Compressed package exceeds configured limit");
        }

        var buffer = remaining is { } length
            ? new MemoryStream((int)length)
            : new MemoryStream();
        try
        {
            var chunk = new byte[81920];
            long total = 0;
            while (true)
            {
                int read = source.Read(chunk, 0, chunk.Length);
                if (read == 0)
                {
                    break;
                }

                // The running total is checked after each chunk, so reading stops within one
                // 81920-byte chunk of the limit instead of consuming the whole stream.
                total = checked(total + read);
                if (total > limits.MaxPackageBytes)
                {
                    throw new OpcPackageException(OpcPackageError.LimitExceeded, "Compressed package exceeds configured limit");
                }
                buffer.Write(chunk, 0, read);
            }

            // The constructor wraps GetBuffer's array with the written length, so no copy is made;
            // disposing the MemoryStream afterwards leaves that array in use.
            return new OpcPackageBase(buffer.GetBuffer(), (int)buffer.Length, limits, observer);
        }
        finally
        {
            buffer.Dispose();
        }
    }

    internal static OpcPackageBase Create(
        OpcReadLimits limits,
        IOpcDiagnosticsObserver? observer)
        => new(limits, observer);

    /// <summary>
    /// Removes every part whose name the content-types state cannot resolve, together with that
    /// part's relationships entry, then fails if any name recorded as a duplicate is still present.
    /// </summary>
    internal void DropEntriesWithoutContentType(OpcContentTypesState contentTypes)
    {
        foreach (var name in this.Entries.Keys
            .Where(name => !contentTypes.TryResolve(name, out _))
            .ToList())
        {
            this.observer?.ItemDropped(OpcPackageDropReason.UntypedPart, name.Value);
            this.Entries.Remove(name);
            this.RelationshipEntries.Remove(OpcRelationshipSource.ForPart(name));
        }

        // Dropping runs first, so a duplicated name with no content type is dropped quietly
        // instead of raising DuplicatePartName.
        var duplicate = this.duplicates.FirstOrDefault(this.Entries.ContainsKey);
        if (duplicate != default)
        {
            throw new OpcPackageException(
                OpcPackageError.DuplicatePartName,
                "Duplicate OPC part entry",
                duplicate.Value);
        }
    }

    /// <summary>
    /// Removes relationships entries whose owning part is no longer in Entries; package-level
    /// relationships are always kept. The Entries pruning should run first so relationships of
    /// dropped parts count as orphans.
    /// </summary>
    internal void DropOrphanRelationshipEntries()
    {
        foreach (var source in this.RelationshipEntries.Keys
            .Where(source => !source.IsPackage
                && !this.Entries.ContainsKey(source.PartName!.Value))
            .ToList())
        {
            this.observer?.ItemDropped(
                OpcPackageDropReason.OrphanRelationships,
                source.RelationshipsEntryName);
            this.RelationshipEntries.Remove(source);
        }

        // A duplicate relationships entry throws only when its source survived the orphan pass;
        // otherwise it is reported as dropped.
        foreach (var (source, name) in this.duplicateRelationshipSources)
        {
            if (this.RelationshipEntries.ContainsKey(source))
            {
                throw new OpcPackageException(
                    OpcPackageError.DuplicatePartName,
                    "Duplicate relationship entry",
                    OpcPackageException.SafeSubject(name));
            }

            this.observer?.ItemDropped(
                OpcPackageDropReason.OrphanRelationships,
                OpcPackageException.SafeSubject(name));
        }
    }

    /// <summary>
    /// Each successful call must be matched by one Dispose before the archive is closed.
    /// </summary>
    internal void AddLease()
    {
        using var scope = this.@lock.EnterScope();
        ObjectDisposedException.ThrowIf(this.disposed, this);
        this.isOpen++;
    }

    /// <summary>
    /// Returns cached bytes when present, so every caller receives the same array instance;
    /// otherwise it inflates the entry, caches it if it fits, and reports the inflated size.
    /// </summary>
    internal byte[] ReadPart(OpcPartName name, IOpcDiagnosticsObserver? observer)
    {
        using var scope = this.@lock.EnterScope();
        ObjectDisposedException.ThrowIf(this.disposed, this);
        if (this.cache.TryGetValue(name, out byte[]? cached))
        {
            return cached;
        }

        if (!this.Entries.TryGetValue(name, out ZipArchiveEntry? entry))
        {
            throw new OpcPackageException(OpcPackageError.PartNotFound, "Part not found", name.Value);
        }

        byte[] bytes = ReadEntry(entry, this.Limits.MaxEntryUncompressedBytes);
        this.Cache(name, bytes);
        observer?.PartInflated(name, bytes.Length);
        return bytes;
    }

    /// <summary>
    /// Reads a metadata entry under the same limits and lock but never caches it.
    /// </summary>
    internal byte[] ReadMetadata(ZipArchiveEntry entry)
    {
        using var scope = this.@lock.EnterScope();
        ObjectDisposedException.ThrowIf(this.disposed, this);
        return ReadEntry(entry, this.Limits.MaxEntryUncompressedBytes);
    }

    /// <summary>
    /// Streams a part into destination and counts its bytes against the traversal counter. A cache
    /// hit is counted in one Add and written whole; a miss is inflated chunk by chunk and is not
    /// cached.
    /// </summary>
    internal void CopyPartContentTo(
        OpcPartName name,
        Stream destination,
        TraversalCounter counter)
    {
        using var scope = this.@lock.EnterScope();
        ObjectDisposedException.ThrowIf(this.disposed, this);
        if (this.cache.TryGetValue(name, out byte[]? cached))
        {
            counter.Add(cached.Length, name.Value);
            destination.Write(cached);
            return;
        }

        if (!this.Entries.TryGetValue(name, out ZipArchiveEntry? entry))
        {
            throw new OpcPackageException(
                OpcPackageError.PartNotFound,
                "Part not found",
                name.Value);
        }

        using Stream input = OpenEntry(entry);
        CopyBounded(
            input,
            destination,
            entry.Length,
            this.Limits.MaxEntryUncompressedBytes,
            counter,
            name.Value);
    }

    /// <summary>
    /// Calls after the final disposal return immediately, so extra Dispose calls do not drive the
    /// count negative.
    /// </summary>
    public void Dispose()
    {
        using var scope = this.@lock.EnterScope();
        if (this.disposed)
        {
            return;
        }

        this.isOpen--;
        if (this.isOpen != 0)
        {
            return;
        }

        this.disposed = true;
        this.Close();
    }

    private static void ValidateEntryCountCeiling(
        byte[] bytes,
        int length,
        int maximum)
    {
        // A null result means no declared count could be read, and the check is skipped; a
        // negative count is treated like an oversized one.
        if (OpcRawZipIndex.ReadDeclaredEntryCount(bytes, length) is not { } declared)
        {
            return;
        }

        if (declared > maximum || declared < 0)
        {
            throw new OpcPackageException(
                OpcPackageError.LimitExceeded,
                "ZIP entry count exceeds configured limit");
        }
    }

    private static void ValidateCentralDirectoryCeiling(
        byte[] bytes,
        int length,
        int maximum)
    {
        if (OpcRawZipIndex.CountCentralDirectoryRecords(bytes, length, maximum)
            > maximum)
        {
            throw new OpcPackageException(
                OpcPackageError.LimitExceeded,
                "ZIP entry count exceeds configured limit");
        }
    }

    /// <summary>
    /// Enforces per-entry and total declared-size limits while sorting entries into the
    /// content-types entry, relationships entries and parts. Names that fail to parse are reported
    /// and skipped, and duplicates are recorded instead of thrown.
    /// </summary>
    private void ScanEntries()
    {
        ZipArchive archive = this.archive!;
        if (archive.Entries.Count > this.Limits.MaxEntries)
        {
            throw new OpcPackageException(
                OpcPackageError.LimitExceeded,
                "ZIP entry count exceeds configured limit");
        }

        long declaredTotal = 0;
        int contentTypeEntries = 0;
        foreach (var entry in archive.Entries)
        {
            string full = entry.FullName;
            // Directory entries carry no content and are excluded from the size totals.
            if (full.EndsWith('/'))
            {
                continue;
            }

            this.ValidateEntrySize(entry);

            try
            {
                declaredTotal = checked(declaredTotal + entry.Length);
            }
            catch (OverflowException exception)
            {
                throw new OpcPackageException(
                    OpcPackageError.LimitExceeded,
                    "Declared package size overflow",
                    innerException: exception);
            }

            // The total uses the sizes declared in the central directory; CopyBounded later
            // verifies that actual inflated sizes match them.
            if (declaredTotal > this.Limits.MaxTraversalUncompressedBytes)
            {
                throw new OpcPackageException(
                    OpcPackageError.LimitExceeded,
                    "Declared package size exceeds configured limit");
            }

            // Matched case-insensitively; a second match still overwrites ContentTypesEntry but
            // fails the count check after the loop.
            if (full.Equals("[Content_Types].xml", StringComparison.OrdinalIgnoreCase))
            {
                contentTypeEntries++;
                this.ContentTypesEntry = entry;
                continue;
            }

            if (OpcPartName.IsRelationshipsEntry(full))
            {
                if (!OpcRelationshipSource.TryFromRelationshipsEntry(full, out var source))
                {
                    this.observer?.ItemDropped(
                        OpcPackageDropReason.InvalidPartName,
                        OpcPackageException.SafeSubject(full));
                    continue;
                }

                if (!this.RelationshipEntries.TryAdd(source, entry))
                {
                    this.duplicateRelationshipSources.Add((source, full));
                }

                continue;
            }

            // ZIP names have no leading slash, so one is prepended to form the part name.
            if (!OpcPartName.TryParse("/" + full, out var name))
            {
                this.observer?.ItemDropped(
                    OpcPackageDropReason.InvalidPartName,
                    OpcPackageException.SafeSubject(full));
                continue;
            }

            // The parsed name's ZIP form differs from the raw name when parsing normalized it, and
            // the observer is told which raw name was mapped.
            if (!name.ZipEntryName.Equals(full, StringComparison.Ordinal))
            {
                this.observer?.ItemNormalized(
                    name,
                    OpcPackageException.SafeSubject(full));
            }

            if (!this.Entries.TryAdd(name, entry))
            {
                this.duplicates.Add(name);
            }
        }

        if (contentTypeEntries != 1)
        {
            throw new OpcPackageException(
                OpcPackageError.InvalidContentTypes,
                "Package must contain exactly one content-types entry");
        }
    }

    /// <summary>
    /// Zero and negative declared lengths skip the ratio test. Example: Length 10000 with
    /// CompressedLength 100 gives a ratio of 100, rejected when MaxCompressionRatio is below 100; a
    /// positive Length with CompressedLength 0 is always rejected.
    /// </summary>
    private void ValidateEntrySize(ZipArchiveEntry entry)
    {
        if (entry.Length > this.Limits.MaxEntryUncompressedBytes)
        {
            throw new OpcPackageException(
                OpcPackageError.LimitExceeded,
                "Entry exceeds configured uncompressed limit",
                OpcPackageException.SafeSubject(entry.FullName));
        }

        if (entry.Length <= 0)
        {
            return;
        }

        if (entry.CompressedLength == 0 ||
            entry.Length / (double)entry.CompressedLength > this.Limits.MaxCompressionRatio)
        {
            throw new OpcPackageException(
                OpcPackageError.LimitExceeded,
                "Entry exceeds configured compression ratio",
                OpcPackageException.SafeSubject(entry.FullName));
        }
    }

    private static byte[] ReadEntry(ZipArchiveEntry entry, long maximum)
    {
        // The MemoryStream capacity below is an int, so larger declared lengths cannot be
        // buffered.
        if (entry.Length > int.MaxValue)
        {
            throw new OpcPackageException(
                OpcPackageError.LimitExceeded,
                "Entry is too large to buffer",
                OpcPackageException.SafeSubject(entry.FullName));
        }

        using var input = OpenEntry(entry);
        using var output = new MemoryStream((int)entry.Length);
        CopyBounded(input, output, entry.Length, maximum, null, OpcPackageException.SafeSubject(entry.FullName));
        return output.ToArray();
    }

    private static Stream OpenEntry(ZipArchiveEntry entry)
    {
        try
        {
            // Open throws InvalidDataException for entries it cannot decode, reported here as
            // unsupported compression.
            return entry.Open();
        }
        catch (InvalidDataException exception)
        {
            throw new OpcPackageException(
                OpcPackageError.UnsupportedCompression,
                "ZIP entry uses unsupported compression",
                OpcPackageException.SafeSubject(entry.FullName),
                exception);
        }
    }

    /// <summary>
    /// Copies until the source is exhausted, failing as soon as the running total passes maximum
    /// and, at the end, when the total differs from the declared length. Example: declared 1000
    /// with only 900 bytes inflated throws InvalidZip after the loop.
    /// </summary>
    private static void CopyBounded(
        Stream source,
        Stream destination,
        long declaredLength,
        long maximum,
        TraversalCounter? traversal,
        string? subject)
    {
        var buffer = new byte[81920];
        long total = 0;
        while (true)
        {
            int read;
            try
            {
                read = source.Read(buffer, 0, buffer.Length);
            }
            catch (InvalidDataException exception)
            {
                throw new OpcPackageException(
                    OpcPackageError.InvalidZip,
                    "Failed to inflate ZIP entry",
                    subject,
                    exception);
            }

            if (read == 0)
            {
                break;
            }

            total = checked(total + read);
            if (total > maximum)
            {
                throw new OpcPackageException(
                    OpcPackageError.LimitExceeded,
                    "Inflated entry exceeds configured limit",
                    subject);
            }

            // Traversal is counted per chunk before writing, so a counter limit can stop the copy
            // partway through.
            traversal?.Add(read, subject);
            destination.Write(buffer, 0, read);
        }

        if (total != declaredLength)
        {
            throw new OpcPackageException(
                OpcPackageError.InvalidZip,
                "Inflated entry length differs from ZIP directory",
                subject);
        }
    }

    /// <summary>
    /// Parts larger than the smaller of the cache and traversal limits are never cached. Otherwise
    /// the oldest entries are evicted until the new bytes fit: with a limit of 100, 80 bytes cached
    /// and 30 arriving, eviction goes on until at most 70 remain or the queue is empty.
    /// </summary>
    private void Cache(OpcPartName name, byte[] bytes)
    {
        long cacheLimit = Math.Min(
            this.Limits.MaxCachedContentBytes,
            this.Limits.MaxTraversalUncompressedBytes);
        if (bytes.Length > cacheLimit)
        {
            return;
        }

        while (this.cachedBytes + bytes.Length > cacheLimit
            && this.cacheOrder.TryDequeue(out OpcPartName oldest))
        {
            if (this.cache.Remove(oldest, out byte[]? old))
            {
                this.cachedBytes -= old.Length;
            }
        }

        this.cache[name] = bytes;
        this.cacheOrder.Enqueue(name);
        this.cachedBytes += bytes.Length;
    }

    /// <summary>
    /// Clears the cache before disposing, so no cached arrays are kept after the archive is closed.
    /// </summary>
    private void Close()
    {
        this.cache.Clear();
        this.cacheOrder.Clear();
        this.cachedBytes = 0;
        this.archive?.Dispose();
        this.source?.Dispose();
    }
}
