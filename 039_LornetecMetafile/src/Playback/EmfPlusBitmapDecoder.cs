using System.Runtime.InteropServices;
using Lornetec.Metafile.Parsing;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>
/// Decodes an EMF+ <c>EmfPlusBitmap</c>/<c>EmfPlusImage</c> object's embedded image data –
/// a native bitmap (raw rows in one of GDI+'s pixel formats) or an encoded image (PNG,
/// TIFF, JPEG) – to a <see cref="SKImage"/>.
/// </summary>
internal static class EmfPlusBitmapDecoder
{
    private const uint ObjTypeBitmap = 1;
    private const uint ObjTypeMetafile = 2;
    private const uint BitmapDataCompressed = 1;

    /// <summary>Human-readable reason an object's image can't be decoded, or <c>null</c>
    /// when it can be. Metafile images and native bitmaps in a pixel format outside
    /// <see cref="EmfPlusPixelFormat.IsSupported"/> are reported.</summary>
    public static string? UnsupportedReason(ReadOnlySpan<byte> obj)
    {
        // An object too short to classify is not reported here; Decode's own length check fails it
        // instead.
        if (obj.Length < 8) return null;
        var type = Le.U32(obj, 4);
        if (type == ObjTypeMetafile) return "Image(Metafile)";
        if (type is not ObjTypeBitmap) return $"Image(type {type})";
        // Type and format fields end at byte 28; shorter bitmap objects are left to Decode to
        // reject.
        if (obj.Length < 28) return null;
        var fmt = Le.U32(obj, 20);
        // Compressed data goes through the codec whatever its pixel-format field says, so it is
        // never reported.
        return Le.U32(obj, 24) is not BitmapDataCompressed && !EmfPlusPixelFormat.IsSupported(fmt)
            ? "Bitmap(" + EmfPlusPixelFormat.Name(fmt) + ")"
            : null;
    }

    /// <summary><paramref name="source"/> is the image's native pixel size, which may differ
    /// from the returned image's size when decoding was scaled down to fit the budget.</summary>
    public static SKImage? Decode(ReadOnlySpan<byte> obj, MetafileLimits limits, out SKSizeI source, out string? failure) =>
        Decode(obj, limits, limits.DecodePixelBudget, out source, out failure);

    public static SKImage? Decode(ReadOnlySpan<byte> obj, MetafileLimits limits, long budget, out SKSizeI source, out string? failure)
    {   // The remaining budget never exceeds the whole-file decode budget.
        // The lower bound of 1 keeps the later budget divisions and comparisons away from zero and
        // negative values.
        budget = Math.Clamp(budget, 1, limits.DecodePixelBudget);
        source = default;
        failure = UnsupportedReason(obj);
        if (failure is not null) return null;
        if (obj.Length < 28 || Le.U32(obj, 4) is not ObjTypeBitmap) { failure = "image-header"; return null; }
        var imageData = obj[28..];
        if (Le.U32(obj, 24) is BitmapDataCompressed)
        {   // Compressed image data goes through the codec.
            var image = DecodeEncoded(imageData, limits, budget, out source);
            failure = image is null ? "image-encoded-undecodable" : null;
            return image;
        }
        // Object layout: version, type, width, height, stride, pixel format, then the compressed
        // flag at byte 24.
        int w = Le.I32(obj, 8), h = Le.I32(obj, 12);
        if (w <= 0 || h <= 0) { failure = "image-header"; return null; }
        // The product is taken in long, so a width and height of up to int.MaxValue cannot
        // overflow the comparison.
        if (w > limits.MaxDibDimension || h > limits.MaxDibDimension || (long)w * h > limits.MaxDibPixels)
        { failure = "image-too-large"; return null; }
        source = new SKSizeI(w, h);
        return DecodePixels(imageData, w, h, Le.I32(obj, 16), Le.U32(obj, 20), budget, out failure);
    }

    /// <summary>Decodes an encoded image (TIFF through <see cref="TiffDecoder"/>, anything
    /// else through the Skia codec) to BGRA, scaled down to stay within
    /// <paramref name="budget"/>. Returns <c>null</c> when the image is undecodable or too
    /// large. <paramref name="source"/> is the codec's native size of the image, not the
    /// decoded pixels': see <see cref="Decode(ReadOnlySpan{byte}, MetafileLimits, long, out SKSizeI, out string?)"/>.</summary>
    internal static SKImage? DecodeEncoded(ReadOnlySpan<byte> bytes, MetafileLimits limits, long budget, out SKSizeI source)
    {
        source = default;
        if (TiffDecoder.IsTiff(bytes)) return TiffDecoder.Decode(bytes, limits, budget, out source);
        // SKData.CreateCopy copies the bytes, so the codec does not depend on the caller's span
        // after this call.
        using var data = SKData.CreateCopy(bytes);
        using var codec = SKCodec.Create(data);
        if (codec is null) return null;
        var info = codec.Info;
        if (info.Width is <= 0 || info.Height is <= 0
            || info.Width > limits.MaxDibDimension
            || info.Height > limits.MaxDibDimension) return null;
        source = new SKSizeI(info.Width, info.Height);
        long pixels = (long)info.Width * info.Height;
        var target = new SKImageInfo(info.Width, info.Height, SKColorType.Bgra8888,
            info.AlphaType == SKAlphaType.Opaque ? SKAlphaType.Opaque : SKAlphaType.Premul);
        // For example, 4000×3000 = 12M pixels against a 3M budget gives a scale of 0.5.
        if (pixels > budget)
        {
            // Decode at the codec's own cheap reduced scale, then resize down to the budget
            // if still over. Only a file that can't downscale and is far too large is refused.
            double scale = Math.Sqrt((double)budget / pixels);
            var scaled = codec.GetScaledDimensions((float)scale);
            if ((long)scaled.Width * scaled.Height <= budget && scaled.Width > 0 && scaled.Height > 0)
                target = target.WithSize(scaled.Width, scaled.Height);
            else if (pixels > limits.DecodePixelBudget * 4) return null;
        }
        var bitmap = new SKBitmap(target);
        try
        {
            // IncompleteInput is accepted, so truncated images still render their decoded part.
            if (codec.GetPixels(target, bitmap.GetPixels()) is not (SKCodecResult.Success or SKCodecResult.IncompleteInput)) return null;
            long final = (long)target.Width * target.Height;
            if (final > budget)
            {
                double f = Math.Sqrt((double)budget / final);
                // The size is shrunk by the square root of the ratio so the area falls to about
                // the budget; each side is kept at least 1.
                var smaller = target.WithSize(Math.Max(1, (int)(target.Width * f)), Math.Max(1, (int)(target.Height * f)));
                using var resized = bitmap.Resize(smaller, new SKSamplingOptions(SKFilterMode.Nearest));
                return resized is null ? null : SKImage.FromBitmap(resized);
            }
            // The bitmap is disposed in finally, so SKImage.FromBitmap must receive an immutable
            // bitmap.
            bitmap.SetImmutable();
            return SKImage.FromBitmap(bitmap);
        }
        finally { bitmap.Dispose(); }
    }

    /// <summary>Decodes raw pixel rows (with an optional palette for indexed formats) to
    /// BGRA, sampling every n-th pixel and row when the full size exceeds
    /// <paramref name="budget"/>.</summary>
    private static SKImage? DecodePixels(ReadOnlySpan<byte> data, int width, int height, int stride, uint format, long budget, out string? failure)
    {
        failure = null;
        // 256 entries is the upper limit the count check allows, so the stackalloc is always large
        // enough.
        Span<uint> palette = stackalloc uint[256];
        int paletteCount = 0;
        if ((format & EmfPlusPixelFormat.IndexedFlag) != 0)
        {   // Palette: flags, entry count, then the ARGB entries.
            if (data.Length < 8) { failure = "image-palette"; return null; }
            var count = Le.U32(data, 4);
            // The count is widened to long before multiplying, so a huge count cannot wrap and
            // pass the range check.
            if (count is 0 or > 256 || !Le.InRange(8, count * 4L, data.Length)) { failure = "image-palette"; return null; }
            paletteCount = (int)count;
            for (int i = 0; i < paletteCount; i++)
                palette[i] = Le.U32(data, 8 + i * 4);
            data = data[(8 + paletteCount * 4)..];
        }
        int bitsPerPixel = EmfPlusPixelFormat.BitsPerPixel(format);
        int rowBytes = (int)(((long)width * bitsPerPixel + 7) / 8);
        // The last row needs only rowBytes, not a full stride, so data ending just after the final
        // pixel is accepted.
        if (stride < rowBytes || (long)stride * (height - 1) + rowBytes > data.Length)
        { failure = "image-pixels-short"; return null; }
        int step = 1;
        while ((long)Math.Max(1, width / step) * Math.Max(1, height / step) > budget && step < 262144) step++;
        int outWidth = Math.Max(1, width / step);
        int outHeight = Math.Max(1, height / step);
        bool hasAlpha = paletteCount > 0
            ? PaletteHasAlpha(palette[..paletteCount])
            : PixelsHaveAlpha(data, format, stride, rowBytes, height);
        var alphaType = !hasAlpha ? SKAlphaType.Opaque
            : format == EmfPlusPixelFormat.Pargb32 ? SKAlphaType.Premul : SKAlphaType.Unpremul;
        var bitmap = new SKBitmap(new SKImageInfo(outWidth, outHeight, SKColorType.Bgra8888, alphaType));
        try
        {
            var pixels = MemoryMarshal.Cast<byte, uint>(bitmap.GetPixelSpan());
            // With no palette this is still a span of one element, so the Indexed lookups' clamp
            // to lastIndex stays non-negative.
            var rowPalette = palette[..Math.Max(paletteCount, 1)];
            for (int y = 0; y < outHeight; y++)
                ConvertRow(data.Slice(y * step * stride, rowBytes), format, rowPalette, pixels.Slice(y * outWidth, outWidth), step);
            bitmap.SetImmutable();
            return SKImage.FromBitmap(bitmap);
        }
        finally { bitmap.Dispose(); }
    }

    /// <summary>True when any palette entry is not fully opaque.</summary>
    private static bool PaletteHasAlpha(ReadOnlySpan<uint> palette)
    {
        foreach (var entry in palette)
            if (entry < 0xFF00_0000u) return true;
        return false;
    }

    /// <summary>True if any source pixel of <paramref name="format"/> is not fully opaque.
    /// Only formats with an alpha channel are checked; <see cref="EmfPlusPixelFormat.Argb1555"/>'s
    /// one-bit alpha is tested in the high byte of each 16-bit pixel.</summary>
    private static bool PixelsHaveAlpha(ReadOnlySpan<byte> data, uint format, int stride, int rowBytes, int height)
    {
        if (format is not (EmfPlusPixelFormat.Argb1555 or EmfPlusPixelFormat.Pargb32 or EmfPlusPixelFormat.Argb32))
            return false;
        int first, step; byte mask;
        // The alpha byte sits at offset 1 of each little-endian 16-bit pixel, or offset 3 of a
        // 32-bit pixel.
        if (format is EmfPlusPixelFormat.Argb1555) { first = 1; step = 2; mask = 0x80; }
        else { first = 3; step = 4; mask = 0xFF; }
        for (int y = 0; y < height; y++)
        {
            var row = data.Slice(y * stride, rowBytes);
            for (int j = first; j < row.Length; j += step)
                if ((row[j] & mask) != mask) return true;
        }
        return false;
    }

    /// <summary>Converts one source row to <c>0xAARRGGBB</c> longwords, taking every
    /// <paramref name="step"/>-th pixel. Palette-indexed pixels are looked up as stored,
    /// 16/24bpp pixels get the channel packing the GDI formats define, and 32bpp ARGB/PARGB
    /// pixels pass through unchanged.</summary>
    private static void ConvertRow(ReadOnlySpan<byte> row, uint format, ReadOnlySpan<uint> palette, Span<uint> dest, int step)
    {   // Fast paths at full resolution: 32bpp ARGB/PARGB rows are already BGRA in memory.
        int width = dest.Length;
        // The cast reinterprets the row bytes as uint in machine byte order, so this matches
        // Le.U32 only on little-endian hosts.
        if (step == 1 && (format == EmfPlusPixelFormat.Pargb32 || format == EmfPlusPixelFormat.Argb32))
        {
            var src = MemoryMarshal.Cast<byte, uint>(row);
            src[..width].CopyTo(dest);
            return;
        }
        if (step == 1 && format == EmfPlusPixelFormat.Rgb32)
        {   // X is a pad byte: force alpha 255.
            DibDecoder.Bgrx32ToBgra(MemoryMarshal.Cast<byte, uint>(row), dest);
            return;
        }
        if (step == 1 && format == EmfPlusPixelFormat.Rgb24)
        {
            DibDecoder.Bgr24ToBgra(row, dest);
            return;
        }
        // Palette indices past the last entry are clamped to it rather than read out of range.
        int lastIndex = palette.Length - 1;
        for (int x = 0; x < width; x++)
        {
            int px = x * step;
            int di = x;
            uint v = format switch
            {
                EmfPlusPixelFormat.Pargb32 or EmfPlusPixelFormat.Argb32 => Le.U32(row, px * 4),
                EmfPlusPixelFormat.Rgb32 => Le.U32(row, px * 4) | 0xFF00_0000u,
                EmfPlusPixelFormat.Rgb24 => 0xFF00_0000u
                    | (uint)row[px * 3 + 2] << 16 | (uint)row[px * 3 + 1] << 8 | row[px * 3],
                EmfPlusPixelFormat.Gray16 => GrayToArgb(row[px * 2 + 1]),
                EmfPlusPixelFormat.Rgb555 => Rgb555ToArgb(Le.U16(row, px * 2), forceOpaque: true),
                EmfPlusPixelFormat.Argb1555 => Rgb555ToArgb(Le.U16(row, px * 2), forceOpaque: false),
                EmfPlusPixelFormat.Rgb565 => Rgb565ToArgb(Le.U16(row, px * 2)),
                EmfPlusPixelFormat.Indexed8 => palette[Math.Min(row[px], lastIndex)],
                EmfPlusPixelFormat.Indexed4 => palette[Math.Min(row[px >> 1] >> (((px & 1) == 0 ? 4 : 0)) & 0xF, lastIndex)],
                EmfPlusPixelFormat.Indexed1 => palette[Math.Min(row[px >> 3] >> (7 - (px & 7)) & 1, lastIndex)],
                _ => 0, // unreachable: callers gate on IsSupported
            };
            dest[di] = v;
        }
    }

    private static uint GrayToArgb(byte value) => 0xFF000000u | (uint)value << 16 | (uint)value << 8 | value;

    /// <summary><c>x * 255 / 31</c> in uint, truncating.</summary>
    private static uint Expand5(uint value) => value * 255 / 31;

    /// <summary>
    /// In ARGB1555 the top bit is a one-bit alpha, so it maps only to 0 or 255; RGB555 ignores that
    /// bit.
    /// </summary>
    private static uint Rgb555ToArgb(ushort value, bool forceOpaque) =>
        (forceOpaque || (value & 0x8000) != 0 ? 0xFF000000 : 0)
        | Expand5((uint)(value >> 10 & 31)) << 16 | Expand5((uint)(value >> 5 & 31)) << 8 | Expand5(value & 31u);

    /// <summary>5-bit/6-bit → 8-bit for Rgb565: blue/red use the 5-bit path, the 6-bit
    /// green divides by 63; always opaque.</summary>
    private static uint Rgb565ToArgb(ushort value) =>
        0xFF000000 | Expand5((uint)(value >> 11 & 31)) << 16 | (uint)((value >> 5 & 63) * 255) / 63 << 8 | Expand5(value & 31u);
}
