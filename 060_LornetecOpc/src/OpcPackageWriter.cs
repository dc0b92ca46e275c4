using System.IO.Compression;
using System.Runtime.InteropServices;
using ICSharpCode.SharpZipLib.Zip;

namespace Lornetec.Opc;

// Writes [Content_Types].xml, parts and relationship parts to a ZIP
// stream through SharpZipLib's forward-only ZipOutputStream.
// Unmodified entries are copied raw where the source allows it; edited
// parts are written from their new bytes; a relationship part whose
// source has no effective relationships is dropped at save.
internal static class OpcPackageWriter
{
    static OpcPackageWriter()
    {
        // Fixed timestamp for entries without a source entry;
        // 1980-01-01 is the earliest date ZIP can represent.
        CompressedPasteTimestamp = new DateTimeOffset(year: 1980, month: 1, day: 1, hour: 0, minute: 0, second: 0, TimeSpan.Zero);
        PreservedContentTypes = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "image/png",
            "image/jpeg",
            "image/gif",
            "image/webp",
        };
    }

    private static readonly DateTimeOffset CompressedPasteTimestamp;

    private static readonly HashSet<string> PreservedContentTypes;

    private sealed record OutputItem(string EntryName, OpcPartName? PartName, (OpcRelationshipSource Source, OpcRelationshipSet Set)? Relationships, DateTimeOffset Timestamp);

    internal static void Write(OpcPackage package, Stream emptyDestination)
    {
        guard_destination(emptyDestination);

        var relationshipSets = build_relationship_sets(package);
        var contentTypes = package.State.ContentTypes.WithRelationshipsDefault(package.EffectivePartNames());
        var outputs        // [Content_Types].xml is written separately, ahead of these.
        = new List<OutputItem>();

        // Physical entry names are computed here and travel with each
        // output. A part absent from the source gets its canonical name.
        outputs.AddRange(package.EffectivePartNames().Select(name => new OutputItem(ZipNameFor(package, name), name, null, PartTimestampFor(package, name))));

        // Relationship parts; a relationship set with no effective
        // relationships is dropped at save and reported to the observer.
        foreach (var (relSource, set) in relationshipSets)
        {
            // Dropping happens after dangling relationships were removed, so a set emptied only by
            // dropped targets is also omitted.
            if (set.Relationships.Count == 0)
            {
                package.Observer?.ItemDropped(OpcPackageDropReason.EmptyRelationships, relSource.RelationshipsEntryName);
                continue;
            }

            outputs.Add(new OutputItem(RelationshipsZipNameFor(package, relSource), null, (relSource, set), RelationshipTimestampFor(package, relSource)));
        }

        // The extra one counts [Content_Types].xml, which is written separately from the outputs
        // list.
        if (outputs.Count + 1 > package.Limits.MaxEntries)
        {
            throw new OpcPackageException(OpcPackageError.LimitExceeded, "Output entry count exceeds configured limit");
        }

        package.Observer?.MaterializationStarted();
        var readBytes = new TraversalCounter(package.Limits.MaxTraversalUncompressedBytes);

        var output = new ZipOutputStream(emptyDestination) {
            IsStreamOwner = false,
        };
        try
        {
            write_zip_entry(package, output, "[Content_Types].xml", contentTypes.Serialize(), contentTypes.IsPreserved, sourceEntry: package.PackageBase.ContentTypesEntry, readBytes);
            // Entries after [Content_Types].xml are ordered by physical name, case-insensitively,
            // so output order does not depend on dictionary or enumeration order.
            foreach (var item in outputs.OrderBy(item => item.EntryName, StringComparer.OrdinalIgnoreCase))
            {
                if (item.PartName is OpcPartName name)
                {
                    write_part_entry(package, output, item.EntryName, name, item.Timestamp, readBytes);
                    continue;
                }

                // An item without a part name was always built with relationships, so Value is
                // present.
                var (source, set) = item.Relationships.Value;
                package.PackageBase.RelationshipEntries.TryGetValue(source, out var sourceEntry);
                write_zip_entry(package, output, item.EntryName, set.Serialize(), set.IsPreserved, sourceEntry, readBytes, item.Timestamp);
            }
        }
        catch
        {
            // The destination stays caller-owned: the zip stream does
            // not own it, so disposing here leaves it open.
            try
            {
                output.Dispose();
            }
            catch
            {
                // Failing resource cleanup must not mask the save error.
            }

            // Rethrow keeps the original exception and stack; the destination holds a partial
            // archive without a central directory.
            throw;
        }

        // Disposing the zip stream writes the central directory; the
        // caller's destination remains open.
        output.Dispose();
        package.Observer?.MaterializationCompleted(emptyDestination.Length);
    }

    /// <summary>
    /// Resolving every content type first makes an unresolvable part fail before any output exists.
    /// </summary>
    private static Dictionary<OpcRelationshipSource, OpcRelationshipSet> build_relationship_sets(OpcPackage package)
    {
        // Every part's content type resolves before any byte is written.
        foreach (var name in package.EffectivePartNames())
        {
            package.State.ContentTypes.Resolve(name);
        }

        var relationshipSets
        = new Dictionary<OpcRelationshipSource, OpcRelationshipSet>();
        foreach (var relSource in package.AllRelationshipSources())
        {
            // Relationship sets whose source part no longer exists are
            // skipped; dangling relationships are dropped.
            if (!relSource.IsPackage && !package.PartExists(relSource.PartName!.Value))
            {
                continue;
            }

            var set = package.DropDanglingRelationships(package.GetRelationshipSet(relSource));
            relationshipSets[relSource] = set;
        }

        return relationshipSets;
    }

    private static void guard_destination(Stream destination)
    {
        ArgumentNullException.ThrowIfNull(destination);

        bool ok;
        try
        {
            // Position and Length can throw on a disposed or non-seekable stream, hence the narrow
            // catch below.
            ok = destination is { CanWrite: true, CanSeek: true, Position: 0L, Length: 0L };
        }
        catch (Exception ex) when (ex is NotSupportedException or ObjectDisposedException)
        {
            throw new OpcPackageException(OpcPackageError.OutputPrecondition, "Destination does not meet output preconditions", innerException: ex);
        }

        if (!ok)
        {
            throw new OpcPackageException(OpcPackageError.OutputPrecondition, "Destination must be writable, seekable, empty, and positioned at zero");
        }
    }

    private static string ZipNameFor(OpcPackage package, OpcPartName name)
    {
        // A part the source does not contain gets its canonical zip
        // entry name; a source part keeps its physical name.
        return package.PackageBase.Entries.TryGetValue(name, out var entry)
            ? entry.FullName
            : name.ZipEntryName;
    }

    private static string RelationshipsZipNameFor(OpcPackage package, OpcRelationshipSource relSource)
    {
        if (package.PackageBase.RelationshipEntries.TryGetValue(relSource, out var entry))
        {
            return entry.FullName;
        }

        // A new part relationship entry is named after the part's physical zip name, so it stays
        // beside its part.
        return relSource.IsPackage ? relSource.RelationshipsEntryName : OpcRelationshipSource.EntryNameFor(ZipNameFor(package, relSource.PartName!.Value));
    }

    private static DateTimeOffset PartTimestampFor(OpcPackage package, OpcPartName name)
    {
        // A source part keeps its last-write time; a part absent from
        // the source gets the fixed CompressedPasteTimestamp.
        return package.PackageBase.Entries.TryGetValue(name, out var entry)
            ? entry.LastWriteTime
            : CompressedPasteTimestamp;
    }

    private static DateTimeOffset RelationshipTimestampFor(OpcPackage package, OpcRelationshipSource relSource)
    {
        return package.PackageBase.RelationshipEntries.TryGetValue(relSource, out var entry)
            ? entry.LastWriteTime
            : CompressedPasteTimestamp;
    }

    private static void write_part_entry(OpcPackage package, ZipOutputStream output, string entryName, OpcPartName name, DateTimeOffset timestamp, TraversalCounter readBytes)
    {
        if (package.State.PartMutations.TryGetValue(name, out var mutated))
        {
            // A mutated part is written from its new bytes; preserved
            // content types are stored, everything else is deflated.
            var bytes = mutated ?? throw new OpcPackageException(OpcPackageError.PartNotFound, "Part not found", name.Value);
            // Mutated bytes count against the traversal limit even though no source entry is read.
            readBytes.Add(bytes.Length, name.Value);
            write_zip_entry(output, entryName, bytes, preserve: preserves_content(package, name), timestamp);
            return;
        }

        if (!package.PackageBase.Entries.TryGetValue(name, out var sourceEntry))
        {
            throw new OpcPackageException(OpcPackageError.PartNotFound, "Part not found", name.Value);
        }

        // Copying raw needs the raw index to locate the entry; counting its uncompressed size
        // keeps the limit the same as if it had been inflated.
        if (package.PackageBase.RawIndex.TryGet(sourceEntry, out var raw))
        {
            readBytes.Add(raw.UncompressedSize, name.Value);
            write_raw_entry(output, entryName, raw, package.PackageBase.RawIndex.Payload(raw), timestamp);
            return;
        }

        // An entry the raw index cannot reopen is decompressed and
        // written again; content that barely compressed is stored.
        using var content = new MemoryStream();
        package.PackageBase.CopyPartContentTo(name, content, readBytes);
        // Example: a 1000-byte entry compressed to 985 bytes is at least 980, so it is stored
        // instead of deflated.
        write_zip_entry(output, entryName, content.ToArray(), preserve: is_incompressible(sourceEntry), timestamp);
    }

    private static void write_zip_entry(OpcPackage package, ZipOutputStream output, string entryName, byte[] bytes, bool preserve, ZipArchiveEntry? sourceEntry, TraversalCounter readBytes, DateTimeOffset? timestamp = null)
    {
        // The bytes are already materialized, so they count once
        // against the traversal limit here.
        readBytes.Add(bytes.Length, entryName);
        var writeTimestamp = timestamp ?? sourceEntry?.LastWriteTime ?? CompressedPasteTimestamp;
        // Raw copy is used only when the content is marked preserved and a source entry exists in
        // the raw index; otherwise the serialized bytes are deflated.
        if (preserve && sourceEntry is not null && package.PackageBase.RawIndex.TryGet(sourceEntry, out var raw))
        {
            write_raw_entry(output, entryName, raw, package.PackageBase.RawIndex.Payload(raw), writeTimestamp);
            return;
        }

        // Regenerated or edited content is written compressed.
        write_zip_entry(output, entryName, bytes, preserve: false, writeTimestamp);
    }

    private static bool preserves_content(OpcPackage package, OpcPartName name)
    {
        var contentType = package.State.ContentTypes.Resolve(name);
        var separator = contentType.IndexOf(';');
        // Parameters are stripped, so "image/png; q=1" matches "image/png".
        var semantic = (separator < 0 ? contentType : contentType[..separator]).Trim();

        // Already-compressed image formats are stored rather than deflated.
        return PreservedContentTypes.Contains(semantic);
    }

    private static bool is_incompressible(ZipArchiveEntry entry)
    {
        // Zero-length entries never count as incompressible, avoiding the degenerate 0 >= 0 case.
        return entry.Length > 0L && entry.CompressedLength >= entry.Length * 0.98;
    }

    private static void write_raw_entry(ZipOutputStream output, string entryName, OpcRawZipIndex.RawEntry raw, ReadOnlyMemory<byte> payload, DateTimeOffset timestamp)
    {
        // Method 0 is the ZIP stored method; its payload is the plain content, so its CRC is
        // recomputed and the entry rewritten as stored.
        if (raw.Method == 0)
        {
            write_stored_raw_entry(output, entryName, payload, timestamp);
            return;
        }

        var entry = base_entry(entryName, timestamp);
        entry.CompressionMethod = CompressionMethod.Deflated;
        // Passthrough entries must carry the source's CRC and both sizes, since the stream writes
        // the payload without inspecting it.
        entry.Crc = raw.Crc;
        entry.Size = raw.UncompressedSize;
        entry.CompressedSize = raw.CompressedSize;

        // Deflated source bytes are copied through without recompression.
        output.PutNextPassthroughEntry(entry);
        output.Write(payload.Span);
    }

    private static void write_zip_entry(ZipOutputStream output, string entryName, byte[] bytes, bool preserve, DateTimeOffset timestamp)
    {
        if (preserve)
        {
            write_stored_raw_entry(output, entryName, bytes, timestamp);
            return;
        }

        // Deflate at the Optimal level.
        using var compressedBody = new MemoryStream();
        // The deflate stream must be disposed before ToArray so its final block is flushed;
        // leaveOpen keeps the buffer readable.
        using (var deflate = new System.IO.Compression.DeflateStream(compressedBody, System.IO.Compression.CompressionLevel.Optimal, leaveOpen: true))
        {
            deflate.Write(bytes);
        }

        var compressedBytes = compressedBody.ToArray();
        var crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
        crc.Update(bytes);

        var entry = base_entry(entryName, timestamp);
        entry.CompressionMethod = CompressionMethod.Deflated;
        entry.Crc = crc.Value;
        entry.Size = bytes.Length;
        entry.CompressedSize = compressedBytes.Length;

        // The body is compressed up front and written as a passthrough entry.
        output.PutNextPassthroughEntry(entry);
        output.Write(compressedBytes);
    }

    private static void write_stored_raw_entry(ZipOutputStream output, string entryName, ReadOnlyMemory<byte> content, DateTimeOffset timestamp)
    {
        // Stored entries carry the CRC-32 of their unencoded bytes.
        var crc = new ICSharpCode.SharpZipLib.Checksum.Crc32();
        // Uses the backing array when available to avoid copying; otherwise copies the memory into
        // a new array.
        crc.Update(MemoryMarshal.TryGetArray(content, out var segment)
            ? segment
            : new ArraySegment<byte>(content.ToArray()));

        var entry = base_entry(entryName, timestamp);
        entry.CompressionMethod = CompressionMethod.Stored;
        entry.Crc = crc.Value;
        entry.Size = content.Length;

        // Stored entries go through PutNextEntry and CloseEntry so the stream writes the header
        // and finalizes sizes itself.
        output.PutNextEntry(entry);
        output.Write(content.Span);
        output.CloseEntry();
    }

    private static ZipEntry base_entry(string entryName, DateTimeOffset timestamp)
    {
        // ZipEntry.DateTime is stored in DOS representation; names with
        // non-ASCII characters are flagged as Unicode.
        return new ZipEntry(entryName)
        {
            DateTime = timestamp.DateTime,
            IsUnicodeText = entryName.Any(c => c > 127),
        };
    }
}
