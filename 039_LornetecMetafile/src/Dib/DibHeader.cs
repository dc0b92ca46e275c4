using System;
using Lornetec.Metafile;
using Lornetec.Metafile.Abstractions;
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Dib;

/// <summary>
/// A parsed <c>BITMAPCOREHEADER</c>, <c>BITMAPINFOHEADER</c> or <c>BITMAPV4/V5HEADER</c>:
/// the header declaration, color table layout and pixel-storage arithmetic.
/// </summary>
/// <remarks>
/// <para>
/// <see cref="Stride"/> and <see cref="ImageBytes"/> are header-derived sizes:
/// rows are 32-bit aligned, and <see cref="ImageBytes"/> is 0 for compressed
/// (RLE, JPEG, PNG) storage.
/// </para>
/// <para>
/// A <c>BITMAPCOREHEADER</c> (<c>biSize</c> 12) always carries a full
/// <c>1 &lt;&lt; bitCount</c> entry table of three-byte colors for up to 8 bits
/// per pixel; an informational header uses four-byte <c>RGBQUAD</c> entries and
/// its non-zero <c>biClrUsed</c> sets the entry count.
/// </para>
/// </remarks>
internal readonly record struct DibInfo(
    int HeaderSize, int Width, int Height, bool TopDown, ushort BitCount,
    DibCompression Compression, int ColorTableEntries, int ColorEntrySize, int MaskBytes,
    int Stride, long ImageBytes)
{
    /// <summary>Bytes of the header + bit masks + color table — where the pixel bits start.</summary>
    public int InfoBytes => HeaderSize + MaskBytes + ColorTableEntries * ColorEntrySize;

    /// <summary>
    /// Widened to long before multiplying, so a full int width times height cannot overflow; 65535
    /// by 65535 is about 4.29 billion, which does not fit in an int.
    /// </summary>
    public long PixelCount => Width * (long)Height;

    /// <summary>Image data is PNG/JPEG.</summary>
    public bool IsEncoded => Compression is DibCompression.Jpeg or DibCompression.Png;

    /// <summary>
    /// True when unencoded bits hold fewer bytes than <see cref="BandBytes(int)"/>
    /// asks for.
    /// </summary>
    public bool IsShortFinalRow(int bitsLength, int scanRows = -1)
        => !IsEncoded && bitsLength < BandBytes(scanRows);

    /// <summary>
    /// The bytes <paramref name="scanRows"/> rows take at this header's stride;
    /// <see cref="ImageBytes"/> when <paramref name="scanRows"/> is negative or
    /// covers the whole image, and 0 when <see cref="ImageBytes"/> is 0.
    /// </summary>
    public long BandBytes(int scanRows)
        => scanRows >= 0 && scanRows < Height
            ? ImageBytes == 0 ? 0 : (long)Stride * scanRows
            : ImageBytes;

    /// <summary>True when the pixel count exceeds the decode pixel budget.</summary>
    public bool ExceedsDecodeBudget(MetafileLimits limits) => PixelCount > limits.DecodePixelBudget;
}

/// <summary>
/// Conservative parser for a DIB header as carried by an EMF <c>StretchDIBits</c>
/// bitmap and by EMF+ image objects.
/// </summary>
/// <remarks>
/// <para>
/// It accepts the <c>BITMAPCOREHEADER</c> (<c>biSize</c> 12) and the
/// <c>BITMAPINFOHEADER</c> family (<c>biSize</c> 40..1024) layouts, bounds the
/// dimensions by the configured limits and never trusts the embedded sizes as an
/// allocation.
/// </para>
/// <para>
/// Pixel decode is out of scope: only header legality and the extent of the
/// pixel bits are decided here.
/// </para>
/// </remarks>
internal static class DibHeader
{
    public const string HeaderShort = "dib-header-short";
    public const string HeaderSizeInvalid = "dib-header-size";
    public const string DimensionInvalid = "dib-dimension";
    public const string TooLarge = "dib-too-large";
    public const string BitCountInvalid = "dib-bitcount";
    public const string CompressionInvalid = "dib-compression";
    public const string ColorTableShort = "dib-color-table-short";
    public const string BitsShort = "dib-bits-short";
    public const string BitsMissing = "dib-bits-missing";

    /// <summary>
    /// Validates a bitmap header and the length of its separately carried pixel bits.
    /// Returns null when valid, otherwise one of the reason codes above.
    /// </summary>
    /// <remarks>
    /// <paramref name="scanRows"/> is the number of rows the bits must cover;
    /// -1 means the whole image.
    /// </remarks>
    public static string? Validate(
        ReadOnlySpan<byte> bmi, int bitsLength, DibColorUsage usage,
        MetafileLimits limits, out DibInfo info, int scanRows = -1)
    {
        var header = ParseHeader(bmi, usage, limits, out info);
        if (header is not null)
        {
            return header;
        }
        // The color table lives in the header buffer, so its size must fit the
        // bytes actually present.
        if (info.InfoBytes > bmi.Length)
        {
            return ColorTableShort;
        }
        return ValidateBitsExtent(in info, bitsLength, scanRows);
    }

    /// <summary>
    /// The form of <see cref="Validate(ReadOnlySpan{byte}, int, DibColorUsage, MetafileLimits, out DibInfo, int)"/>
    /// for a device independent bitmap carried <b>packed</b>: header, masks, color
    /// table and pixel bits in one contiguous buffer. The pixel bits are whatever
    /// follows the color table.
    /// </summary>
    public static string? ValidatePacked(
        ReadOnlySpan<byte> packed, DibColorUsage usage,
        MetafileLimits limits, out DibInfo info, int scanRows = -1)
    {
        var header = ParseHeader(packed, usage, limits, out info);
        if (header is not null)
        {
            return header;
        }
        if (info.InfoBytes > packed.Length)
        {
            return ColorTableShort;
        }
        // Packed pixel bits are whatever follows the color table. The InfoBytes check above keeps
        // this length from going negative.
        return ValidateBitsExtent(in info, packed.Length - info.InfoBytes, scanRows);
    }

    /// <summary>
    /// The shared pixel-storage check of every header form. Uncompressed bits
    /// must reach at least into the final scanned row of the band; compressed
    /// bits must merely be present.
    /// </summary>
    private static string? ValidateBitsExtent(
        in DibInfo info, int bitsLength, int scanRows)
    {
        // Only these storage forms have a fixed row size, so only they get a byte-exact extent
        // check. RLE, JPEG and PNG lengths cannot be known from the header.
        if (info.Compression is DibCompression.Rgb or DibCompression.BitFields
            or DibCompression.AlphaBitFields or DibCompression.Cmyk)
        {
            var need = info.BandBytes(scanRows);
            // A band passes when the bits reach at least one byte into its final row, so only the
            // last row may be short. With stride 8 and 3 rows, need is 24 and 17 bytes are enough.
            if (need > 0 && bitsLength < need - info.Stride + 1)
            {
                // Short of even one byte of the final row.
                return BitsShort;
            }
            return null;
        }
        // Compressed bands are only checked for presence.
        return bitsLength > 0 ? null : BitsMissing;
    }

    private static string? ParseHeader(
        ReadOnlySpan<byte> bmi, DibColorUsage usage, MetafileLimits limits, out DibInfo info)
    {
        info = default;
        if (bmi.Length < 4)
        {
            return HeaderShort;
        }
        var headerSize = Le.U32(bmi, 0);
        int width, height;
        ushort bitCount;
        DibCompression compression;
        uint paletteUsed;
        bool isCore;
        if (headerSize == 12)
        {
            if (bmi.Length < 12)
            {
                return HeaderShort;
            }
            isCore = true;
            // Core header dimensions are unsigned 16-bit values, so they are never negative here
            // and always come out bottom-up.
            width = Le.U16(bmi, 4);
            height = Le.U16(bmi, 6);
            bitCount = Le.U16(bmi, 10);
            compression = DibCompression.Rgb; // BITMAPCOREHEADER has no compression field
            paletteUsed = 0;
        }
        else if (headerSize is >= 40 and <= 1024)
        {
            if (bmi.Length < 40)
            {
                return HeaderShort;
            }
            isCore = false;
            width = Le.I32(bmi, 4);
            height = Le.I32(bmi, 8);
            bitCount = Le.U16(bmi, 14);
            compression = (DibCompression)Le.U32(bmi, 16);
            // Offset 32 is biClrUsed.
            paletteUsed = Le.U32(bmi, 32);
        }
        else
        {
            return HeaderSizeInvalid;
        }

        // Abs(int.MinValue) has no positive int value, so that height is rejected here, before it
        // can reach Math.Abs.
        if (width <= 0 || height == 0 || height == int.MinValue)
        {
            return DimensionInvalid;
        }
        // A negative height means the rows are stored top-down; only the magnitude is used for
        // sizes.
        var topDown = height < 0;
        var absHeight = Math.Abs(height);
        // Both sides are bounded before the product is taken in long, so a header never drives a
        // large size from its own numbers.
        if (width > limits.MaxDibDimension || absHeight > limits.MaxDibDimension
            || (long)width * absHeight > limits.MaxDibPixels)
        {
            return TooLarge;
        }

        var validCompression = compression is >= DibCompression.Rgb and <= DibCompression.AlphaBitFields
            or >= DibCompression.Cmyk and <= DibCompression.CmykRle4;
        if (!validCompression)
        {
            // Only the GDI codes 0..6 and the CMYK codes 11..13 are accepted.
            return CompressionInvalid;
        }
        // Bit count 0 is only valid when the image is embedded PNG/JPEG. Bitfield masks only apply
        // at 16 or 32 bits.
        var validBitCount = bitCount switch
        {
            0 => compression is DibCompression.Jpeg or DibCompression.Png,
            1 or 2 or 4 or 8 or 24 => compression is not (DibCompression.BitFields or DibCompression.AlphaBitFields),
            16 or 32 => true,
            _ => false,
        };
        // biBitCount must be consistent with the compression it pairs with:
        // RLE8 data is 8 bits/pel and RLE4 data is 4 bits/pel.
        if (!validBitCount
            || compression == DibCompression.Rle8 && bitCount != 8
            || compression == DibCompression.Rle4 && bitCount != 4)
        {
            return BitCountInvalid;
        }

        // Trailing mask triple (or quadruple) after a 40-byte header.
        var maskBytes = 0;
        // Only a plain 40-byte header keeps its masks after the header. Larger headers carry the
        // masks inside themselves, so no extra bytes are added.
        if (headerSize == 40)
        {
            maskBytes = compression switch
            {
                DibCompression.BitFields => 12,
                DibCompression.AlphaBitFields => 16,
                _ => 0,
            };
        }

        // biClrUsed for an indexed header of at most 8 bits:
        // 0 = the full table, 2^bitCount entries; n = exactly n.
        long tableEntries;
        if (isCore)
        {
            // A core header has no biClrUsed field, so up to 8 bits per pixel always means the
            // full table of 2^bitCount entries.
            tableEntries = bitCount <= 8 ? 1 << bitCount : 0;
        }
        else if (bitCount is > 0 and <= 8)
        {
            tableEntries = paletteUsed == 0 ? 1 << bitCount : paletteUsed;
        }
        else
        {
            // Above 8 bits per pixel the table is optional, and biClrUsed counts its entries
            // directly, 0 meaning none.
            tableEntries = paletteUsed;
        }
        // With PalIndices no table bytes are present. With PalColors each entry is a 16-bit
        // palette index; otherwise it is an RGB triple for a core header or an RGBQUAD for an
        // informational one.
        var entrySize = usage switch
        {
            DibColorUsage.PalColors => 2,
            DibColorUsage.PalIndices => 0,
            _ => isCore ? 3 : 4,
        };
        // Summed in long because biClrUsed can be any uint up to about 4 billion; an int sum would
        // wrap and could pass this check.
        if ((long)headerSize + maskBytes + tableEntries * entrySize > bmi.Length)
        {
            return ColorTableShort;
        }

        // Each row is rounded up to a whole 32-bit word. Width 3 at 24 bits gives 72 bits, which
        // becomes 96 bits, so the stride is 12 bytes. The long arithmetic stops a large width
        // times 32 from overflowing.
        var stride = (width * (long)bitCount + 31) / 32 * 4;
        // The stride is stored as an int in DibInfo, so a larger value is rejected instead of
        // being truncated.
        if (stride > int.MaxValue)
        {
            return TooLarge;
        }

        var imageBytes = compression is DibCompression.Rgb or DibCompression.BitFields
            or DibCompression.AlphaBitFields or DibCompression.Cmyk
            ? stride * absHeight
            : 0L;

        info = new DibInfo((int)headerSize, width, absHeight, topDown,
            bitCount, compression, (int)tableEntries, entrySize, maskBytes,
            (int)stride, imageBytes);
        return null;
    }
}
