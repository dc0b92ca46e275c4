/*
 * Replays the bitmap records of a metafile onto a Skia canvas and runs the top-level playback loop
 * that feeds them. Play walks document.Records in order and keeps its position in recordIndex.
 * PlayDibits and PlayTransparentBlt then pick a path for each record: a pattern fill, deferral
 * into pendingBlt to wait for the other half of a mask pair, a merged mask pair, or a direct draw.
 * Every image draw here ends in DrawImageRect, which clips the source span per axis and places the
 * image through the canvas matrix. Decoded images are cached in imageCache by record offset and a
 * slot number for each use. Each new decode is bounded by the pixel budget still left after the
 * images the cache already holds.
 */
using System.Runtime.InteropServices;
using Lornetec.Metafile.Dib;
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;
using Lornetec.Metafile.Wmf;
using SkiaSharp;
using Lornetec.Metafile.Abstractions;

namespace Lornetec.Metafile.Playback;

/// <summary>Host-independent replay of an EMF or WMF record stream.</summary>
internal sealed partial class EmfPlayer : IDisposable
{
    /// <summary>
    /// Draws a blit in which source pixels equal to blt.Operation become transparent. Any open XOR
    /// bracket and pending half-blit are settled first, so earlier deferred output lands beneath
    /// this image. The keyed image is cached in slot 4 under the record offset, so replaying the
    /// record skips both the decode and the key-out pass. A failed decode is stored as null too.
    /// </summary>
    private void PlayTransparentBlt(EmfBltRecord blt, in MetafileRecord @record)
    {
        AbandonXorBracket();
        FlushPendingBlt();
        EmfDib source = blt.Source;
        if (!source.IsPresent)
        {
            return;
        }
        if (!imageCache.TryGet(@record.Offset, 4, out SKImage image))
        {
            MetafileLimits limits = RemainingDecodeLimits();
            using SKImage decoded = limits != null ? DibDecoder.Decode(source.Info, source.Bits, source.Usage, State.Palette, limits, DibAlphaMode.Opaque, null) : null;
            image = decoded == null ? null : KeyOutColour(decoded, blt.Operation);
            imageCache.Set(@record.Offset, 4, image, default);
        }
        if (image == null)
        {
            result.Note("dib-undecodable");
            return;
        }
        SKRect sourceRect = SourceRect(blt.SrcTransform, blt.XSrc, blt.YSrc, blt.CxSrc, blt.CySrc);
        DrawImageRect(image, sourceRect, DibSize(source, image), blt.XDest, blt.YDest, blt.CxDest, blt.CyDest, SKBlendMode.SrcOver, 255);
    }

    private static SKImage KeyOutColour(SKImage image, uint colorRef)
    {
        // Swaps the low byte with bits 16–23 and forces alpha to 255, giving the word a Bgra8888
        // pixel reads as. Example: 0x00FF0000 becomes 0xFF0000FF. The source was decoded opaque,
        // so matching pixels carry alpha 255 too.
        uint color = 0xFF000000u | ((colorRef & 0xFFu) << 16) | (colorRef & 0xFF00u) | ((colorRef >> 16) & 0xFFu);
        using SKBitmap bitmap = new SKBitmap(new SKImageInfo(image.Width, image.Height, SKColorType.Bgra8888, SKAlphaType.Premul));
        if (!image.ReadPixels(bitmap.Info, bitmap.GetPixels(), bitmap.RowBytes, 0, 0))
        {
            return null;
        }
        // Each pixel is compared as one 32-bit word. Only exact matches are cleared, to zero,
        // which is a fully transparent premultiplied pixel; near colours stay.
        Span<uint> span = MemoryMarshal.Cast<byte, uint>(bitmap.GetPixelSpan());
        for (int i = 0; i < span.Length; i++)
        {
            if (span[i] == color)
            {
                span[i] = 0u;
            }
        }
        bitmap.SetImmutable();
        return SKImage.FromBitmap(bitmap);
    }

    /// <summary>
    /// Routes a DIB record. Records inside a path bracket draw nothing, and pattern-only stretches
    /// become PatBlt. The two mask raster operations may be deferred or paired, and anything else
    /// is drawn at once.
    /// </summary>
    private void PlayDibits(EmfDibitsRecord dibits, in MetafileRecord @record)
    {
        if (inPathBracket)
        {
            return;
        }
        // With no bitmap, or with a stretch whose raster operation does not read the source, only
        // the stretch variant paints, as a pattern fill of the destination. The non-stretch
        // variant has nothing to draw.
        if (!dibits.Source.IsPresent || dibits.IsStretch && RopIgnoresSource(dibits.Rop))
        {
            if (dibits.IsStretch)
            {
                PatBlt(dibits.Rop, dibits.XDest, dibits.YDest, dibits.CxDest, dibits.CyDest);
            }
            return;
        }
        // Only the stretch variant's own Rop is used; the other variant always takes 13369376.
        uint rop = (dibits.IsStretch ? dibits.Rop : 13369376u);
        // Inside an XOR bracket, the 8913094 operation may be held back by TryDeferSourceMask.
        // Because of the && order, deferral is only tried when the rop matches and a bracket is
        // open.
        if (rop == 8913094 && InXorBracket() && TryDeferSourceMask(dibits.Source, in @record, dibits.XDest, dibits.YDest, dibits.CxDest, dibits.CyDest))
        {
            return;
        }
        // These two operations are the halves of a mask pair. If a matching other half is pending,
        // both are drawn as one transparent image. Otherwise any older pending blit is flushed,
        // this record becomes the new pending half, and nothing is drawn now.
        if (rop is 8913094 or 15597702)
        {
            if (TryDrawMaskPair(rop, dibits.XDest, dibits.YDest, dibits.CxDest, dibits.CyDest, in @record))
            {
                return;
            }
            FlushPendingBlt();
            pendingBlt = new PendingBlt(recordIndex, rop, dibits.XDest, dibits.YDest, dibits.CxDest, dibits.CyDest, WorldToDevice);
            return;
        }
        // Any other operation settles deferred work first, so earlier output keeps its order
        // beneath this one.
        AbandonXorBracket();
        FlushPendingBlt();
        DrawDibits(dibits, in @record, BlendModeForRop(rop));
    }

    /// <summary>
    /// A non-stretch record goes to DrawDibitsBand when two things hold: its header validates
    /// against its scan count, where Validate returning null means it passed, and it covers only
    /// part of the rows, through a start above zero or fewer scans than the height. Every other
    /// case decodes the whole bitmap into cache slot 0.
    /// </summary>
    private void DrawDibits(EmfDibitsRecord dibits, in MetafileRecord @record, SKBlendMode blendMode)
    {
        EmfDib source = dibits.Source;
        if (!dibits.IsStretch
            && DibHeader.Validate(source.Info, source.Bits.Length, source.Usage, options.Limits, out DibInfo info, (int)Math.Min(dibits.ScanCount, int.MaxValue)) == null
            && (dibits.StartScan != 0 || dibits.ScanCount < info.Height))
        {
            DrawDibitsBand(source, @record.Offset, in info, dibits.StartScan, dibits.ScanCount, dibits.XSrc, dibits.YSrc, dibits.CxSrc, dibits.CySrc, dibits.XDest, dibits.YDest, blendMode);
            return;
        }
        SKImage image = DecodeCachedDib(source.Info, source.Bits, source.Usage, @record.Offset, 0, DibAlphaMode.Opaque);
        if (image == null)
        {
            result.Note("dib-undecodable");
            return;
        }
        // For bottom-up bitmaps, DibSourceRect flips y, so the rectangle counts image rows from
        // the top.
        var (sourceRect, sourceSize) = DibSourceRect(source, dibits.XSrc, dibits.YSrc, dibits.CxSrc, dibits.CySrc, image);
        DrawImageRect(image, sourceRect, sourceSize, dibits.XDest, dibits.YDest, dibits.CxDest, dibits.CyDest, blendMode, 255);
    }

    /// <summary>
    /// Draws a band of scans from a bottom-up, unencoded bitmap. A copy of the header gets its
    /// height rewritten to the band's row count, so the bits decode as a bitmap of just those rows;
    /// the result is cached in slot 5. Top-down, encoded, empty or out-of-range bands are only
    /// noted.
    /// </summary>
    private void DrawDibitsBand(EmfDib source, int offset, in DibInfo full, uint startScan, uint scanCount, int xSrc, int ySrc, int cxSrc, int cySrc, int xDest, int yDest, SKBlendMode blendMode)
    {
        if (full.TopDown || full.IsEncoded || scanCount == 0 || startScan >= (uint)full.Height)
        {
            result.Note("setdibitstodevice-banded");
            return;
        }
        // Clamps to the rows left above startScan. Example: height 100, startScan 90 and scanCount
        // 30 give 10.
        int rows = (int)Math.Min(scanCount, (uint)full.Height - startScan);
        if (!imageCache.TryGet(offset, 5, out SKImage image))
        {
            byte[] header = source.Info.ToArray();
            // Depending on this header check, the height is written as a 16-bit value at byte 6 or
            // as a 32-bit value at byte 8. ToArray made a copy, so source.Info is left as it was.
            if (Le.U32((ReadOnlySpan<byte>)header, 0) == 12u)
            {
                BitConverter.TryWriteBytes(header.AsSpan(6, 2), (ushort)rows);
            }
            else
            {
                BitConverter.TryWriteBytes(header.AsSpan(8, 4), rows);
            }
            MetafileLimits limits = RemainingDecodeLimits();
            image = limits != null ? DibDecoder.Decode((ReadOnlySpan<byte>)header, source.Bits, source.Usage, State.Palette, limits, DibAlphaMode.Opaque, null) : null;
            imageCache.Set(offset, 5, image, default);
        }
        if (image == null)
        {
            result.Note("dib-undecodable");
            return;
        }
        // Band rows count up from startScan, and ySrc is in full-bitmap scans, so the top within
        // the band image is startScan + rows - ySrc - cySrc. Example: startScan 20, rows 30, ySrc
        // 25 and cySrc 10 give 15.
        int top = (int)((long)startScan + rows) - ySrc - cySrc;
        // The destination size equals the source size because this variant copies without
        // stretching.
        DrawImageRect(image, SKRect.Create(xSrc, top, cxSrc, cySrc), new SKSize(full.Width, rows), xDest, yDest, cxSrc, cySrc, blendMode, 255);
    }

    /// <summary>
    /// If the header fails validation, the coordinates are used as given against the decoded
    /// image's size. Encoded bitmaps are not flipped. For a bottom-up bitmap, top = Height - ySrc -
    /// cySrc; for example, height 100, ySrc 10 and cySrc 20 give 70.
    /// </summary>
    private (SKRect, SKSize) DibSourceRect(EmfDib source, int xSrc, int ySrc, int cxSrc, int cySrc, SKImage image)
    {
        if (DibHeader.Validate(source.Info, source.Bits.Length, source.Usage, options.Limits, out DibInfo info, -1) != null)
        {
            return (SKRect.Create(xSrc, ySrc, cxSrc, cySrc), new SKSize(image.Width, image.Height));
        }
        if (info.IsEncoded)
        {
            return (SKRect.Create(xSrc, ySrc, cxSrc, cySrc), new SKSize(info.Width, info.Height));
        }
        int top = (info.TopDown ? ySrc : (info.Height - ySrc - cySrc));
        return (SKRect.Create(xSrc, top, cxSrc, cySrc), new SKSize(info.Width, info.Height));
    }

    /// <summary>
    /// Decodes once per record offset and slot, and later calls return the cached image. A spent
    /// budget yields null, which is stored like any other result.
    /// </summary>
    private SKImage DecodeCachedDib(ReadOnlySpan<byte> info, ReadOnlySpan<byte> bits, DibColorUsage usage, int offset, int slot, DibAlphaMode alphaMode)
    {
        if (!imageCache.TryGet(offset, slot, out SKImage image))
        {
            MetafileLimits limits = RemainingDecodeLimits();
            image = ((limits == null) ? null : DibDecoder.Decode(info, bits, usage, State.Palette, limits, alphaMode, null));
            imageCache.Set(offset, slot, image, default);
        }
        return image;
    }

    /// <summary>
    /// Caps the next decode at the smaller of two values: the per-image pixel budget, and what the
    /// aggregate budget leaves after the images the cache's ledger already holds. Example:
    /// aggregate 10,000,000, held 9,000,000 and per-image 4,000,000 give 1,000,000. When nothing
    /// remains it notes decode-budget and returns null, which every caller here treats as no image.
    /// </summary>
    private MetafileLimits RemainingDecodeLimits()
    {
        MetafileLimits limits = options.Limits;
        long remaining = limits.AggregateDecodePixelBudget - imageCache.Ledger.Held;
        if (remaining <= 0)
        {
            result.Note("decode-budget");
            return null;
        }
        // When the remainder covers a full per-image budget, options.Limits is returned as is.
        if (remaining >= limits.DecodePixelBudget)
        {
            return limits;
        }
        MetafileLimits reduced = limits.am();
        reduced.DecodePixelBudget = remaining;
        return reduced;
    }

    /// <summary>
    /// sourceRect and sourceSize are in the bitmap's header units. The clipped span is scaled by
    /// image size over sourceSize to get pixels, so a decoded image whose size differs from the
    /// header still maps correctly. The placement goes into the canvas matrix, and DrawImage then
    /// uses one rectangle for both source and destination.
    /// </summary>
    private void DrawImageRect(SKImage image, SKRect sourceRect, SKSize sourceSize, float xDest, float yDest, float cxDest, float cyDest, SKBlendMode blendMode, byte alpha)
    {
        // Each axis is clipped on its own. A span with zero extent, or one fully outside the
        // bitmap, draws nothing, and the destination start and extent are narrowed to match.
        if (!ClipSourceSpan(sourceRect.Left, sourceRect.Width, sourceSize.Width, ref xDest, ref cxDest, out float left, out float right) || !ClipSourceSpan(sourceRect.Top, sourceRect.Height, sourceSize.Height, ref yDest, ref cyDest, out float top, out float bottom))
        {
            return;
        }
        SKRect pixelRect = new SKRect(left * image.Width / sourceSize.Width, top * image.Height / sourceSize.Height, right * image.Width / sourceSize.Width, bottom * image.Height / sourceSize.Height);
        if (pixelRect.Width <= 0f || pixelRect.Height <= 0f || cxDest == 0f || cyDest == 0f)
        {
            return;
        }
        XgVx6pq4VUI();
        float scaleX = cxDest / pixelRect.Width;
        float scaleY = cyDest / pixelRect.Height;
        // Maps pixelRect onto the destination as x' = xDest + (x - pixelRect.Left) * scaleX. A
        // negative extent gives a negative scale, which mirrors the image.
        SKMatrix placement = SKMatrix.CreateScaleTranslation(scaleX, scaleY, xDest - pixelRect.Left * scaleX, yDest - pixelRect.Top * scaleY);
        // The placement is pre-concatenated onto the matrix EWsxAqjlv5Q returns, so it acts in
        // record coordinates before that transform.
        SetCanvasMatrix(EWsxAqjlv5Q().PreConcat(placement));
        fillPaint.Reset();
        fillPaint.IsAntialias = true;
        fillPaint.BlendMode = blendMode;
        // Only the alpha of this colour matters, as the image's overall opacity.
        fillPaint.Color = new SKColor(0, 0, 0, alpha);
        // Stretch mode 4, or shrinking on either axis, uses the configured halftone sampling.
        // Enlarging and 1:1 copies use nearest filtering.
        SKSamplingOptions sampling = ((State.StretchMode == 4u || Math.Abs(scaleX) < 1f || Math.Abs(scaleY) < 1f) ? options.HalftoneSampling : new SKSamplingOptions(SKFilterMode.Nearest));
        // The colour transform is not applied to bitmaps; it is only noted.
        if (options.ColorTransform != null)
        {
            result.Note("color-transform-on-bitmap");
        }
        canvas.DrawImage(image, pixelRect, pixelRect, sampling, fillPaint);
        result.ImagesDrawn++;
    }

    /// <summary>
    /// A negative extent counts leftward from start inclusive, so start 9 with extent -10 covers 0
    /// to 10. The span is clipped to [0, limit] and the destination is cut in the same proportion.
    /// Example: start 10, extent 20, limit 25, destStart 0 and destExtent 40 give scale 2, a source
    /// of 10–25 and a destination of 0–30.
    /// </summary>
    private static bool ClipSourceSpan(float start, float extent, float limit, ref float destStart, ref float destExtent, out float clippedStart, out float clippedEnd)
    {
        float low;
        float high;
        if (extent >= 0)
        {
            low = start;
            high = start + extent;
        }
        else
        {
            low = start + extent + 1f;
            high = start + 1f;
        }
        clippedStart = low;
        clippedEnd = high;
        if (!(clippedEnd > clippedStart) || destExtent == 0f || !(limit > 0f))
        {
            return false;
        }
        // destOrigin is the lower-coordinate end of the destination, whatever the sign of its
        // extent.
        float destOrigin = ((destExtent >= 0f) ? destStart : (destStart + destExtent));
        float scale = Math.Abs(destExtent) / (clippedEnd - clippedStart);
        float from = Math.Max(clippedStart, 0f);
        float to = Math.Min(clippedEnd, limit);
        if (!(to > from))
        {
            return false;
        }
        float destFrom = destOrigin + (from - clippedStart) * scale;
        float destTo = destOrigin + (to - clippedStart) * scale;
        clippedStart = from;
        clippedEnd = to;
        // When exactly one extent is negative the image is mirrored, so the destination restarts
        // at its far end with a negative extent to keep that flip.
        if (extent < 0f == destExtent < 0f)
        {
            destStart = destFrom;
            destExtent = destTo - destFrom;
        }
        else
        {
            destStart = destTo;
            destExtent = destFrom - destTo;
        }
        return true;
    }

    /// <summary>
    /// Pairs this record with the pending one when both use different mask operations over the same
    /// rectangle under the same world-to-device transform. The pending record's rop decides which
    /// mask value stays opaque. The merged image is cached in slot 3 under the second record's
    /// offset. On success pendingBlt is cleared, so the first half is not drawn again.
    /// </summary>
    private bool TryDrawMaskPair(uint rop, int xDest, int yDest, int cxDest, int cyDest, in MetafileRecord secondRecord)
    {
        if (pendingBlt is not { } pending
            || pending.Rop() == rop
            || pending.X != xDest
            || pending.Y() != yDest
            || pending.Cx() != cxDest
            || pending.Cy() != cyDest
            || pending.Transform() != WorldToDevice)
        {
            return false;
        }
        bool opaqueWhereDark = pending.Rop() == 8913094u;
        if (!imageCache.TryGet(secondRecord.Offset, 3, out SKImage merged))
        {
            // The first record is parsed again from the document through the index stored when it
            // was deferred.
            MetafileRecord firstRecord = document.Records[pending.RecordIndex()];
            ReadOnlySpan<byte> data = document.Data.Span;
            using SKImage mask = DecodeRecordSource(in firstRecord, data);
            using SKImage paint = DecodeRecordSource(in secondRecord, data);
            string reject;
            // Both halves must decode to one size and address the same source rectangle, so their
            // pixels line up one to one.
            if (mask != null && paint != null && mask.Width == paint.Width && mask.Height == paint.Height
                && RecordSourceRect(in firstRecord, mask) == RecordSourceRect(in secondRecord, paint))
            {
                merged = MergeMask(mask, paint, opaqueWhereDark, out reject);
            }
            else
            {
                merged = null;
                reject = "source";
            }
            // A rejected merge is noted and not cached; the caller then flushes the pending half
            // and defers this record.
            if (merged == null)
            {
                result.Note("mask-pair-rejected:" + reject);
                return false;
            }
            imageCache.Set(secondRecord.Offset, 3, merged, default);
        }
        if (merged == null)
        {
            return false;
        }
        pendingBlt = null;
        var (sourceRect, sourceSize) = RecordSourceRect(in secondRecord, merged);
        DrawImageRect(merged, sourceRect, sourceSize, xDest, yDest, cxDest, cyDest, SKBlendMode.SrcOver, 255);
        result.MaskPairs++;
        return true;
    }

    /// <summary>
    /// Decodes a record's bitmap by parsing its body again. WMF records use DecodeWmfDibImage,
    /// StretchDIBits uses the DIB record parser, and other EMF types use the blit parser. An absent
    /// bitmap or a spent budget gives null, and the caller disposes the result.
    /// </summary>
    private SKImage DecodeRecordSource(in MetafileRecord @record, ReadOnlySpan<byte> data)
    {
        if (@record.Family == RecordFamily.Wmf)
        {
            return DecodeWmfDibImage(in @record, data);
        }
        ReadOnlySpan<byte> body = @record.Slice(data);
        EmfRecordType type = (EmfRecordType)@record.Type;
        EmfDib source = type == EmfRecordType.StretchDIBits ? new EmfDibitsRecord(body, true).Source : new EmfBltRecord(body, type).Source;
        if (!source.IsPresent)
        {
            return null;
        }
        MetafileLimits limits = RemainingDecodeLimits();
        if (limits == null)
        {
            return null;
        }
        return DibDecoder.Decode(source.Info, source.Bits, source.Usage, State.Palette, limits, DibAlphaMode.Opaque, null);
    }

    /// <summary>
    /// Rebuilds the source rectangle and size the same way the direct drawing paths do, so two
    /// records can be compared and the merge placed by the second.
    /// </summary>
    private (SKRect, SKSize) RecordSourceRect(in MetafileRecord @record, SKImage image)
    {
        if (@record.Family == RecordFamily.Wmf)
        {
            return FitWmfDibMask(in @record, image);
        }
        ReadOnlySpan<byte> body = @record.Slice(document.Data.Span);
        EmfRecordType type = (EmfRecordType)@record.Type;
        if (type == EmfRecordType.StretchDIBits)
        {
            EmfDibitsRecord dibits = new EmfDibitsRecord(body, true);
            return DibSourceRect(dibits.Source, dibits.XSrc, dibits.YSrc, dibits.CxSrc, dibits.CySrc, image);
        }
        EmfBltRecord blt = new EmfBltRecord(body, type);
        return (SourceRect(blt.SrcTransform, blt.XSrc, blt.YSrc, blt.CxSrc, blt.CySrc), DibSize(blt.Source, image));
    }

    /// <summary>
    /// Clears paint pixels on the mask's transparent side. With opaqueWhereDark, mask pixels with
    /// all RGB bits set are cleared and the paint there must be zero. Otherwise mask zeros are
    /// cleared and the paint there must have all RGB bits set. Any other mask value, or a paint
    /// pixel breaking the rule, rejects the pair. reject names the reason and is empty on success.
    /// </summary>
    internal static SKImage MergeMask(SKImage mask, SKImage paint, bool opaqueWhereDark, out string? reject)
    {
        // Both bitmaps take the paint's size; the caller has already required the two sizes to
        // match.
        SKImageInfo info = new SKImageInfo(paint.Width, paint.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
        using SKBitmap maskBitmap = new SKBitmap(info);
        using SKBitmap paintBitmap = new SKBitmap(info);
        if (!mask.ReadPixels(info, maskBitmap.GetPixels(), maskBitmap.RowBytes, 0, 0) || !paint.ReadPixels(info, paintBitmap.GetPixels(), paintBitmap.RowBytes, 0, 0))
        {
            reject = "unreadable";
            return null;
        }
        uint expected = (uint)(opaqueWhereDark ? 0 : 16777215);
        Span<uint> maskPixels = MemoryMarshal.Cast<byte, uint>(maskBitmap.GetPixelSpan());
        Span<uint> paintPixels = MemoryMarshal.Cast<byte, uint>(paintBitmap.GetPixelSpan());
        for (int i = 0; i < paintPixels.Length; i++)
        {
            uint maskColor = maskPixels[i] & 0xFFFFFFu;
            if (maskColor != 0 && maskColor != 16777215)
            {
                reject = "mask-not-binary";
                return null;
            }
            if ((maskColor == 16777215) == opaqueWhereDark)
            {
                if ((paintPixels[i] & 0xFFFFFFu) != expected)
                {
                    reject = "image-not-complementary";
                    return null;
                }
                paintPixels[i] = 0u;
            }
        }
        paintBitmap.SetImmutable();
        reject = "";
        return SKImage.FromBitmap(paintBitmap);
    }

    /// <summary>
    /// frameSize is the picture in millimetres and deviceSize its device extent. deviceMatrix maps
    /// the frame rectangle onto frameDestination on top of the canvas's current matrix.
    /// </summary>
    public EmfPlayer(MetafileDocument doc, SKCanvas canvas, SKRect frameDestination, SKRect contentClip, IMetafileFonts fonts, MetafilePlayOptions options, MetafileImageCache images)
    {
        gAdxA97fGhq = new(ReferenceEqualityComparer.Instance);
        result = new MetafilePlayResult();
        resolutionCorrection = SKMatrix.Identity;
        State = new DcState();
        saved = new();
        transformDirty = true;
        cachedTransform = SKMatrix.Identity;
        kBmxg16VR0I = true;
        LEmxgYtjZwm = true;
        scratchPathBuilder = new SKPathBuilder();
        fillPaint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill };
        strokePaint = new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke };
        JAMxg7vGkla = new();
        ml7xgRrpkgG = new();
        hgwxgo9L5Tb = 64;
        kZixgnooHs1 = new();
        AkgxgpS6FtW = new();
        QaJxgSbDvOr = new(ReferenceEqualityComparer.Instance);
        dfQxgvHwmDr = new();
        A3exgapvAfN = new(ReferenceEqualityComparer.Instance);
        clipMaskSpans = new cHTIM7wECiTtoB2ePiAL();
        document = doc;
        this.canvas = canvas;
        fontProvider = fonts;
        this.options = options;
        imageCache = images;
        this.contentClip = contentClip;
        SKRect frame;
        SKMatrix m;
        if (doc.IsWmf)
        {
            WmfFrame value = WmfFrame.Of(doc).Value;
            deviceSize = value.DevicePx;
            // WMF frame sizes are pixels at 96 per inch converted to millimetres, so 960 px gives
            // 254 mm.
            frameSize = new SKSize(value.DevicePx.Width * 25.4f / 96f, value.DevicePx.Height * 25.4f / 96f);
            // The object table holds at least one slot and at most MaxObjectHandles, whatever the
            // header claims. A missing WMF header counts as zero.
            objects = new GdiObject[Math.Clamp(doc.WmfHeader?.NumberOfObjects ?? 0, 1, options.Limits.MaxObjectHandles)];
            frame = new SKRect(0f, 0f, value.DevicePx.Width, value.DevicePx.Height);
            deviceScale = 0.18666667f;
            SetWmfMapping(value);
        }
        else
        {
            EmfHeader header = doc.EmfFileHeader.Value;
            deviceSize = new SKSize(header.Device.Cx, header.Device.Cy);
            frameSize = new SKSize(header.Millimeters.Cx, header.Millimeters.Cy);
            objects = new GdiObject[Math.Clamp((int)header.Handles, 1, options.Limits.MaxObjectHandles)];
            frame = MetafilePlayer.DeviceFrame(doc);
            var (pixelsPerMmX, pixelsPerMmY) = MetafilePlayer.PixelsPerMm(header);
            // Unequal densities are replaced by their geometric mean, and resolutionCorrection
            // rescales each axis to it. Example: 4 and 16 px/mm give a mean of 8 and a correction
            // of 2 by 0.5.
            float pixelsPerMm = MathF.Sqrt(pixelsPerMmX * pixelsPerMmY);
            deviceScale = 0.04938889f * pixelsPerMm;
            if (pixelsPerMmX != pixelsPerMmY)
            {
                resolutionCorrection = SKMatrix.CreateScale(pixelsPerMm / pixelsPerMmX, pixelsPerMm / pixelsPerMmY);
            }
        }
        // Scales the frame to frameDestination and shifts it so frame.Left and frame.Top land on
        // frameDestination.Left and frameDestination.Top.
        m = SKMatrix.CreateScaleTranslation(frameDestination.Width / frame.Width, frameDestination.Height / frame.Height, frameDestination.Left - frame.Left * frameDestination.Width / frame.Width, frameDestination.Top - frame.Top * frameDestination.Height / frame.Height);
        deviceMatrix = canvas.TotalMatrix.PreConcat(m);
    }

    /// <summary>
    /// Applies the page transform after the world transform, and recomputes only when
    /// transformDirty is set. A non-finite result is noted and the last finite matrix, identity at
    /// first, is kept. The flag clears either way, so each change is noted once.
    /// </summary>
    private SKMatrix WorldToDevice
    {
        get
        {
            if (transformDirty)
            {
                SKMatrix matrix = State.PageTransform(deviceSize, frameSize).PreConcat(State.World);
                if (IsFiniteMatrix(matrix))
                {
                    cachedTransform = matrix;
                }
                else
                {
                    result.Note("transform-non-finite");
                }
                transformDirty = false;
            }
            return cachedTransform;
        }
    }

    /// <summary>
    /// Two canvas saves bracket the run. The outer one is restored in finally even if something
    /// throws. bodyClipSave records the count just inside the contentClip clip. recordIndex is a
    /// field because deferred blits store it to find their record again.
    /// </summary>
    public MetafilePlayResult Play()
    {
        fullMetaSave = canvas.Save();
        try
        {
            canvas.ClipRect(contentClip, SKClipOperation.Intersect, doAntialias: true);
            bodyClipSave = canvas.Save();
            ReadOnlySpan<byte> span = document.Data.Span;
            ReadOnlySpan<MetafileRecord> records = document.Records;
            for (recordIndex = 0; recordIndex < records.Length; recordIndex++)
            {
                MetafileRecord record = records[recordIndex];
                // WMF records go to PlayRecord without the validity check or the RecordsPlayed
                // count; other non-EMF families are skipped.
                if (record.Family != RecordFamily.Emf)
                {
                    if (record.Family == RecordFamily.Wmf)
                    {
                        PlayRecord(in record, span);
                    }
                    continue;
                }
                if (!record.IsValid)
                {
                    result.Note((record.Status == RecordStatus.Unknown) ? "unknown-record" : ("malformed:" + EmfRecordTypes.Name(record.Type)));
                    continue;
                }
                // Once ml7xgRrpkgG holds hgwxgo9L5Tb entries (64 from the constructor),
                // CollapseToSolidInk runs before the next record.
                if (ml7xgRrpkgG.Count >= hgwxgo9L5Tb)
                {
                    CollapseToSolidInk();
                }
                ReadOnlySpan<byte> body = record.Slice(span);
                EmfRecordType type = (EmfRecordType)record.Type;
                BeforeRecord(type, in record);
                // An exception from one record is noted and playback moves on, so a failed record
                // still counts in RecordsPlayed. Out-of-memory exceptions are not caught.
                try
                {
                    Dispatch(type, body, in record);
                }
                catch (Exception ex) when (!(ex is OutOfMemoryException))
                {
                    result.Note("player-error:" + EmfRecordTypes.Name(record.Type) + ":" + ex.GetType().Name);
                }
                result.RecordsPlayed++;
            }
            // FlushAll and Played are reached only when the loop finishes.
            FlushAll();
            result.Played = true;
            return result;
        }
        finally
        {
            // Restoring to the outer count also undoes the inner save and any saves that records
            // left open.
            canvas.RestoreToCount(fullMetaSave);
        }
    }
}
