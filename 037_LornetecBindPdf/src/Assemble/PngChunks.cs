using System.Buffers.Binary;

namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Removes the PNG chunks that do not affect how pixels render, such as text and metadata
/// chunks. Kept chunks are copied verbatim, so their checksums are untouched and pixels are
/// byte-identical.
/// </summary>
internal static class PngChunks
{
    // Critical chunks, plus the ancillary chunks that can affect how pixels render. Every other
    // chunk (tEXt, iTXt, zTXt, eXIf, tIME, acTL, unknown ones) is dropped.
    private static readonly HashSet<string> Kept = new(StringComparer.Ordinal) { "IHDR", "PLTE", "IDAT", "IEND", "tRNS", "gAMA", "cHRM", "sRGB", "sBIT", "pHYs", "bKGD" };

    /// <summary>
    /// The 8-byte PNG signature, which is written unchanged to the output.
    /// </summary>
    private static ReadOnlySpan<byte> Signature => [137, 80, 78, 71, 13, 10, 26, 10];

    public static byte[] Strip(byte[] png)
    {
        if (!png.AsSpan().StartsWith(Signature))
        {
            throw new InvalidDataException("not a PNG");
        }

        using var output = new MemoryStream();
        output.Write(Signature);

        int offset = Signature.Length;

        // An input that ends without IEND returns the chunks kept so far.
        while (offset < png.Length)
        {
            // Each chunk has 12 bytes besides its data: length, type and CRC.
            if (offset + 12 > png.Length)
            {
                throw new InvalidDataException("truncated PNG chunk");
            }

            uint length = BinaryPrimitives.ReadUInt32BigEndian(png.AsSpan(offset));

            // A huge declared length would overflow the int conversions below into a negative
            // count and throw ArgumentOutOfRangeException instead of the documented exception.
            if (length > (uint)(png.Length - offset - 12))
            {
                throw new InvalidDataException("PNG chunk runs past the end");
            }

            string type = System.Text.Encoding.Latin1.GetString(png, offset + 4, 4);
            // Cannot overflow, because length is at most png.Length - offset - 12.
            int total = 12 + (int)length;

            // Chunk type names are case-sensitive, so matching is ordinal.
            if (Kept.Contains(type))
            {
                output.Write(png, offset, total);
            }

            offset += total;

            // Any bytes after IEND are dropped.
            if (type == "IEND")
            {
                break;
            }
        }

        return output.ToArray();
    }
}
