using System;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Wmf;

/// <summary>The 22-byte "Aldus placeable" preamble that may precede a WMF.</summary>
internal readonly record struct WmfPlaceableHeader(
    short Left,
    short Top,
    short Right,
    short Bottom,
    ushort Inch,
    ushort Checksum,
    ushort ComputedChecksum)
{
    /// <summary>Little-endian magic value identifying a placeable preamble.</summary>
    public const uint Key = 0x9AC6CDD7;

    /// <summary>Size of the placeable header in bytes.</summary>
    public const int Size = 22;

    /// <summary>Returns whether the data begins with the placeable magic.</summary>
    public static bool Sniff(ReadOnlySpan<byte> data) => data.Length >= 4 && Le.U32(data, 0) == Key;

    /// <summary>
    /// Parses a placeable header from the start of the data.
    /// </summary>
    public static bool TryParse(ReadOnlySpan<byte> data, out WmfPlaceableHeader header)
    {
        header = default;
        // Both checks come first so every later read, the highest at offset 20, stays inside the
        // 22-byte span; on failure the caller gets the default header.
        if (data.Length < Size || Le.U32(data, 0) != Key)
        {
            return false;
        }
        // The checksum is the XOR of the first ten little-endian words, bytes 0 to 19, so it
        // covers the magic but not the stored checksum at offset 20.
        ushort checksum = 0;
        for (var i = 0; i < 20; i += 2)
        {
            checksum ^= Le.U16(data, i);
        }
        // Offsets 4 and 16 are not read into any field.
        header = new WmfPlaceableHeader(
            Le.I16(data, 6),
            Le.I16(data, 8),
            Le.I16(data, 10),
            Le.I16(data, 12),
            Le.U16(data, 14),
            Le.U16(data, 20),
            checksum);
        return true;
    }

    /// <summary>Returns whether the stored checksum matches the computed one.</summary>
    public bool ChecksumValid => Checksum == ComputedChecksum;
}
