using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Emf;

/// <summary>A record, seen without being spelled out.</summary>
/// <remarks>
/// A view over the record's own bytes, valid only while the data it came
/// from is. Every EMF record opens the same way — a type and a size, each
/// four bytes little-endian, the size covering the whole record — so a walk
/// needs nothing else about the format.
/// </remarks>
internal readonly ref struct EmfRecord {
    /// <param name="type">Which record this is.</param>
    /// <param name="offset">Where the record starts within the data it was read from.</param>
    /// <param name="bytes">The record's bytes, type and size included.</param>
    public EmfRecord(uint type, int offset, ReadOnlySpan<byte> bytes) {
        // The span is kept as given. It is the caller's slice, not a copy, so it lives only as
        // long as the data it was read from.
        Type = type; Offset = offset; Bytes = bytes;
    }

    /// <summary>The record's type. Matches <see cref="EmfRecordType"/>.</summary>
    public uint Type { get; }
    /// <summary>Where the record starts within the data it was read from.</summary>
    public int Offset { get; }
    /// <summary>The record's bytes, type and size included.</summary>
    public ReadOnlySpan<byte> Bytes { get; }
    /// <summary>How many bytes the record occupies.</summary>
    public int Size => Bytes.Length;

    /// <summary>The record's type as the spec names it, to the extent this library does.</summary>
    public EmfRecordType Kind => (EmfRecordType)Type;
}

/// <summary>
/// Walks an EMF's records, producing each with its type, offset and size.
/// </summary>
/// <remarks>
/// It does not decide what a record means: that stays with the code that
/// knows the format.
///
/// The walk stops for a reason a caller can act on rather than throwing.
/// A record whose size is below the eight-byte minimum would loop forever
/// if trusted, so it ends the walk instead of being skipped. Reaching the
/// record limit is reported, because silently producing a partial result
/// would look like a drawing that simply ended early.
/// </remarks>
/// <param name="maxRecords">Stop after this many records. The records it read were sound.</param>
internal ref struct EmfRecordReader(ReadOnlySpan<byte> data, int maxRecords) {
    private readonly ReadOnlySpan<byte> data = data;

    /// <summary>Why the last walk stopped.</summary>
    public WalkStop Stop { get; private set; }

    /// <summary>How far the walk has read.</summary>
    public int Position { get; private set; }
    /// <summary>How many records the walk has read.</summary>
    public int Count { get; private set; }

    /// <summary>Reads the next record, or returns false when the walk has stopped.</summary>
    public bool TryRead(out EmfRecord record) {
        record = default;
        // Once a stop is set, it sticks. Every later call returns false without touching Position
        // or Count.
        if (Stop != WalkStop.None) return false;

        var left = data.Length - Position;
        if (left == 0) { Stop = WalkStop.EndOfData; return false; }
        // Between one and seven trailing bytes can't even hold a type and a size. That is told
        // apart from a clean end of data.
        if (left < 2 * sizeof(uint)) { Stop = WalkStop.TruncatedHeader; return false; }

        var type = Le.U32(data, Position);
        var size = Le.U32(data, Position + sizeof(uint));

        // A size under eight would advance Position by less than a record's own opening, or by
        // nothing at all, and the walk could repeat forever.
        if (size < 2 * sizeof(uint)) { Stop = WalkStop.RecordTooSmall; return false; }
        // size is a uint here, so a value above int.MaxValue compares as large and is refused
        // before the int cast below.
        if (size > left) { Stop = WalkStop.RecordOverrun; return false; }
        // The limit is checked only after the record is known to be sound. Reaching it therefore
        // means there really is another record to read, not that the data ended.
        if (Count >= maxRecords) { Stop = WalkStop.TooManyRecords; return false; }

        record = new EmfRecord(type, Position, data.Slice(Position, (int)size));
        Position += (int)size;
        Count++;

        // The EOF record is still returned to the caller. Only the calls after it stop, and any
        // bytes following it are never read.
        if (type == (uint)EmfRecordType.EndOfFile) Stop = WalkStop.EndOfFile;
        return true;
    }
}
