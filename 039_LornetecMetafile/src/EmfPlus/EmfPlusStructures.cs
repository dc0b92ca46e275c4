/*
 * Typed views over EMF+ record payloads. Each struct pairs a static Validate that checks a data
 * span's length and counts with accessors that read fields at fixed little-endian offsets. Most
 * accessors rely on the bounds Validate established, so a view should be built only over data that
 * passed the matching Validate, with the same flags where Validate takes them. The record's 16-bit
 * flags carry per-record values, such as an object, image or font id in the low byte, and mode
 * bits in the high byte.
 */
using System;
using System.Runtime.InteropServices;

using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.EmfPlus;

/// <summary>EMF+ Header record (0x4001) payload: version, flags, logical DPI. Flags bit 0 marks Dual mode.</summary>
internal readonly ref struct EmfPlusHeaderRecord
{
    private readonly ushort _flags;
    private readonly ReadOnlySpan<byte> _data;

    public EmfPlusHeaderRecord(ReadOnlySpan<byte> data, ushort flags) { _flags = flags; _data = data; }

    /// <summary>
    /// Sixteen bytes cover the four UINT32 fields read below.
    /// </summary>
    public static string? Validate(ReadOnlySpan<byte> data) => data.Length >= 16 ? null : "record-too-short";

    /// <summary>
    /// Dual mode comes from the record flags, not from the flags field inside the payload.
    /// </summary>
    public bool IsDual => (_flags & 1) != 0;
    public uint Version => Le.U32(_data, 0);
    public uint EmfPlusFlagsField => Le.U32(_data, 4);
    public uint LogicalDpiX => Le.U32(_data, 8);
    public uint LogicalDpiY => Le.U32(_data, 12);
}

/// <summary>EMF+ Object record (0x4008) payload: flags carry id/type and, when set, continuation.</summary>
internal readonly ref struct EmfPlusObjectRecord
{
    private readonly ushort _flags;
    private readonly ReadOnlySpan<byte> _data;

    public EmfPlusObjectRecord(ReadOnlySpan<byte> data, ushort flags) { _flags = flags; _data = data; }

    public static string? Validate(ReadOnlySpan<byte> data, ushort flags, MetafileLimits limits)
    {
        int typeByte = (flags >> 8) & 0x7F;                 // 0x80 is the continuation bit; 0x00 is invalid
        // Only type values 1 through 9 are accepted.
        if (typeByte < 1 || typeByte > 9) return "object-type";
        if ((flags & 0x8000) == 0) return null;             // whole object present in this record
        if (data.Length < 4) return "record-too-short";     // continued chunk without the UINT32 total-size field
        // The declared total is compared as unsigned, so any value above the configured cap is
        // rejected.
        return Le.U32(data, 0) <= (uint)limits.MaxContinuedObjectBytes ? null : "continued-object-too-large";
    }

    public byte ObjectId => (byte)_flags;
    public EmfPlusObjectType ObjectType => (EmfPlusObjectType)(byte)((_flags >> 8) & 0x7F);
    public bool IsContinued => (_flags & 0x8000) != 0;
    /// <summary>
    /// For a continued chunk the total comes from its 4-byte prefix. Otherwise the whole object is
    /// this data, so its length is the total.
    /// </summary>
    public uint TotalObjectSize => IsContinued ? Le.U32(_data, 0) : (uint)_data.Length;
    /// <summary>
    /// A continued chunk's content starts after the 4-byte total-size prefix.
    /// </summary>
    public ReadOnlySpan<byte> Chunk => IsContinued ? _data.Slice(4) : _data;
}

/// <summary>EMF+ Image object payload shape.</summary>
internal readonly ref struct EmfPlusImage
{
    private readonly ReadOnlySpan<byte> _obj;
    public EmfPlusImage(ReadOnlySpan<byte> obj) => _obj = obj;
    /// <summary>
    /// Eight bytes make the image type at offset 4 readable. The two accessors below check their
    /// own longer offsets.
    /// </summary>
    public static string? Validate(ReadOnlySpan<byte> obj) => obj.Length >= 8 ? null : "record-too-short";
    public uint ImageType => Le.U32(_obj, 4);
    /// <summary>
    /// Returns -1 unless the image type is 1 and at least 28 bytes exist to read offset 24.
    /// </summary>
    public int BitmapDataType => ImageType == 1 && _obj.Length >= 28 ? (int)Le.U32(_obj, 24) : -1;
    public int MetafileType => ImageType == 2 && _obj.Length >= 12 ? (int)Le.U32(_obj, 8) : -1;
}

/// <summary>EMF+ DrawImage (0x401A) payload: image id, source attributes, source/destination geometry.</summary>
internal readonly ref struct EmfPlusDrawImageRecord
{
    private readonly ushort _flags;
    private readonly ReadOnlySpan<byte> _data;

    public EmfPlusDrawImageRecord(ReadOnlySpan<byte> data, ushort flags) { _flags = flags; _data = data; }

    public static string? Validate(ReadOnlySpan<byte> data, ushort flags)
    {
        int destLength = (flags & 0x4000) != 0 ? 8 : 16; // compressed destination is INT16; otherwise FLOAT
        // The fixed prefix is 24 bytes before the destination, so the minimum is 32 bytes
        // compressed or 40 bytes uncompressed.
        return data.Length >= 24 + destLength ? null : "record-too-short";
    }

    public byte ImageId => (byte)_flags;
    public uint ImageAttributesId => Le.U32(_data, 0);
    public int SrcUnit => Le.I32(_data, 4);
    public ReadOnlySpan<float> SrcRect => MemoryMarshal.Cast<byte, float>(_data.Slice(8, 16));
    public bool IsCompressed => (_flags & 0x4000) != 0;
    /// <summary>Destination rectangle.</summary>
    public (float X, float Y, float Width, float Height) DestRect => IsCompressed
        ? ((float)Le.I16(_data, 24), (float)Le.I16(_data, 26), (float)Le.I16(_data, 28), (float)Le.I16(_data, 30))
        : (Le.F32(_data, 24), Le.F32(_data, 28), Le.F32(_data, 32), Le.F32(_data, 36));
}

/// <summary>EMF+ DrawDriverString (0x401F) payload: font and brush ids, flags, glyph indices, positions, optional matrix.</summary>
internal readonly ref struct EmfPlusDrawDriverStringRecord
{
    private readonly ushort _flags;
    private readonly ReadOnlySpan<byte> _data;

    public EmfPlusDrawDriverStringRecord(ReadOnlySpan<byte> data, ushort flags) { _flags = flags; _data = data; }

    public static string? Validate(ReadOnlySpan<byte> data, MetafileLimits limits)
    {
        if (data.Length < 16) return "record-too-short";
        uint count = Le.U32(data, 12);
        if (count > limits.MaxTextChars) return "count-exceeds-limit";
        // Each glyph costs 10 bytes (a 2-byte index plus an 8-byte position). A nonzero matrix
        // field adds 24. For example, 5 glyphs with a matrix expect 50 + 24 = 74 bytes after the
        // 16-byte prefix.
        long expect = (long)count * 10 + (Le.U32(data, 8) != 0 ? 24 : 0);
        return Le.InRange(16, expect, data.Length) ? null : "count-exceeds-record";
    }

    public byte FontId => (byte)_flags;
    public uint Brush => Le.U32(_data, 0);
    /// <summary>
    /// The top flag bit tells whether Brush holds a color value rather than a brush id.
    /// </summary>
    public bool BrushIsColor => (_flags & 0x8000) != 0;
    public ReadOnlySpan<byte> Data => _data;
    public uint Options => Le.U32(_data, 4);
    public bool HasMatrix => Le.U32(_data, 8) != 0;
    public int GlyphCount => (int)Le.U32(_data, 12);
    public ReadOnlySpan<ushort> Glyphs => MemoryMarshal.Cast<byte, ushort>(_data.Slice(16, GlyphCount * 2));
    /// <summary>
    /// Positions follow directly after the glyph indices, at 16 + count * 2, with 8 bytes per
    /// glyph.
    /// </summary>
    public ReadOnlySpan<float> Positions => MemoryMarshal.Cast<byte, float>(_data.Slice(16 + GlyphCount * 2, GlyphCount * 8));
}

/// <summary>EMF+ DrawString (0x401C) payload: font and brush ids, format id, layout rectangle, UTF-16 text.</summary>
internal readonly ref struct EmfPlusDrawStringRecord
{
    private readonly ushort _flags;
    private readonly ReadOnlySpan<byte> _data;

    public EmfPlusDrawStringRecord(ReadOnlySpan<byte> data, ushort flags) { _flags = flags; _data = data; }

    public static string? Validate(ReadOnlySpan<byte> data, MetafileLimits limits)
    {
        if (data.Length < 28) return "record-too-short";
        uint count = Le.U32(data, 8);
        if (count > limits.MaxTextChars) return "count-exceeds-limit";
        // The count is in UTF-16 code units, so 10 characters need 20 bytes starting at offset 28.
        return Le.InRange(28, (long)count * 2, data.Length) ? null : "text-out-of-range";
    }

    public byte FontId => (byte)_flags;
    public uint Brush => Le.U32(_data, 0);
    public uint FormatId => Le.U32(_data, 4);
    public ReadOnlySpan<float> LayoutRect => MemoryMarshal.Cast<byte, float>(_data.Slice(12, 16));
    /// <summary>
    /// The length is read again from offset 8 rather than cached, so it matches what Validate
    /// checked.
    /// </summary>
    public ReadOnlySpan<char> Text => MemoryMarshal.Cast<byte, char>(_data.Slice(28, (int)Le.U32(_data, 8) * 2));
}
