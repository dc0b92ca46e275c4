/*
 * Turns a Windows DIB (a header with optional masks and color table, plus pixel bits) into an
 * immutable Skia image. Decode validates the header first. It then either passes embedded
 * compressed data to a Skia codec or builds a 256-entry BGRA palette and fills a Bgra8888 bitmap.
 * That bitmap is filled by the RLE walker or row by row through RowSpan and DecodeRow. Images over
 * the pixel budget are shrunk by an integer factor, keeping every scale-th pixel in both
 * directions, so all decode paths share the same point-sampling rule.
 */
using System.Buffers;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Runtime.Intrinsics;
using Lornetec.Metafile.Dib;
using Lornetec.Metafile.Parsing;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>Decodes a Windows DIB (as embedded in EMF records and inside WMF escapes) to an SKImage.</summary>
internal static class DibDecoder
{
    public static SKImage? Decode(ReadOnlySpan<byte> bmi, ReadOnlySpan<byte> bits, DibColorUsage usage,
        GdiPalette palette, MetafileLimits limits, DibAlphaMode alpha = DibAlphaMode.Opaque,
        (SKColor Bg, SKColor Fg)? mono = null)
    {
        // A non-null result from Validate is an error, so the image is rejected with null and
        // nothing else runs.
        if (DibHeader.Validate(bmi, bits.Length, usage, limits, out DibInfo info) is not null) return null;

        if (info.IsEncoded)
        {
            return DecodeEncoded(bits, limits);
        }

        // The palette is always 256 entries, so any 8-bit index or 4-bit nibble can be looked up
        // without a bounds check against the real table size.
        Span<uint> pal = stackalloc uint[256];
        FillPalette(bmi, info, usage, palette, mono, pal);

        // Raises the integer scale until the sampled size fits the budget. For example, with a
        // budget of 1,000,000, a 3000x2000 image gives 6M pixels at scale 1 and 1.5M at scale 2.
        // At scale 3 it gives 1000x666 = 666,000, so the output is 1000x666.
        int scale = 1;
        while ((long)(info.Width / scale) * (info.Height / scale) > limits.DecodePixelBudget && scale < 4096) scale++;
        int w = Math.Max(1, info.Width / scale), h = Math.Max(1, info.Height / scale);

        SKAlphaType skAlpha = alpha == DibAlphaMode.Premultiplied && info.BitCount == 32 ? SKAlphaType.Premul : SKAlphaType.Opaque;
        // BGRA8888 matches DIB memory layout on all platforms (little-endian A<<24|R<<16|G<<8|B = byte order B,G,R,A).
        using SKBitmap bmp = new(new SKImageInfo(w, h, SKColorType.Bgra8888, skAlpha));
        // Rows are addressed below as y*w, one uint per BGRA pixel.
        Span<uint> px = MemoryMarshal.Cast<byte, uint>(bmp.GetPixelSpan());

        if (info.Compression is DibCompression.Rle8 or DibCompression.Rle4)
        {
            DecodeRle(bits, info, pal, px, w, scale);
        }
        else
        {
            var masks = ResolveMasks(bmi, info);
            int sl = info.Stride;
            // The rented buffer holds Stride+16 bytes, the same length RowSpan returns when it has
            // to pad a short final row.
            byte[] line = ArrayPool<byte>.Shared.Rent(sl + 16);
            try
            {
                for (int y = 0; y < h; y++)
                {
                    int srcY = y * scale;
                    // Bottom-up DIBs store the last image row first, so output row y reads stored
                    // row Height-1-y*scale.
                    int line_y = info.TopDown ? srcY : info.Height - 1 - srcY;
                    var row = RowSpan(bits, info, line_y, line);
                    Span<uint> dest = px.Slice(y * w, w);
                    DecodeRow(row, info, pal, masks, dest, scale, alpha);
                }
            }
            finally { ArrayPool<byte>.Shared.Return(line); }
        }
        bmp.SetImmutable();
        return SKImage.FromBitmap(bmp);
    }

    private static SKImage? DecodeEncoded(ReadOnlySpan<byte> data, MetafileLimits limits)
    {
        using SKData skData = SKData.CreateCopy(data);
        using SKCodec? codec = SKCodec.Create(skData);
        if (codec is null) return null;
        int w = codec.Info.Width, h = codec.Info.Height;
        if (w <= 0 || h <= 0 || w > limits.MaxDibDimension || h > limits.MaxDibDimension ||
            (long)w * h > limits.MaxDibPixels) return null;

        int scale = 1;
        while ((long)(w / scale) * (h / scale) > limits.DecodePixelBudget && scale < 4096) scale++;
        int outW = Math.Max(1, w / scale), outH = Math.Max(1, h / scale);

        var info = new SKImageInfo(w, h, SKColorType.Bgra8888, SKAlphaType.Premul);
        var target = new SKBitmap(new SKImageInfo(outW, outH, SKColorType.Bgra8888, SKAlphaType.Premul));
        try
        {
            if (scale == 1)
            {
                SKCodecResult r = codec.GetPixels(info, target.GetPixels());
                // Accepts Success and IncompleteInput (values 0 and 1), so a truncated stream
                // still yields its decoded part, and rejects every other result.
                if ((uint)r > 1) return null;
            }
            else if (!TryScanlineDecodeScaled(codec, info, target, scale))
            {
                target.Dispose();
                // Fallback when the scanline path cannot run: the codec picks its own reduced size
                // for the factor sqrt(budget/(w*h)). The result is rejected if it still exceeds
                // the budget.
                SKSizeI scaled = codec.GetScaledDimensions(
                    (float)Math.Sqrt(limits.DecodePixelBudget / ((double)w * h)));
                if (scaled.Width <= 0 || scaled.Height <= 0 ||
                    (long)scaled.Width * scaled.Height > limits.DecodePixelBudget) return null;
                target = new SKBitmap(new SKImageInfo(scaled.Width, scaled.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
                SKCodecResult r = codec.GetPixels(target.Info, target.GetPixels());
                if ((uint)r > 1) return null;
            }

            target.SetImmutable();
            return SKImage.FromBitmap(target);
        }
        finally { target.Dispose(); }
    }

    /// <summary>
    /// Point-samples a top-down codec without decoding the whole image at once. Only every scale-th
    /// row is read, and within it every scale-th pixel. consumed is the next unread row, so gaps
    /// are skipped. With scale 3, row 0 is read and consumed becomes 1; then two rows are skipped
    /// and row 3 is read.
    /// </summary>
    private static bool TryScanlineDecodeScaled(SKCodec codec, SKImageInfo info, SKBitmap target, int scale)
    {
        if (codec.StartScanlineDecode(info) != SKCodecResult.Success ||
            codec.ScanlineOrder != SKCodecScanlineOrder.TopDown) return false;

        int outW = target.Width, outH = target.Height;
        using SKBitmap line = new(new SKImageInfo(info.Width, 1, info.ColorType, info.AlphaType));
        Span<uint> outPx = MemoryMarshal.Cast<byte, uint>(target.GetPixelSpan());
        int consumed = 0;
        for (int y = 0; y < outH; y++)
        {
            int source = y * scale;
            if (source > consumed && !codec.SkipScanlines(source - consumed)) return false;
            if (codec.GetScanlines(line.GetPixels(), 1, line.RowBytes) != 1) return false;
            consumed = source + 1;

            Span<uint> src = MemoryMarshal.Cast<byte, uint>(line.GetPixelSpan());
            Span<uint> dest = outPx.Slice(y * outW, outW);
            for (int x = 0; x < outW; x++) dest[x] = src[x * scale];
        }
        return true;
    }

    /// <summary>
    /// Returns Stride+16 bytes starting at row y, so decoders may read slightly past the row end.
    /// When the source lacks those bytes, the available part is copied into the zeroed buffer. Rows
    /// entirely beyond the data therefore read as zeros.
    /// </summary>
    private static ReadOnlySpan<byte> RowSpan(ReadOnlySpan<byte> bits, in DibInfo info, int y, byte[] buffer)
    {
        long off = (long)y * info.Stride;
        int remaining = (int)Math.Clamp(bits.Length - off, 0, info.Stride);
        int count = info.Stride + 16;
        if (off + count <= bits.Length) return bits.Slice((int)off, count);
        Span<byte> span = buffer.AsSpan(0, count);
        span.Clear();
        if (remaining > 0) bits.Slice((int)off, remaining).CopyTo(span);
        return span;
    }

    private static void FillPalette(ReadOnlySpan<byte> bmi, in DibInfo info, DibColorUsage usage, GdiPalette palette,
        (SKColor Bg, SKColor Fg)? mono, Span<uint> pal)
    {
        // Entries the color table does not fill keep an opaque gray equal to their index.
        for (int i = 0; i < pal.Length; i++) pal[i] = 0xFF000000u | (uint)i * 0x010101u; // identity gray fallback
        if (info.BitCount > 8) return;
        int paletteOffset = info.HeaderSize + info.MaskBytes;
        int count = Math.Min(info.ColorTableEntries, 1 << info.BitCount);
        int entrySize = info.ColorEntrySize;
        // With palette-index usage, or no color entries, table slot i maps to the logical palette
        // at i instead of reading bytes.
        if (entrySize == 0 || usage == DibColorUsage.PalIndices)
        {
            for (int i = 0; i < count; i++) pal[i] = ToBgraWithPalette(palette, i);
        }
        else
        {
            // The loop stops at the first entry that would run past the header bytes. Two-byte
            // entries are indices into the GdiPalette; others are stored blue, green, red.
            for (int i = 0; i < count && paletteOffset + (i + 1) * entrySize <= bmi.Length; i++)
            {
                int o = paletteOffset + i * entrySize;
                int outIndex = i;
                pal[outIndex] = entrySize == 2
                    ? ToBgraWithPalette(palette, Le.U16(bmi, o))
                    : 0xFF000000u | (uint)bmi[o + 2] << 16 | (uint)bmi[o + 1] << 8 | bmi[o];
            }
        }

        // A supplied background/foreground pair replaces entries 0 and 1 of a 1-bit image,
        // whatever the table held.
        if (info.BitCount == 1 && mono is { } pair)
        {
            pal[0] = Bgra(pair.Bg);
            pal[1] = Bgra(pair.Fg);
        }
    }

    private static uint ToBgraWithPalette(GdiPalette palette, int index)
    {
        SKColor[] entries = (palette ?? GdiPalette.Default).Entries;
        // Indexes wrap modulo the entry count. An empty palette yields opaque black, and a null
        // one falls back to GdiPalette.Default.
        return entries.Length == 0 ? 0xFF000000u : Bgra(entries[index % entries.Length]);
    }

    public static uint Bgra(SKColor c) => (uint)c.Alpha << 24 | (uint)c.Red << 16 | (uint)c.Green << 8 | c.Blue;

    /// <summary>
    /// Explicit masks are read only for BitFields or AlphaBitFields compression. Otherwise 16-bit
    /// defaults to 5-5-5 and other depths to 8-8-8, with no alpha mask.
    /// </summary>
    private static Masks ResolveMasks(ReadOnlySpan<byte> bmi, in DibInfo info)
    {
        uint m_r, m_g, m_b, m_a = 0;
        if (info.Compression is DibCompression.BitFields or DibCompression.AlphaBitFields)
        {
            int mOff = info.HeaderSize == 40 ? 40 : 40;
            m_r = Le.U32(bmi, mOff); m_g = Le.U32(bmi, mOff + 4); m_b = Le.U32(bmi, mOff + 8);
            if (info.Compression == DibCompression.AlphaBitFields || info.HeaderSize >= 56)
                m_a = bmi.Length >= mOff + 16 ? Le.U32(bmi, mOff + 12) : 0;
        }
        else if (info.BitCount == 16) { m_r = 0x7C00; m_g = 0x03E0; m_b = 0x001F; }
        else { m_r = 0xFF0000; m_g = 0x00FF00; m_b = 0x0000FF; }
        return new Masks(m_r, m_g, m_b, m_a, Shift(m_r), Shift(m_g), Shift(m_b), Shift(m_a),
            Bits(m_r), Bits(m_g), Bits(m_b), Bits(m_a));
    }
    internal static int Shift(uint m) => m == 0 ? 0 : BitOperations.TrailingZeroCount(m);
    internal static int Bits(uint m) => BitOperations.PopCount(m);

    private static void DecodeRow(ReadOnlySpan<byte> a, in DibInfo info, ReadOnlySpan<uint> palette, in Masks masks,
        Span<uint> dest, int scale, DibAlphaMode alpha)
    {
        int w = dest.Length;
        switch (info.BitCount)
        {
            case 1:
                for (int x = 0; x < w; x++)
                {
                    // Bits are packed most significant first. For x = 10 at scale 1, the byte is 1
                    // and the shift is 7-2 = 5.
                    int sx = x * scale; int bit = a[sx >> 3] >> (7 - (sx & 7)) & 1; dest[x] = palette[bit];
                } return;
            case 2:
                for (int x = 0; x < w; x++)
                {
                    int sx = x * scale; int v = a[sx >> 2] >> (6 - ((sx & 3) * 2)) & 3; dest[x] = palette[v];
                } return;
            case 4:
                for (int x = 0; x < w; x++)
                {
                    // Even pixels use the high nibble and odd pixels the low nibble.
                    int sx = x * scale; int nib = a[sx >> 1] >> ((sx & 1) == 0 ? 4 : 0) & 0xF; dest[x] = palette[nib];
                } return;
            case 8:
                for (int x = 0; x < w; x++) dest[x] = palette[a[x * scale]]; return;
            case 16:
                // Sixteen-bit pixels always go through the masks with alpha forced opaque.
                for (int x = 0; x < w; x++) dest[x] = Extract(Le.U16(a, x * scale * 2), masks, true);
                return;
            case 24:
                if (scale == 1) { Bgr24ToBgra(a, dest); return; }
                for (int x = 0; x < w; x++)
                {
                    int o = x * scale * 3; dest[x] = 0xFF000000u | (uint)a[o + 2] << 16 | (uint)a[o + 1] << 8 | a[o];
                } return;
            case 32:
            {
                // Canonical masks at scale 1 let the row bytes be reinterpreted as BGRA words. In
                // premultiplied mode the stored alpha is copied as-is; otherwise it is replaced
                // with 0xFF.
                bool canonical = masks.R == 0xFF0000u && masks.G == 0x00FF00u && masks.B == 0x0000FFu;
                if (canonical && scale == 1)
                {
                    ReadOnlySpan<uint> argb = MemoryMarshal.Cast<byte, uint>(a).Slice(0, w);
                    if (alpha == DibAlphaMode.Premultiplied) argb.CopyTo(dest);
                    else Bgrx32ToBgra(argb, dest);
                    return;
                }
                for (int x = 0; x < w; x++)
                {
                    uint v = Le.U32(a, x * scale * 4);
                    dest[x] = canonical
                        ? (alpha == DibAlphaMode.Premultiplied ? v : v | 0xFF000000u)
                        : Extract(v, masks, alpha != DibAlphaMode.Premultiplied || masks.A == 0);
                }
                return;
            }
        }
    }

    internal static void Bgr24ToBgra(ReadOnlySpan<byte> src, Span<uint> dest)
    {
        int x = 0;
        int w = dest.Length;
        // The shuffle expands each three-byte source pixel to four bytes with an empty fourth
        // lane, which opaqueAlpha then sets to 0xFF. The loop requires 16 readable source bytes,
        // though only 12 are used per four pixels.
        if (System.Runtime.Intrinsics.Vector128.IsHardwareAccelerated)
        {
            // Each iteration reads 16 bytes to convert four pixels. The tail scalar covers
            // the final partial sixteen-byte source load without reading beyond the array.
            var index = System.Runtime.Intrinsics.Vector128.Create(
                0, 1, 2, 128, 3, 4, 5, 128, 6, 7, 8, 128, 9, 10, 11, 128);
            var opaqueAlpha = System.Runtime.Intrinsics.Vector128.AsByte(
                System.Runtime.Intrinsics.Vector128.Create(0xFF000000u));
            var dst = MemoryMarshal.AsBytes<uint>(dest);
            while (x + 4 <= w && x * 3 + 16 <= src.Length)
            {
                var rgba = System.Runtime.Intrinsics.Vector128.Shuffle(
                    System.Runtime.Intrinsics.Vector128.Create<byte>(src.Slice(x * 3, 16)), index);
                (rgba | opaqueAlpha).CopyTo(dst.Slice(x * 4, 16));
                x += 4;
            }
        }

        // Finishes remaining pixels, or all of them when vector acceleration is unavailable.
        while (x < w)
        {
            int o = x * 3;
            dest[x] = 0xFF000000u | (uint)src[o + 2] << 16 | (uint)src[o + 1] << 8 | src[o];
            x++;
        }
    }

    internal static void Bgrx32ToBgra(ReadOnlySpan<uint> src, Span<uint> dest)
    {
        int x = 0;
        int w = dest.Length;
        if (System.Runtime.Intrinsics.Vector128.IsHardwareAccelerated)
        {
            var alpha = System.Runtime.Intrinsics.Vector128.Create(0xFF000000u);
            for (; x + 4 <= w; x += 4)
                (System.Runtime.Intrinsics.Vector128.Create<uint>(src.Slice(x, 4)) | alpha)
                    .CopyTo(dest.Slice(x, 4));
        }
        while (x < w)
        {
            dest[x] = src[x] | 0xFF000000u;
            x++;
        }
    }

    /// <summary>
    /// Walks RLE8/RLE4 byte pairs. A nonzero count repeats the value (RLE4 alternates its two
    /// nibbles). A zero count is an escape: 0 ends the line, 1 ends the bitmap, 2 moves by a delta,
    /// and larger values start a literal run. Pixels never written keep palette entry 0.
    /// </summary>
    private static void DecodeRle(ReadOnlySpan<byte> bits, in DibInfo info, ReadOnlySpan<uint> pal, Span<uint> px, int w, int scale)
    {
        int imgH = info.Height;
        uint bg = pal[0];
        px.Fill(bg);
        bool rle4 = info.Compression == DibCompression.Rle4;
        int x = 0, y = 0; int p = 0;
        while (p + 1 < bits.Length && y < imgH)
        {
            int n = bits[p]; int v = bits[p + 1]; p += 2;
            if (n > 0)
            {
                for (int i = 0; i < n; i++)
                {
                    int idx = rle4 ? (i & 1) == 0 ? v >> 4 : v & 0xF : v;
                    Plot(px, info, x++, y, pal[idx], w, scale);
                }
            }
            else if (v == 0) { x = 0; y++; }
            else if (v == 1) break;
            else if (v == 2)
            {
                if (p + 1 >= bits.Length) break;
                x += bits[p]; y += bits[p + 1]; p += 2;
            }
            else
            { // absolute mode
                int count = v;
                int dataBytes = rle4 ? (count + 1) / 2 : count;
                for (int i = 0; i < count && p + (rle4 ? i / 2 : i) < bits.Length; i++)
                {
                    int b = bits[p + (rle4 ? i / 2 : i)];
                    int idx = rle4 ? (i & 1) == 0 ? b >> 4 : b & 0xF : b;
                    Plot(px, info, x++, y, pal[idx], w, scale);
                }
                // Literal data is padded to an even byte count. An RLE4 run of 5 pixels uses 3
                // bytes and advances p by 4.
                p += (dataBytes + 1) & ~1;
            }
        }
    }

    /// <summary>
    /// Drops pixels outside the image and pixels not on the sampling grid. It flips bottom-up rows,
    /// then stores only inside the output bitmap.
    /// </summary>
    private static void Plot(Span<uint> px, in DibInfo info, int x, int y, uint color, int w, int scale)
    {
        if (x >= info.Width || y >= info.Height) return;
        if (x % scale != 0 || y % scale != 0) return;
        int dx = x / scale; int dy = (info.TopDown ? y : info.Height - 1 - y) / scale;
        if (dx < w && dy * w < px.Length) px[dy * w + dx] = color;
    }

    private readonly record struct Masks(uint R, uint G, uint B, uint A, int RShift, int GShift, int BShift, int AShift,
        int RBits, int GBits, int BBits, int ABits);

    private static uint Extract(uint a, in Masks m, bool opaque)
    {
        uint r = Au(a & m.R, m.RShift, m.RBits), g = Au(a & m.G, m.GShift, m.GBits), b = Au(a & m.B, m.BShift, m.BBits);
        // When opaque is set or there is no alpha mask, alpha is 0xFF.
        uint ch = opaque || m.A == 0 ? 0xFF : Au(a & m.A, m.AShift, m.ABits);
        return ch << 24 | r << 16 | g << 8 | b;
    }
    /// <summary>Scales a masked channel to 8 bits.</summary>
    internal static uint Au(uint value, int shift, int bits)
    {
        if (bits == 0) return 0;
        uint v = value >> shift;
        // Short channels are stretched to the full 0-255 range. A 5-bit value of 31 gives 255 and
        // 16 gives 131; wider channels keep their top 8 bits.
        if (bits < 8) return v * 255u / (uint)((1 << bits) - 1);
        return v >> (bits - 8);
    }
}
