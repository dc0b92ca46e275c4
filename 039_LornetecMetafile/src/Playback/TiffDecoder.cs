/*
 * Turns a baseline TIFF into an immutable BGRA SKImage, or null when any step fails. Decode checks
 * the byte-order header and reads the first IFD's entries through Values, which uses the U16/U32
 * helpers with the byte order found in the header. It then validates the layout and unpacks every
 * strip, through Copy or UnpackBits, into one contiguous raster. Finally it samples every step-th
 * pixel of every step-th row into the bitmap, with Sample pulling sub-byte values out of packed
 * rows.
 */
using System.Buffers.Binary;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>
/// Baseline TIFF decoding for EMF+ image objects, which Skia's codecs do not read: the first
/// image of the file, strips stored uncompressed or PackBits-compressed, as bilevel, grayscale,
/// palette or 8-bit RGB(A) samples, decoded to BGRA.
/// </summary>
internal static class TiffDecoder
{
    private const ushort TagWidth = 256, TagHeight = 257, TagBitsPerSample = 258, TagCompression = 259,
        TagPhotometric = 262, TagStripOffsets = 273, TagSamplesPerPixel = 277, TagRowsPerStrip = 278,
        TagStripByteCounts = 279, TagPlanarConfig = 284, TagColorMap = 320, TagExtraSamples = 338;

    /// <summary>"II*\0" or "MM\0*".</summary>
    public static bool IsTiff(ReadOnlySpan<byte> b) =>
        b.Length >= 8 &&
        ((b[0] == (byte)'I' && b[1] == (byte)'I' && b[2] == 42 && b[3] == 0) ||
         (b[0] == (byte)'M' && b[1] == (byte)'M' && b[2] == 0 && b[3] == 42));

    /// <summary>
    /// Decodes the first image, sampling every n-th pixel and row when its size exceeds
    /// <paramref name="budget"/>. <paramref name="source"/> is the image's stored size. Null when
    /// the file uses a layout outside the baseline subset above or is damaged.
    /// </summary>
    public static SKImage? Decode(ReadOnlySpan<byte> b, MetafileLimits limits, long budget, out SKSizeI source)
    {
        source = default;
        if (!IsTiff(b)) return null;
        // True for "MM" (big-endian); every later U16/U32 call passes this flag, so the whole file
        // is read in the header's byte order.
        bool big = b[0] == (byte)'M';
        long ifd = U32(b, 4, big);
        // The first IFD's offset sits at byte 4; below 8 it would overlap the header, and its
        // 2-byte entry count must fit in the data.
        if (ifd < 8 || ifd + 2 > b.Length) return null;
        int entries = U16(b, (int)ifd, big);
        // Each entry is 12 bytes after the count, e.g. 10 entries at offset 8 need the data to
        // reach byte 130.
        if (ifd + 2 + entries * 12L > b.Length) return null;

        // Defaults apply when a tag is absent: no compression, one sample, chunky planes;
        // photometric -1 marks "missing", which the check below rejects.
        int width = 0, height = 0, compression = 1, photometric = -1, samples = 1, planar = 1;
        long rowsPerStrip = int.MaxValue;
        int bits = 1, extraSamples = 0;
        uint[]? stripOffsets = null, stripCounts = null;
        uint[]? colorMap = null;
        for (int i = 0; i < entries; i++)
        {
            int e = (int)ifd + 2 + i * 12;
            ushort tag = U16(b, e, big);
            ushort type = U16(b, e + 2, big);
            uint count = U32(b, e + 4, big);
            uint[]? values = Values(b, e + 8, type, count, big);
            // Entries whose type is unsupported or whose values run past the data are skipped,
            // leaving that field's default in place.
            if (values is null || values.Length == 0) continue;
            switch (tag)
            {
                // Clamped so counts above int.MaxValue cannot wrap negative; such sizes then fail
                // the MaxDibDimension check.
                case TagWidth: width = (int)Math.Min(values[0], int.MaxValue); break;
                case TagHeight: height = (int)Math.Min(values[0], int.MaxValue); break;
                case TagBitsPerSample: bits = (int)values[0]; break;
                case TagCompression: compression = (int)values[0]; break;
                case TagPhotometric: photometric = (int)values[0]; break;
                case TagStripOffsets: stripOffsets = values; break;
                case TagSamplesPerPixel: samples = (int)values[0]; break;
                case TagRowsPerStrip: rowsPerStrip = values[0]; break;
                case TagStripByteCounts: stripCounts = values; break;
                case TagPlanarConfig: planar = (int)values[0]; break;
                case TagColorMap: colorMap = values; break;
                case TagExtraSamples: extraSamples = (int)values[0]; break;
            }
        }

        if (width <= 0 || height <= 0 || width > limits.MaxDibDimension || height > limits.MaxDibDimension) return null;
        if (stripOffsets is null || stripCounts is null || stripOffsets.Length != stripCounts.Length) return null;
        if (compression is not (1 or 32773) || planar != 1) return null;
        if (samples < 1 || samples > 4 || bits is not (1 or 2 or 4 or 8)) return null;
        if (photometric is 2 && (bits != 8 || samples < 3)) return null;
        // The palette holds three 2^bits-entry tables (red, green, blue) back to back, so 3 <<
        // bits values are needed, e.g. 48 for 4-bit samples.
        if (photometric is 3 && (colorMap is null || colorMap.Length < 3 << bits)) return null;
        if (photometric is not (0 or 1 or 2 or 3)) return null;
        source = new SKSizeI(width, height);

        // One contiguous buffer of the unpacked strips, row after row.
        long rowBytes = ((long)width * samples * bits + 7) / 8;
        long total = rowBytes * height;
        // Rows are padded to whole bytes, e.g. width 10 at 1 bit and one sample gives 2 bytes per
        // row.
        if (total > int.MaxValue || total > limits.MaxInputBytes) return null;
        byte[] raster = new byte[total];
        int written = 0;
        // Strips are appended until the raster is full; extra strip bytes are ignored, and short
        // data leaves the remaining rows zero.
        for (int s = 0; s < stripOffsets.Length && written < raster.Length; s++)
        {
            long off = stripOffsets[s], len = stripCounts[s];
            // Both values come from uint, so their sum in long cannot overflow.
            if (off + len > b.Length) return null;
            var strip = b.Slice((int)off, (int)len);
            written += compression == 1
                ? Copy(strip, raster.AsSpan(written))
                : UnpackBits(strip, raster.AsSpan(written));
        }

        // Every step-th pixel and row is sampled so the output stays within the budget.
        int step = 1;
        while ((long)((width + step - 1) / step) * ((height + step - 1) / step) > Math.Max(1, budget)) step++;
        // For example 1000×800 with a budget of 200000: step 1 gives 800000 pixels, step 2 gives
        // 500×400 = 200000, which fits, so the output is 500×400.
        int outW = (width + step - 1) / step, outH = (height + step - 1) / step;
        // Only RGB with a fourth sample tagged as extra sample 1 or 2 keeps alpha; every other
        // image is written opaque.
        bool alpha = photometric == 2 && samples >= 4 && extraSamples is 1 or 2;
        var info = new SKImageInfo(outW, outH, SKColorType.Bgra8888, alpha ? SKAlphaType.Unpremul : SKAlphaType.Opaque);
        using var bitmap = new SKBitmap(info);
        var dest = bitmap.GetPixelSpan();
        int maxSample = (1 << bits) - 1;
        for (int oy = 0; oy < outH; oy++)
        {
            // Sampled rows are every step-th source row, each rowBytes long within the raster.
            var row = raster.AsSpan((int)(rowBytes * (oy * step)), (int)rowBytes);
            for (int ox = 0; ox < outW; ox++)
            {
                int x = ox * step;
                byte r, g, bl, a = 255;
                if (photometric == 2)
                {
                    int p = x * samples;
                    r = row[p]; g = row[p + 1]; bl = row[p + 2];
                    if (alpha) a = row[p + 3];
                }
                else
                {
                    // With more than one sample per pixel, gray and palette images use only the
                    // first sample.
                    int v = Sample(row, x * samples, bits);
                    if (photometric == 3)
                    {
                        int n = 1 << bits;
                        // Palette entries are 16-bit, so the high byte is kept, e.g. 0xFFFF
                        // becomes 255.
                        r = (byte)(colorMap![v] >> 8); g = (byte)(colorMap[n + v] >> 8); bl = (byte)(colorMap[2 * n + v] >> 8);
                    }
                    else
                    {
                        // Scales the sample to 0–255, e.g. 4 bits with v = 10: 10 × 255 / 15 =
                        // 170.
                        int level = v * 255 / maxSample;
                        // WhiteIsZero (0) inverts the gray ramp.
                        r = g = bl = (byte)(photometric == 0 ? 255 - level : level);
                    }
                }

                int d = (oy * outW + ox) * 4;
                // Bytes go in blue, green, red, alpha order to match Bgra8888.
                dest[d] = bl; dest[d + 1] = g; dest[d + 2] = r; dest[d + 3] = a;
            }
        }

        bitmap.SetImmutable();
        return SKImage.FromBitmap(bitmap);
    }

    /// <summary>The <paramref name="index"/>-th sample of a row packed at <paramref name="bits"/> bits, most significant first.</summary>
    private static int Sample(ReadOnlySpan<byte> row, int index, int bits)
    {
        if (bits == 8) return row[index];
        long bit = (long)index * bits;
        // For example 2 bits at index 5: bit 10 lies in byte 1, shift is 8 − 2 − 2 = 4, and the
        // mask is 3.
        int shift = 8 - bits - (int)(bit & 7);
        return (row[(int)(bit >> 3)] >> shift) & ((1 << bits) - 1);
    }

    private static int Copy(ReadOnlySpan<byte> src, Span<byte> dst)
    {
        int n = Math.Min(src.Length, dst.Length);
        src[..n].CopyTo(dst);
        return n;
    }

    /// <summary>PackBits (compression 32773): a count byte n, then n+1 literals, or 1-n repeats of the next byte; -128 is a no-op.</summary>
    private static int UnpackBits(ReadOnlySpan<byte> src, Span<byte> dst)
    {
        int i = 0, o = 0;
        while (i < src.Length && o < dst.Length)
        {
            sbyte n = (sbyte)src[i++];
            if (n >= 0)
            {
                // The copy is clamped to both the remaining source and the remaining output; i
                // still advances by the full n + 1, which ends the loop when the run is cut short.
                int len = Math.Min(Math.Min(n + 1, src.Length - i), dst.Length - o);
                src.Slice(i, len).CopyTo(dst[o..]);
                i += n + 1; o += len;
            }
            else if (n != -128 && i < src.Length)
            {
                // A negative count repeats the next byte 1 − n times, e.g. n = −3 writes it 4
                // times.
                int len = Math.Min(1 - n, dst.Length - o);
                dst.Slice(o, len).Fill(src[i++]);
                o += len;
            }
        }

        return o;
    }

    /// <summary>A field's values as unsigned numbers (BYTE, SHORT and LONG types), inline or at the offset the entry holds.</summary>
    private static uint[]? Values(ReadOnlySpan<byte> b, int at, ushort type, uint count, bool big)
    {
        // Type 1 is BYTE, 3 is SHORT and 4 is LONG; any other type yields null.
        int size = type switch { 1 => 1, 3 => 2, 4 => 4, _ => 0 };
        // The count is capped at 2^24 to bound the array allocated below.
        if (size == 0 || count == 0 || count > 1 << 24) return null;
        long bytes = size * count;
        // Values that fit in 4 bytes are stored in the entry's value field itself; larger ones are
        // read from the offset that field holds.
        long start = bytes <= 4 ? at : U32(b, at, big);
        if (start + bytes > b.Length) return null;
        var values = new uint[count];
        for (int i = 0; i < count; i++)
        {
            int p = (int)start + i * size;
            values[i] = size switch { 1 => b[p], 2 => U16(b, p, big), _ => U32(b, p, big) };
        }

        return values;
    }

    private static ushort U16(ReadOnlySpan<byte> b, int o, bool big) =>
        big ? BinaryPrimitives.ReadUInt16BigEndian(b.Slice(o, 2)) : BinaryPrimitives.ReadUInt16LittleEndian(b.Slice(o, 2));

    private static uint U32(ReadOnlySpan<byte> b, int o, bool big) =>
        big ? BinaryPrimitives.ReadUInt32BigEndian(b.Slice(o, 4)) : BinaryPrimitives.ReadUInt32LittleEndian(b.Slice(o, 4));
}
