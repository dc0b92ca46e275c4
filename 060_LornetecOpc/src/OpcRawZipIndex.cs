/*
 * Reads ZIP structures straight from an in-memory archive image, working alongside ZipArchiveEntry
 * objects that were already enumerated. Build finds the central directory through the end record
 * (or its Zip64 form), walks its fixed 46-byte records, checks each local header, and maps each
 * entry to its method, CRC, sizes and payload offset. Payload then slices the compressed bytes out
 * of the shared buffer. ReadDeclaredEntryCount and CountCentralDirectoryRecords give the entry
 * count as the end record declares it and as a capped walk finds it.
 */
using System.Buffers.Binary;
using System.IO.Compression;

namespace Lornetec.Opc;

// Indexes the raw central-directory records of a ZIP archive and locates each entry's payload through its local header.
internal sealed class OpcRawZipIndex {
    /// <summary>
    /// Only the first length bytes passed to Build are read; Payload slices this buffer directly,
    /// so it must not change while the index is in use.
    /// </summary>
    readonly byte[] bytes;
    readonly Dictionary<ZipArchiveEntry, RawEntry> entries;

    OpcRawZipIndex(byte[] bytes, Dictionary<ZipArchiveEntry, RawEntry> entries)
        => (this.bytes, this.entries) = (bytes, entries);

    /// <summary>
    /// Fallback for empty, unreadable or mismatched archives; TryGet on it always returns false.
    /// </summary>
    internal static OpcRawZipIndex Empty { get; } = new([], []);

    internal bool TryGet(ZipArchiveEntry entry, out RawEntry raw) => entries.TryGetValue(entry, out raw);

    /// <summary>
    /// PayloadOffset plus CompressedSize was checked against length in ValidateLocalEntry, so the
    /// checked cast and slice stay in range.
    /// </summary>
    internal ReadOnlyMemory<byte> Payload(in RawEntry raw) => bytes.AsMemory(raw.PayloadOffset, checked((int)raw.CompressedSize));

    /// <summary>
    /// Records are paired with entries by position, so entries must enumerate in central-directory
    /// order; one bad record discards the whole index.
    /// </summary>
    internal static OpcRawZipIndex Build(byte[] bytes, int length, IReadOnlyCollection<ZipArchiveEntry> entries) {
        if (entries.Count == 0 || FindCentralDirectoryOffset(bytes, length) is not { } offset) {
            return Empty;
        }

        var map = new Dictionary<ZipArchiveEntry, RawEntry>(entries.Count);
        var position = (long)offset;
        foreach (var entry in entries) {
            if (position + 46 > length || BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan((int)position, 4)) != 0x02014b50) {
                return Empty; // mismatched or truncated
            }

            var recordOffset = (int)position;
            var flags = Ushort(bytes, recordOffset + 8);
            var method = Ushort(bytes, recordOffset + 10);
            var crc = BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(recordOffset + 16, 4));
            var compressedSize = BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(recordOffset + 20, 4));
            var uncompressedSize = BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(recordOffset + 24, 4));
            var nameLength = Ushort(bytes, recordOffset + 28);
            var extraLength = Ushort(bytes, recordOffset + 30);
            var commentLength = Ushort(bytes, recordOffset + 32);
            var localOffset = BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(recordOffset + 42, 4));
            // Advance past the variable-length name, extra and comment fields to the next record.
            position += 46 + nameLength + extraLength + commentLength;

            // An entry that fails local checks is left out of the map but does not stop the walk.
            if (!ValidateLocalEntry(bytes, length, flags, method, localOffset, compressedSize, uncompressedSize, out var payloadOffset)) {
                continue;
            }

            map[entry] = new(method, crc, compressedSize, uncompressedSize, payloadOffset);
        }

        return new(bytes, map);
    }

    // PayloadOffset = localOffset + 30 + nameLen + extraLen, using the local header's own name and extra lengths.
    static bool ValidateLocalEntry(byte[] bytes, int length, ushort flags, ushort method, uint localOffset, uint compressedSize, uint uncompressedSize, out int payloadOffset) {
        payloadOffset = 0;
        // Bit 0 of the flags marks encryption; only methods 0 and 8 are accepted.
        if ((flags & 1) != 0 || method != 0 && method != 8) {
            return false; // encrypted, or neither stored nor deflated
        }

        // Any size or offset of 0xFFFFFFFF means the real value sits in a Zip64 extra field, which
        // is not parsed here.
        if (localOffset == 0xFFFFFFFF || compressedSize == 0xFFFFFFFF || uncompressedSize == 0xFFFFFFFF || method == 0 && compressedSize != uncompressedSize) {
            return false; // Zip64, or stored sizes that disagree
        }

        if (localOffset + 30L > length || BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan((int)localOffset, 4)) != 0x04034b50) {
            return false; // no local header at the declared offset
        }

        // The local header's own lengths are used because they can differ from those in the
        // central record.
        var nameLength = Ushort(bytes, (int)localOffset + 26);
        var extraLength = Ushort(bytes, (int)localOffset + 28);
        var payload = localOffset + 30L + nameLength + extraLength;
        if (payload + compressedSize > length) {
            return false;
        }

        payloadOffset = (int)payload;
        return true;
    }

    // Entry count declared by the end-of-central-directory record, or by the Zip64 record when that count is 0xFFFF.
    internal static long? ReadDeclaredEntryCount(byte[] bytes, int length) {
        // The end record is at least 22 bytes and may be followed by a comment of up to 0xFFFF
        // bytes, so only that window is scanned, backwards from the end; a buffer shorter than 22
        // bytes yields null.
        for (var offset = length - 22; offset >= Math.Max(0, length - 22 - 0xFFFF); --offset) {
            if (BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(offset, 4)) != 0x06054b50) {
                continue;
            }

            long count = Ushort(bytes, offset + 10);
            // The Zip64 locator, when present, is the 20 bytes just before the end record.
            var locatorOffset = offset - 20;
            if (count == 0xFFFF && locatorOffset >= 0 && BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(locatorOffset, 4)) == 0x07064b50) {
                var zip64 = BinaryPrimitives.ReadInt64LittleEndian(bytes.AsSpan(locatorOffset + 8, 8));
                if (zip64 >= 0 && zip64 + 40 <= length && BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan((int)zip64, 4)) == 0x06064b50) {
                    count = BinaryPrimitives.ReadInt64LittleEndian(bytes.AsSpan((int)zip64 + 32, 8));
                }
            }

            return count;
        }

        return null;
    }

    // Counts central-directory records by walking them, stopping once the count exceeds the cap.
    internal static long CountCentralDirectoryRecords(byte[] bytes, int length, long cap) {
        if (FindCentralDirectoryOffset(bytes, length) is not { } offset) {
            return 0;
        }

        long count = 0;
        long position = offset;
        // The loop runs while count is at most cap, so it can return cap + 1; with cap 5 the
        // result is at most 6, which tells callers the cap was exceeded.
        while (count <= cap && position + 46 <= length && BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan((int)position, 4)) == 0x02014b50) {
            ++count;
            var recordOffset = (int)position;
            position += 46 + Ushort(bytes, recordOffset + 28) + Ushort(bytes, recordOffset + 30) + Ushort(bytes, recordOffset + 32);
        }

        return count;
    }

    internal static int? FindCentralDirectoryOffset(byte[] bytes, int length) {
        for (var offset = length - 22; offset >= Math.Max(0, length - 22 - 0xFFFF); --offset) {
            if (BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(offset, 4)) != 0x06054b50) {
                continue;
            }

            long central = BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(offset + 16, 4));
            if (central == 0xFFFFFFFF) {
                var locatorOffset = offset - 20;
                if (locatorOffset < 0 || BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(locatorOffset, 4)) != 0x07064b50) {
                    return null;
                }

                var zip64 = BinaryPrimitives.ReadInt64LittleEndian(bytes.AsSpan(locatorOffset + 8, 8));
                if (zip64 < 0 || zip64 + 56 > length || BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan((int)zip64, 4)) != 0x06064b50) {
                    return null;
                }

                central = BinaryPrimitives.ReadInt64LittleEndian(bytes.AsSpan((int)zip64 + 48, 8));
            }

            // An offset equal to length is allowed, which fits an archive with an empty central
            // directory.
            return central is < 0 || central > length ? null : (int)central;
        }

        return null;
    }

    static ushort Ushort(byte[] bytes, int offset) => BinaryPrimitives.ReadUInt16LittleEndian(bytes.AsSpan(offset, 2));

    internal readonly record struct RawEntry(ushort Method, uint Crc, long CompressedSize, long UncompressedSize, int PayloadOffset);
}
