/*
 * Reads kern table bytes into a frozen map from glyph pair to signed adjustment, which the indexer
 * then queries. Parse returns the shared Empty instance when the header is shorter than 4 bytes or
 * its version is not zero.
 */
using System.Buffers.Binary;
using System.Collections.Frozen;
using System.Runtime.CompilerServices;

namespace Lornetec.Docx.Layout.Text;

/// <summary>
/// Parses the OpenType <c>kern</c> table: <c>version:UInt16 (0) · nTables:UInt16</c>,
/// then per subtable <c>version:UInt16 · length:UInt16 · coverage:UInt16</c>; a format-0
/// subtable continues with <c>nPairs · searchRange · entrySelector · rangeShift</c> and its
/// pairs, each <c>left:UInt16 · right:UInt16 · value:Int16</c>.
/// Only horizontal-format, simple-pair subtables are consumed; other
/// coverages and formats are ignored.
/// </summary>
internal sealed class LegacyKernTable
{
    public const uint Tag = 1801810542; // 'kern'

    /// <summary>
    /// Shared result for unreadable or unsupported data; every lookup on it returns 0.
    /// </summary>
    public static readonly LegacyKernTable Empty = new(FrozenDictionary<uint, short>.Empty);

    readonly FrozenDictionary<uint, short> _pairs;

    [MethodImpl(MethodImplOptions.NoInlining)]
    LegacyKernTable(FrozenDictionary<uint, short> pairs) => _pairs = pairs;

    public int Count
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => _pairs.Count;
    }

    public short this[ushort left, ushort right]
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get => _pairs.GetValueOrDefault((uint)left << 16 | right, (short)0);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static LegacyKernTable Parse(ReadOnlySpan<byte> data)
    {
        if (data.Length < 4 || BinaryPrimitives.ReadUInt16BigEndian(data) != 0)
            return Empty;
        var tableCount = BinaryPrimitives.ReadUInt16BigEndian(data[2..]);
        var pairs = new List<KeyValuePair<uint, short>>();
        var offset = 4;
        // The loop also stops when fewer than 6 bytes remain for the next subtable header.
        for (var table = 0; table < tableCount && offset + 6 <= data.Length; table++)
        {
            int size = BinaryPrimitives.ReadUInt16BigEndian(data[(offset + 2)..]);
            var coverage = BinaryPrimitives.ReadUInt16BigEndian(data[(offset + 4)..]);
            // coverage >> 8 == 0 selects format 0. The pair count is read only if the whole
            // 14-byte subtable header fits in the data.
            if (coverage >> 8 == 0 && offset + 14 <= data.Length)
            {
                var pairCount = BinaryPrimitives.ReadUInt16BigEndian(data[(offset + 6)..]);
                // The stored 16-bit length can be smaller than the pairs it covers, so it is
                // raised to the header plus 6 bytes per pair. Example: 11000 pairs need 14 + 66000
                // = 66014 bytes, which is more than a UInt16 can hold.
                size = Math.Max(size, 14 + pairCount * 6);
                // Low bits 001 mean horizontal is set and both minimum and cross-stream are clear.
                // Other subtables are still skipped by size.
                if ((coverage & 0x07) == 0x01)
                    for (int pair = 0, at = offset + 14; pair < pairCount && at + 6 <= data.Length; pair++, at += 6)
                        pairs.Add(new(
                            (uint)BinaryPrimitives.ReadUInt16BigEndian(data[at..]) << 16 | BinaryPrimitives.ReadUInt16BigEndian(data[(at + 2)..]),
                            BinaryPrimitives.ReadInt16BigEndian(data[(at + 4)..])));
            }
            // A length under 6 could not move past the header, so parsing stops instead of
            // rereading the same offset.
            if (size < 6)
                break;
            offset += size;
        }
        // Zero adjustments are dropped before DistinctBy, which keeps the first remaining value
        // per pair. An earlier zero entry therefore never hides a later nonzero one.
        return new(pairs.Where(static pair => pair.Value != 0).DistinctBy(static pair => pair.Key).ToFrozenDictionary());
    }
}
