/*
 * Splits an EMF+ payload into records and checks each record's data. EmfPlusRecordReader reads a
 * 12-byte header (type, flags, total size, data size) at its cursor, rejects a bad size, and
 * yields an EmfPlusRecord whose Bytes cover the whole record and whose Data covers only dataSize
 * bytes after the header. After the reader sets a stop reason, every later call returns false.
 * EmfPlusRecordTypes turns the 0x4001..0x403A range into enum names. EmfPlusRecordValidator checks
 * a known type's data span against a fixed minimum length or a count-times-element-size list.
 */
using System;
using System.Runtime.InteropServices;

using Lornetec.Metafile.Emf;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.EmfPlus;

/// <summary>A bounds-checked view of one EMF+ record.</summary>
internal readonly ref struct EmfPlusRecord
{
    /// <summary>
    /// The header holds a UINT16 type, UINT16 flags, UINT32 size and UINT32 data size, read at
    /// offsets 0, 2, 4 and 8.
    /// </summary>
    public const int HeaderSize = 12;

    private readonly ushort _type;
    private readonly ushort _flags;
    /// <summary>
    /// This is an absolute position: the reader's base offset plus the record's position inside the
    /// payload.
    /// </summary>
    private readonly int _offset;
    private readonly ReadOnlySpan<byte> _bytes;
    private readonly ReadOnlySpan<byte> _data;

    public EmfPlusRecord(ushort type, ushort flags, int offset, ReadOnlySpan<byte> bytes, int dataSize)
    {
        _type = type; _flags = flags; _offset = offset; _bytes = bytes;
        // The slice trusts the caller to keep HeaderSize + dataSize within bytes. TryRead
        // guarantees this through its size checks.
        _data = bytes.Slice(HeaderSize, dataSize);
    }

    public ushort Type => _type;
    public ushort Flags => _flags;
    public int Offset => _offset;
    public ReadOnlySpan<byte> Bytes => _bytes;
    public ReadOnlySpan<byte> Data => _data;
    public EmfPlusRecordType Kind => (EmfPlusRecordType)_type;
}

/// <summary>
/// Walks EMF+ records within an EMF+ payload. Unknown record types are not separated from known ones.
/// </summary>
internal ref struct EmfPlusRecordReader
{
    private readonly ReadOnlySpan<byte> _buf;
    private readonly int _baseOffset;
    private int _pos;
    /// <summary>
    /// Once this is set to anything other than None, the reader is finished and TryRead returns
    /// false without reading.
    /// </summary>
    private WalkStop _stop = WalkStop.None;
    /// <summary>
    /// Set only at end of data, to the count of leftover bytes too few to form a header.
    /// </summary>
    private int _trailingBytes;

    public EmfPlusRecordReader(ReadOnlySpan<byte> payload, int baseOffset) { _buf = payload; _baseOffset = baseOffset; }
    public WalkStop Stop { readonly get => _stop; private set => _stop = value; }
    public int TrailingBytes { readonly get => _trailingBytes; private set => _trailingBytes = value; }
    /// <summary>
    /// Reports the absolute offset of the next record, not its offset within the payload.
    /// </summary>
    public readonly int Position => _baseOffset + _pos;

    public bool TryRead(out EmfPlusRecord record)
    {
        // The out record is defaulted first so every false return leaves it empty.
        record = default;
        if (_stop != WalkStop.None) return false;
        int remaining = _buf.Length - _pos;
        // Fewer than 12 bytes left is a normal end, not an error. For example, 5 leftover bytes
        // give EndOfData with TrailingBytes 5, and 0 left gives TrailingBytes 0.
        if (remaining < EmfPlusRecord.HeaderSize) { TrailingBytes = remaining; Stop = WalkStop.EndOfData; return false; }

        ushort type = Le.U16(_buf, _pos);
        ushort flags = Le.U16(_buf, _pos + 2);
        uint size = Le.U32(_buf, _pos + 4);
        uint dataSize = Le.U32(_buf, _pos + 8);
        // A size below the header length is rejected first. This also keeps the subtraction in the
        // data-size check below from wrapping.
        if (size < EmfPlusRecord.HeaderSize) { Stop = WalkStop.RecordTooSmall; return false; }
        // The comparison is widened to long so a size above int.MaxValue is caught here. After
        // this check, the later int casts of size cannot overflow.
        if ((long)size > remaining) { Stop = WalkStop.RecordOverrun; return false; }
        // dataSize may be less than size - 12. Any slack bytes stay in Bytes but are excluded from
        // Data.
        if (dataSize > size - EmfPlusRecord.HeaderSize) { Stop = WalkStop.DataSizeOverrun; return false; }

        record = new EmfPlusRecord(type, flags, _baseOffset + _pos, _buf.Slice(_pos, (int)size), (int)dataSize);
        // The cursor moves by the full size, not by HeaderSize + dataSize, so slack bytes are
        // skipped.
        _pos += (int)size;
        return true;
    }
}

/// <summary>Known EMF+ record type range and record type names.</summary>
internal static class EmfPlusRecordTypes
{
    public const ushort Min = 0x4001;
    public const ushort Max = 0x403A;
    public const ushort Object = (ushort)EmfPlusRecordType.Object;

    // In order of EmfPlusRecordType values 0x4001..0x403A.
    private static readonly string[] Names = ComputeNames();

    /// <summary>
    /// Builds one entry per value in the range. A value with no enum member gets its number as
    /// text, through Enum.ToString.
    /// </summary>
    private static string[] ComputeNames()
    {
        var names = new string[Max - Min + 1];
        for (ushort t = Min; t <= Max; t++) names[t - Min] = ((EmfPlusRecordType)t).ToString();
        return names;
    }

    public static bool IsKnown(ushort type) => type >= Min && type <= Max;
    /// <summary>
    /// A value outside the range gets a synthetic name, e.g. 0x5000 becomes "EmfPlus_0x5000".
    /// </summary>
    public static string Name(ushort type) => IsKnown(type) ? Names[type - Min] : $"EmfPlus_0x{type:X4}";
}

/// <summary>
/// Validation of EMF+ record payloads (after the 12-byte header): adequate length and internal consistency. Unknown record types
/// validate null.
/// </summary>
internal static class EmfPlusRecordValidator
{
    public static string? Validate(ushort type, ushort flags, ReadOnlySpan<byte> d, MetafileLimits limits)
    {
        if (!EmfPlusRecordTypes.IsKnown(type)) return null;
        // Both flag tests are read for every known type, but only the geometry cases below use
        // them.
        var compressed = (flags & 0x4000) != 0;      // compressed (INT16) coordinates
        var coordB = (flags & 0x0800) != 0;          // relative point coordinates
        int point = compressed ? 8 : 16;             // size of one rectangle
        switch ((EmfPlusRecordType)type)
        {
            case EmfPlusRecordType.Header: return EmfPlusHeaderRecord.Validate(d);
            case EmfPlusRecordType.Object: return EmfPlusObjectRecord.Validate(d, flags, limits);
            case EmfPlusRecordType.DrawImage: return EmfPlusDrawImageRecord.Validate(d, flags);
            case EmfPlusRecordType.DrawDriverString: return EmfPlusDrawDriverStringRecord.Validate(d, limits);
            case EmfPlusRecordType.DrawString: return EmfPlusDrawStringRecord.Validate(d, limits);

            case EmfPlusRecordType.Clear: case EmfPlusRecordType.FillRegion: case EmfPlusRecordType.FillPath:
            case EmfPlusRecordType.DrawPath: case EmfPlusRecordType.Save: case EmfPlusRecordType.Restore:
            case EmfPlusRecordType.BeginContainerNoParams: case EmfPlusRecordType.EndContainer:
            case EmfPlusRecordType.RotateWorldTransform: case EmfPlusRecordType.SetPageTransform:
                return Need(d, 4);
            case EmfPlusRecordType.StrokeFillPath: return null;

            case EmfPlusRecordType.SetRenderingOrigin: case EmfPlusRecordType.TranslateWorldTransform:
            case EmfPlusRecordType.ScaleWorldTransform: case EmfPlusRecordType.OffsetClip:
                return Need(d, 8);
            case EmfPlusRecordType.SetClipRect: return Need(d, 16);
            case EmfPlusRecordType.SetWorldTransform: case EmfPlusRecordType.MultiplyWorldTransform: return Need(d, 24);
            case EmfPlusRecordType.BeginContainer: return Need(d, 36);

            // Each geometry case adds the rectangle size to its fixed prefix. FillEllipse needs 4
            // + 16 = 20 bytes uncompressed, or 4 + 8 = 12 compressed.
            case EmfPlusRecordType.FillEllipse: return Need(d, 4 + point);
            case EmfPlusRecordType.DrawEllipse: return Need(d, point);
            case EmfPlusRecordType.FillPie: return Need(d, 12 + point);
            case EmfPlusRecordType.DrawPie: case EmfPlusRecordType.DrawArc: return Need(d, 8 + point);
            // FillRects has its count at offset 4 and rectangles from offset 8. DrawRects has its
            // count at 0 and rectangles from 4. Both use the rectangle size from the compression
            // flag.
            case EmfPlusRecordType.FillRects: return CheckList(d, 4, 8, point, limits);
            case EmfPlusRecordType.DrawRects: return CheckList(d, 0, 4, point, limits);
            // Each point list reads its count at the given offset and its points right after it.
            // DrawCurve, for example, reads the count at 12 and points from 16.
            case EmfPlusRecordType.FillPolygon: return CheckPointList(d, 4, compressed, coordB, limits);
            case EmfPlusRecordType.DrawLines: case EmfPlusRecordType.DrawBeziers: return CheckPointList(d, 0, compressed, coordB, limits);
            case EmfPlusRecordType.FillClosedCurve: return CheckPointList(d, 8, compressed, coordB, limits);
            case EmfPlusRecordType.DrawClosedCurve: return CheckPointList(d, 4, compressed, coordB, limits);
            case EmfPlusRecordType.DrawCurve: return CheckPointList(d, 12, compressed, coordB, limits);
            case EmfPlusRecordType.DrawImagePoints: return CheckPointList(d, 24, compressed, coordB, limits);
            case EmfPlusRecordType.SerializableObject:
                // Needs a 20-byte prefix. The UINT32 at offset 16 is a byte length checked against
                // the data that starts at offset 20.
                return d.Length < 20 ? "record-too-short"
                    : Le.InRange(20, Le.U32(d, 16), d.Length) ? null : "count-exceeds-record";
        }
        // Known types without a case are accepted with no check.
        return null;
    }

    private static string? Need(ReadOnlySpan<byte> d, int n) => d.Length >= n ? null : "record-too-short";

    /// <summary>Fixed-size element list: a UINT32 count at <paramref name="off"/>, then count elements of <paramref name="elem"/> bytes from <paramref name="body"/>.</summary>
    private static string? CheckList(ReadOnlySpan<byte> d, int off, int body, int elem, MetafileLimits limits)
    {
        // Every caller has off + 4 <= body, so passing this length check also keeps the count read
        // in bounds.
        if (d.Length < body) return "record-too-short";
        uint count = Le.U32(d, off);
        // The limit is checked before the product is formed. The product is widened to long so
        // count * elem cannot wrap.
        if (count > limits.MaxPolyPoints) return "count-exceeds-limit";
        return Le.InRange(body, (long)count * elem, d.Length) ? null : "count-exceeds-record";
    }

    private static string? CheckPointList(ReadOnlySpan<byte> d, int off, bool compressed, bool coordB, MetafileLimits limits)
        => CheckList(d, off, off + 4, coordB ? 2 : compressed ? 4 : 8, limits);
}
