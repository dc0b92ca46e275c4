/*
 * Emulates GDI raster operations on a vector SkiaSharp canvas, where the destination pixels cannot
 * be read back. A PATINVERT opens an XOR bracket whose black fills are held back; a matching
 * second PATINVERT turns them into brush-coloured fills clipped to the bracket. Clip, restore and
 * text records, or an incompatible fill, instead make the bracket literal and draw it with
 * Difference and Multiply blends. SRCAND and SRCPAINT blits are held as one pending blit so a mask
 * and image pair can be combined, and BeforeRecord flushes both deferrals before records that
 * would observe them.
 */
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Runtime.InteropServices;
using System.Text;

using Lornetec.Metafile.Abstractions;
using Lornetec.Metafile.Decoding;
using Lornetec.Metafile.Dib;
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.Model;

using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>
/// Apply pre-decoded records to a vector <see cref="SKCanvas"/>.
/// </summary>
internal sealed unsafe partial class EmfPlayer : IDisposable
{
    /// <summary>
    /// Point width used for cosmetic pens; it is internal so the other parts of this partial class
    /// can share it.
    /// </summary>
    internal const float CosmeticPenPoints = 0.14f;

    /// <summary>
    /// Result-note tags for WMF playback, public so callers can match the notes they read back.
    /// </summary>
    public const string WmfUnsupportedPrefix = "wmf-unsupported";
    public const string WmfNoFrame = "wmf-no-frame";

    /// <summary>
    /// Static, so the cache is shared by every player instance and every thread; the concurrent
    /// dictionary allows this.
    /// </summary>
    private static readonly ConcurrentDictionary<int, Encoding> encodings = new();

    /// <summary>
    /// Open XOR bracket, or null; it stays set after turning literal until the closing PATINVERT or
    /// a timeout clears it.
    /// </summary>
    private XorBracket? xorBracket;
    /// <summary>
    /// Cache of AnalyzePattern results keyed by image reference, so each pattern bitmap is read
    /// back only once per player.
    /// </summary>
    private readonly Dictionary<SKImage, (bool AllBlack, bool BlackOrWhite, float BlackFraction, ulong Hash)> patternStats = new();
    /// <summary>
    /// A SRCAND or SRCPAINT blit held back so a following blit can pair with it; at most one is
    /// pending at a time.
    /// </summary>
    private PendingBlt? pendingBlt;
    private readonly MetafileDocument document;
    private readonly SKCanvas canvas;
    private readonly IMetafileFonts fontProvider;
    private readonly MetafilePlayOptions options;
    private readonly MetafileImageCache imageCache;
    private readonly MetafilePlayResult result;
    private readonly SKRect destination;
    private readonly SKMatrix deviceMatrix;
    private readonly SKSize frameSize;
    private readonly SKSize deviceSize;
    private readonly float deviceScale;
    private readonly SKMatrix frameMatrix;

    private DcState State;
    private readonly List<DcState> saved = [];

    private GdiObject?[] objects;
    private bool mapModeChanged;
    private bool transformDirty;
    private SKMatrix cachedTransform;
    private int stateCounter;
    private int layerDepth;
    private bool worldTransformActive;
    private SKPathBuilder? pathBuilder;
    private bool inPathBracket;
    private bool skipDrawing;
    private bool figureOpen;
    private readonly SKPathBuilder scratchPathBuilder;
    private readonly SKPaint fillPaint;
    private readonly SKPaint strokePaint;
    private readonly List<SKPath> clipPaths = new();
    private readonly List<SKPath> metaClipPaths = new();
    private int clipSerial;
    private readonly List<IDisposable> disposables = new();
    private int recordIndex;
    private readonly Dictionary<(uint, SKColor, SKColor, bool), SKImage> hatchImages = new();
    private bool disposed;
    private readonly Dictionary<GdiFont, SKTypeface> typefaces = new();
    private readonly Dictionary<(GdiFont, int), SKTypeface> fallbackTypefaces = new();
    private readonly Dictionary<SKTypeface, SKFont> skFonts = new();
    private SKRegion? clipRegion;
    private readonly PlaybackScratch scratch;
    private SKPath? clipPath;

    /// <summary>
    /// Tests whether a ternary ROP's result depends on the source. Bit i of the index byte is the
    /// result for pattern*4 + source*2 + dest, so shifting by 2 lines up the source=1 outputs with
    /// the source=0 outputs. For PATCOPY, index 0xF0 gives 0x30 on both sides and the source is
    /// ignored; for SRCCOPY, 0xCC gives 0x33 against 0x00.
    /// </summary>
    private static bool RopIgnoresSource(uint rop)
    {
        uint index = (rop >> 16) & 0xFF;
        return ((index >> 2) & 0x33) == (index & 0x33);
    }

    /// <summary>
    /// Literal brackets are excluded, so deferral only happens while the bracket can still be
    /// resolved as a pair.
    /// </summary>
    private bool InXorBracket => xorBracket is { } bracket && !bracket.IsLiteral();

    /// <summary>
    /// Queues a fill inside an open bracket instead of drawing it and returns true. Any fill that
    /// is not black under the ROP2 turns the bracket literal and returns false, so the caller draws
    /// normally.
    /// </summary>
    private bool TryDeferXorFill(SKPath path, GdiBrush brush, uint? rop2 = null)
    {
        if (!InXorBracket)
        {
            return false;
        }

        uint effectiveRop2 = rop2 ?? State.Rop2;
        bool compatible = effectiveRop2 switch
        {
            1 => true,                                 // R2_BLACK
            9 => IsXorCompatibleBrush(brush, true),    // R2_MASKPEN
            13 => IsXorCompatibleBrush(brush, false),  // R2_COPYPEN
            _ => false,
        };
        if (!compatible)
        {
            AbandonXorBracket();
            return false;
        }

        // Under R2_BLACK the brush colour is irrelevant, so the fill is stored as solid black. The
        // brush origin is kept for the pattern-alignment check in CompleteXorBracket.
        GdiBrush deferredBrush = effectiveRop2 == 1 ? GdiBrush.Solid(SKColors.Black) : brush;
        xorBracket!.Fills.Add((path, deferredBrush, State.BrushOrigin));
        return true;
    }

    /// <summary>
    /// Solid brushes qualify only when pure black. Colour-pattern brushes of styles 5 and 6 qualify
    /// when every pixel is black, or, with allowWhite for the mask pen, black or white, because
    /// ANDing with white leaves the destination as it was.
    /// </summary>
    private bool IsXorCompatibleBrush(GdiBrush brush, bool allowWhite)
    {
        if (brush.Style == 0)
        {
            SKColor color = brush.Color;
            return (color.Red | color.Green | color.Blue) == 0;
        }

        if (brush.Style is not (5u or 6u) || brush.MonoPattern || brush.Pattern is not { } pattern)
        {
            return false;
        }

        var stats = GetPatternStats(pattern);
        return allowWhite ? stats.BlackOrWhite : stats.AllBlack;
    }

    private (bool AllBlack, bool BlackOrWhite, float BlackFraction, ulong Hash) GetPatternStats(SKImage pattern)
    {
        if (!patternStats.TryGetValue(pattern, out var stats))
        {
            stats = AnalyzePattern(pattern);
            patternStats[pattern] = stats;
        }
        return stats;
    }

    /// <summary>
    /// Non-pattern brushes count as fully black (1), so CompleteXorBracket draws their fills
    /// opaque.
    /// </summary>
    private float PatternBlackFraction(GdiBrush brush)
    {
        if (brush.Style is not (5u or 6u) || brush.MonoPattern || brush.Pattern is not { } pattern)
        {
            return 1f;
        }
        return GetPatternStats(pattern).BlackFraction;
    }

    /// <summary>
    /// Two pattern fills blend as one when their images match in size and content (same reference
    /// or same hash) and their origins differ by whole tiles. For example, with width 8, X origins
    /// 3 and 11 differ by -8, and -8 % 8 is 0. The long casts keep the subtraction from
    /// overflowing.
    /// </summary>
    private bool PatternsAlign(GdiBrush first, PointL firstOrigin, GdiBrush second, PointL secondOrigin)
    {
        if (first.Pattern is not { } firstPattern ||
            second.Pattern is not { } secondPattern ||
            firstPattern.Width != secondPattern.Width ||
            firstPattern.Height != secondPattern.Height)
        {
            return false;
        }

        if (!ReferenceEquals(firstPattern, secondPattern) &&
            GetPatternStats(firstPattern).Hash != GetPatternStats(secondPattern).Hash)
        {
            return false;
        }

        return ((long)firstOrigin.X - secondOrigin.X) % firstPattern.Width == 0 &&
            ((long)firstOrigin.Y - secondOrigin.Y) % firstPattern.Height == 0;
    }

    /// <summary>
    /// Reads the image into BGRA premultiplied pixels and scans each one. Only the low 24 bits are
    /// compared against black and white, while the FNV-1a hash covers the full 32-bit value. A
    /// failed read reports neither black flag, a fraction of 1 and hash 0.
    /// </summary>
    private static (bool AllBlack, bool BlackOrWhite, float BlackFraction, ulong Hash) AnalyzePattern(SKImage image)
    {
        var info = new SKImageInfo(image.Width, image.Height, SKColorType.Bgra8888, SKAlphaType.Premul);
        using var bitmap = new SKBitmap(info);
        if (!image.ReadPixels(info, bitmap.GetPixels(), bitmap.RowBytes, 0, 0))
        {
            return (false, false, 1f, 0);
        }

        bool allBlack = true;
        bool blackOrWhite = true;
        int blackPixels = 0;
        int totalPixels = 0;
        ulong hash = 14695981039346656037; // FNV-1a offset basis
        foreach (uint pixel in MemoryMarshal.Cast<byte, uint>(bitmap.GetPixelSpan()))
        {
            uint rgb = pixel & 0xFFFFFF;
            allBlack &= rgb == 0;
            blackOrWhite &= rgb == 0 || rgb == 0xFFFFFF;
            if (rgb == 0)
            {
                blackPixels++;
            }
            totalPixels++;
            hash = (hash ^ pixel) * 1099511628211; // FNV-1a prime
        }

        // An image with no pixels keeps both flags true and reports a fraction of 1.
        float fraction = totalPixels > 0 ? (float)blackPixels / totalPixels : 1f;
        return (allBlack, blackOrWhite, fraction, hash);
    }

    /// <summary>
    /// Turns an open bracket literal: it draws the opening XOR pass now and replays the deferred
    /// fills with Multiply, so the later closing PATINVERT can be drawn as a second Difference
    /// pass.
    /// </summary>
    private void AbandonXorBracket()
    {
        XorBracket? bracket = xorBracket;
        if (bracket == null || bracket.IsLiteral())
        {
            return;
        }

        result.Note("xor-bracket-literal");
        bracket.SetLiteral(true);
        DrawXorPass(bracket);
        if (bracket.Fills.Count == 0)
        {
            return;
        }

        ApplyClip();
        SetCanvasMatrix(deviceMatrix);
        foreach (var (path, brush, _) in bracket.Fills)
        {
            ConfigureBrushPaint(brush, SKMatrix.Identity, fillPaint, false);
            // Solid fills keep their colour, which is black for every deferred solid fill; pattern
            // fills get black as the paint colour alongside the shader from ConfigureBrushPaint.
            fillPaint.Color = brush.Style == 0 ? brush.Color : SKColors.Black;
            fillPaint.BlendMode = SKBlendMode.Multiply;
            canvas.DrawPath(path, fillPaint);
        }
        bracket.Fills.Clear();
    }

    /// <summary>
    /// Draws one PATINVERT as the bracket brush blended with Difference over the bracket path, in
    /// device space.
    /// </summary>
    private void DrawXorPass(XorBracket bracket)
    {
        ApplyClip();
        SetCanvasMatrix(deviceMatrix);
        ConfigureBrushPaint(bracket.Brush(), SKMatrix.Identity, fillPaint, false);
        fillPaint.BlendMode = SKBlendMode.Difference;
        canvas.DrawPath(bracket.Path(), fillPaint);
    }

    /// <summary>
    /// The first PATINVERT only opens a bracket. The second one closes it when its bounds nearly
    /// equal the opening bounds and it uses the same brush.
    /// </summary>
    private void HandlePatInvert(SKPath path)
    {
        if (xorBracket == null)
        {
            xorBracket = new XorBracket(path, State.Brush, recordIndex);
            return;
        }

        SKRect open = xorBracket.Path().Bounds;
        SKRect close = path.Bounds;
        bool matches = NearlyEqual(open.Left, close.Left) &&
            NearlyEqual(open.Top, close.Top) &&
            NearlyEqual(open.Right, close.Right) &&
            NearlyEqual(open.Bottom, close.Bottom) &&
            xorBracket.Brush().SameAs(State.Brush);

        if (xorBracket.IsLiteral())
        {
            // A literal bracket already drew its first pass, so only the closing pass is drawn; on
            // a mismatch the pass uses this record's own path and brush.
            DrawXorPass(matches ? xorBracket : new XorBracket(path, State.Brush, recordIndex));
            xorBracket = null;
            return;
        }

        if (matches)
        {
            CompleteXorBracket(xorBracket, true);
            xorBracket = null;
            return;
        }

        // A mismatched PATINVERT resolves the old bracket as unmatched and opens a new bracket at
        // this record.
        CompleteXorBracket(xorBracket, false);
        xorBracket = new XorBracket(path, State.Brush, recordIndex);
    }

    /// <summary>
    /// Resolves deferred fills clipped to the bracket path. A matched bracket paints them with the
    /// bracket brush; an unmatched one paints them plain black.
    /// </summary>
    private void CompleteXorBracket(XorBracket bracket, bool matched)
    {
        if (matched)
        {
            result.XorBrackets++;
        }
        else
        {
            result.Note("unmatched-xor-bracket");
        }

        if (bracket.Fills.Count == 0)
        {
            return;
        }

        ApplyClip();
        int saveCount = canvas.Save();
        try
        {
            SetCanvasMatrix(deviceMatrix);
            canvas.ClipPath(bracket.Path(), SKClipOperation.Intersect, true);
            if (matched)
            {
                ConfigureBrushPaint(bracket.Brush(), SKMatrix.Identity, fillPaint, false);
            }
            else
            {
                fillPaint.Reset();
                fillPaint.IsAntialias = true;
                fillPaint.Color = SKColors.Black;
            }
            fillPaint.BlendMode = SKBlendMode.SrcOver;

            // Fills whose pattern is only partly black are approximated as translucency. For
            // example, a black fraction of 0.5 gives a layer alpha of round(127.5) = 128.
            // Unmatched brackets always use a fraction of 1, so all their fills stay opaque.
            var opaquePaths = new List<SKPath>();
            var partialPaths = new List<SKPath>();
            byte partialAlpha = 255;
            bool mixedPatterns = false;
            (GdiBrush Brush, PointL Origin)? firstPattern = null;
            foreach (var (path, brush, origin) in bracket.Fills)
            {
                float fraction = matched ? PatternBlackFraction(brush) : 1f;
                if (fraction >= 1f)
                {
                    opaquePaths.Add(path);
                    continue;
                }

                if (firstPattern is not { } first)
                {
                    firstPattern = (brush, origin);
                    partialAlpha = (byte)MathF.Round(fraction * 255f);
                }
                else if (!mixedPatterns && !PatternsAlign(first.Brush, first.Origin, brush, origin))
                {
                    // Partial patterns that do not tile together cannot share one alpha, so alpha
                    // falls back to 255 and every partial fill is drawn opaque.
                    result.Note("xor-bracket-mixed-patterns");
                    mixedPatterns = true;
                    partialAlpha = 255;
                }
                partialPaths.Add(path);
            }

            // When alpha is 255, the partial paths join the opaque ones. Otherwise they are drawn
            // once inside a single layer, so overlapping partial fills do not darken each other.
            IEnumerable<SKPath> solidPaths = partialAlpha != 255 ? opaquePaths : opaquePaths.Concat(partialPaths);
            foreach (SKPath path in solidPaths)
            {
                canvas.DrawPath(path, fillPaint);
            }

            if (partialAlpha != 255 && partialPaths.Count > 0)
            {
                using var layerPaint = new SKPaint { Color = SKColors.Black.WithAlpha(partialAlpha) };
                canvas.SaveLayer(layerPaint);
                foreach (SKPath path in partialPaths)
                {
                    canvas.DrawPath(path, fillPaint);
                }
                canvas.Restore();
            }
        }
        finally
        {
            canvas.RestoreToCount(saveCount);
        }
    }

    /// <summary>
    /// Records that change the clip, restore a DC or draw text force an open bracket literal. Every
    /// record may flush the pending blit unless KeepsPendingBlt lets it pass.
    /// </summary>
    private void BeforeRecord(EmfRecordType type, in MetafileRecord record)
    {
        bool breaksXorBracket = type is EmfRecordType.OffsetClipRgn
            or EmfRecordType.SetMetaRgn
            or EmfRecordType.ExcludeClipRect
            or EmfRecordType.IntersectClipRect
            or EmfRecordType.RestoreDC
            or EmfRecordType.SelectClipPath
            or EmfRecordType.ExtSelectClipRgn
            or EmfRecordType.ExtTextOutA
            or EmfRecordType.ExtTextOutW
            or EmfRecordType.PolyTextOutA
            or EmfRecordType.PolyTextOutW;
        FlushDeferred(breaksXorBracket, KeepsPendingBlt(type));
    }

    private void FlushDeferred(bool breaksXorBracket, bool keepsPendingBlt)
    {
        if (xorBracket != null)
        {
            // A bracket left open for more than 50000 records is closed without a match, or simply
            // dropped if it is already literal.
            if (recordIndex - xorBracket.StartIndex() > 50000)
            {
                if (!xorBracket.IsLiteral())
                {
                    CompleteXorBracket(xorBracket, false);
                }
                xorBracket = null;
            }
            else if (breaksXorBracket)
            {
                AbandonXorBracket();
            }
        }

        if (pendingBlt.HasValue && !keepsPendingBlt)
        {
            FlushPendingBlt();
        }
    }

    /// <summary>
    /// State changes and object management pass the pending blit through untouched. Blit records
    /// also pass, because PlayBlt decides itself whether to pair with the pending blit or flush it.
    /// </summary>
    private static bool KeepsPendingBlt(EmfRecordType type)
    {
        return type is EmfRecordType.SetBkMode
            or EmfRecordType.SetRop2
            or EmfRecordType.SetStretchBltMode
            or EmfRecordType.SetTextColor
            or EmfRecordType.SetBkColor
            or EmfRecordType.SelectObject
            or EmfRecordType.CreateBrushIndirect
            or EmfRecordType.DeleteObject
            or EmfRecordType.Comment
            or EmfRecordType.BitBlt
            or EmfRecordType.StretchBlt
            or EmfRecordType.StretchDIBits
            or EmfRecordType.SetIcmMode;
    }

    /// <summary>
    /// Clears the pending blit before drawing, so any flush reached during the draw finds nothing.
    /// The record is read again by index and drawn under the transform captured at deferral, and
    /// the live transform and its dirty flag are restored afterwards.
    /// </summary>
    private void FlushPendingBlt()
    {
        if (pendingBlt is not { } pending)
        {
            return;
        }
        pendingBlt = null;

        MetafileRecord record = document.Records[pending.RecordIndex()];
        ReadOnlySpan<byte> data = record.Slice(document.Data.Span);
        var type = (EmfRecordType)record.Type;

        SKMatrix previousTransform = cachedTransform;
        bool previousDirty = transformDirty;
        cachedTransform = pending.Transform();
        transformDirty = false;

        SKBlendMode blendMode = BlendModeForRop(pending.Rop());
        if (record.Family == RecordFamily.Wmf)
        {
            ReplayWmfBlt(in record, blendMode);
        }
        else if (type == EmfRecordType.StretchDIBits)
        {
            DrawStretchDib(new EmfDibitsRecord(data, true), in record, blendMode);
        }
        else
        {
            DrawBltImage(new EmfBltRecord(data, type), in record, blendMode);
        }

        cachedTransform = previousTransform;
        transformDirty = previousDirty;
    }

    /// <summary>
    /// Draws everything still deferred; an open non-literal bracket is resolved as unmatched.
    /// </summary>
    private void FlushAll()
    {
        FlushPendingBlt();
        if (xorBracket is { } bracket && !bracket.IsLiteral())
        {
            CompleteXorBracket(xorBracket, false);
            xorBracket = null;
        }
    }

    private void PlayBlt(EmfBltRecord blt, in MetafileRecord record)
    {
        if (skipDrawing)
        {
            return;
        }

        if (blt.Type == EmfRecordType.AlphaBlend)
        {
            PlayAlphaBlend(blt, in record);
            return;
        }

        if (blt.Type == EmfRecordType.TransparentBlt)
        {
            PlayTransparentBlt(blt, in record);
            return;
        }

        uint rop = blt.Operation;
        // With no source bitmap, or a ROP whose result ignores the source, the blit reduces to a
        // pattern fill.
        if (!blt.Source.IsPresent || RopIgnoresSource(rop))
        {
            PatBlt(rop, blt.XDest, blt.YDest, blt.CxDest, blt.CyDest);
            return;
        }

        // SRCAND
        if (rop == 0x008800C6 && InXorBracket &&
            TryDeferSourceMask(blt.Source, in record, blt.XDest, blt.YDest, blt.CxDest, blt.CyDest))
        {
            return;
        }

        // SRCAND or SRCPAINT
        if (rop is 0x008800C6 or 0x00EE0086)
        {
            if (TryPairWithPendingBlt(rop, blt.XDest, blt.YDest, blt.CxDest, blt.CyDest, in record))
            {
                return;
            }
            FlushPendingBlt();
            pendingBlt = new PendingBlt(recordIndex, rop, blt.XDest, blt.YDest, blt.CxDest, blt.CyDest, CurrentTransform());
            return;
        }

        AbandonXorBracket();
        FlushPendingBlt();
        DrawBltImage(blt, in record, BlendModeForRop(rop));
    }

    /// <summary>
    /// Returns false after abandoning the bracket when the source is missing, cannot be decoded or
    /// is not entirely black; PlayBlt then continues down its normal SRCAND path.
    /// </summary>
    private bool TryDeferSourceMask(EmfDib source, in MetafileRecord record, int x, int y, int width, int height)
    {
        SKImage? image = source.IsPresent
            ? DecodeDib(source.Info, source.Bits, source.Usage, record.Offset, 0, DibAlphaMode.Opaque)
            : null;
        if (image != null && AnalyzePattern(image).AllBlack)
        {
            return TryDeferXorFill(BltRectPath(x, y, width, height), GdiBrush.Solid(SKColors.Black), 1);
        }

        AbandonXorBracket();
        return false;
    }

    /// <summary>
    /// Maps common ROPs to the closest Skia blend mode. Approximated or unknown ROPs are noted in
    /// the result, and unknown ones draw as SRCCOPY.
    /// </summary>
    private SKBlendMode BlendModeForRop(uint rop)
    {
        switch (rop)
        {
            case 0x00CC0020: // SRCCOPY
                return SKBlendMode.SrcOver;
            case 0x00EE0086: // SRCPAINT
                result.Note("rop:SRCPAINT-alone");
                return SKBlendMode.Screen;
            case 0x008800C6: // SRCAND
                return SKBlendMode.Multiply;
            case 0x00660046: // SRCINVERT
                result.Note("rop:SRCINVERT");
                return SKBlendMode.Difference;
            default:
                result.Note($"rop:0x{rop:X8}");
                return SKBlendMode.SrcOver;
        }
    }

    /// <summary>
    /// 0x00AA0029 leaves the destination unchanged, so nothing is drawn and no deferral is flushed.
    /// </summary>
    private void PatBlt(uint rop, int x, int y, int width, int height)
    {
        switch (rop)
        {
            case 0x00AA0029: // destination unchanged
                return;
            case 0x005A0049: // PATINVERT
                FlushPendingBlt();
                HandlePatInvert(BltRectPath(x, y, width, height));
                return;
        }

        // BLACKNESS, pattern AND destination, PATCOPY
        if (rop is 0x00000042 or 0x00A000C9 or 0x00F00021 && InXorBracket)
        {
            uint rop2 = rop switch
            {
                0x00000042 => 1u,
                0x00A000C9 => 9u,
                _ => 13u,
            };
            // A null brush paints nothing, except for BLACKNESS, which needs no brush.
            if (State.Brush.IsNull && rop != 0x00000042)
            {
                return;
            }
            // If deferral is refused, the bracket is already literal and the fill is drawn
            // normally below.
            if (TryDeferXorFill(BltRectPath(x, y, width, height), State.Brush, rop2))
            {
                return;
            }
        }
        else
        {
            AbandonXorBracket();
        }

        FlushPendingBlt();
        ApplyClip();
        SetCanvasMatrix(WorldToDeviceMatrix());
        // Standardized swaps the edges when the width or height is negative.
        SKRect rect = SKRect.Create(x, y, width, height).Standardized;
        switch (rop)
        {
            case 0x00000042: // BLACKNESS
            case 0x00FF0062: // WHITENESS
                fillPaint.Reset();
                fillPaint.IsAntialias = true;
                fillPaint.Color = rop == 0x00000042 ? SKColors.Black : SKColors.White;
                break;
            case 0x00F00021: // PATCOPY
                if (State.Brush.IsNull)
                {
                    return;
                }
                ConfigureFillPaint(CurrentTransform(), false);
                fillPaint.BlendMode = SKBlendMode.SrcOver;
                break;
            case 0x00A000C9: // pattern AND destination
                if (State.Brush.IsNull)
                {
                    return;
                }
                ConfigureFillPaint(CurrentTransform(), false);
                fillPaint.BlendMode = SKBlendMode.Multiply;
                break;
            case 0x00550009: // DSTINVERT
                fillPaint.Reset();
                fillPaint.IsAntialias = true;
                fillPaint.Color = SKColors.White;
                fillPaint.BlendMode = SKBlendMode.Difference;
                break;
            default:
                result.Note($"rop:0x{rop:X8}");
                if (State.Brush.IsNull)
                {
                    return;
                }
                ConfigureFillPaint(CurrentTransform(), false);
                fillPaint.BlendMode = SKBlendMode.SrcOver;
                break;
        }
        canvas.DrawRect(rect, fillPaint);
    }

    /// <summary>
    /// Normalizes negative extents; for example x=10 with width=-4 gives left 6 and right 10.
    /// </summary>
    private SKPath BltRectPath(int x, int y, int width, int height)
    {
        return RectPath(new RectL(
            Math.Min(x, x + width),
            Math.Min(y, y + height),
            Math.Max(x, x + width),
            Math.Max(y, y + height)));
    }

    private void DrawBltImage(EmfBltRecord blt, in MetafileRecord record, SKBlendMode blendMode)
    {
        EmfDib source = blt.Source;
        SKImage? image = DecodeDib(source.Info, source.Bits, source.Usage, record.Offset, 0, DibAlphaMode.Opaque);
        if (image == null)
        {
            result.Note("dib-undecodable");
            return;
        }

        SKRect sourceRect = SourceRect(blt.SrcTransform, blt.XSrc, blt.YSrc, blt.CxSrc, blt.CySrc);
        DrawImage(image, sourceRect, DibSize(source, image), blt.XDest, blt.YDest, blt.CxDest, blt.CyDest, blendMode, 255);
    }

    /// <summary>
    /// Uses the width and height from the DIB header; if header validation reports a problem
    /// (non-null), it falls back to the decoded image size.
    /// </summary>
    private SKSize DibSize(EmfDib dib, SKImage image)
    {
        if (DibHeader.Validate(dib.Info, dib.Bits.Length, dib.Usage, options.Limits, out DibInfo info, -1) != null)
        {
            return new SKSize(image.Width, image.Height);
        }
        return new SKSize(info.Width, info.Height);
    }

    /// <summary>
    /// Maps both corners through the record's source transform; with identity, x=2, y=3, width 4
    /// and height 5 give (2,3)-(6,8). The rectangle is not standardized.
    /// </summary>
    private static SKRect SourceRect(XForm transform, int x, int y, int width, int height)
    {
        SKMatrix matrix = ToMatrix(transform);
        SKPoint topLeft = matrix.MapPoint(x, y);
        SKPoint bottomRight = matrix.MapPoint(x + width, y + height);
        return new SKRect(topLeft.X, topLeft.Y, bottomRight.X, bottomRight.Y);
    }

    private void PlayAlphaBlend(EmfBltRecord blt, in MetafileRecord record)
    {
        AbandonXorBracket();
        FlushPendingBlt();

        // The blend function packs the constant alpha into bits 16 to 23 and the per-pixel alpha
        // flag into bit 24. Per-pixel alpha decodes the DIB premultiplied, and the constant alpha
        // is applied on top in DrawImage.
        uint blendFunction = blt.Operation;
        byte constantAlpha = (byte)(blendFunction >> 16);
        bool sourceAlpha = ((blendFunction >> 24) & 1) != 0;
        EmfDib source = blt.Source;
        if (!source.IsPresent)
        {
            return;
        }

        SKImage? image = DecodeDib(
            source.Info,
            source.Bits,
            source.Usage,
            record.Offset,
            sourceAlpha ? 2 : 0,
            sourceAlpha ? DibAlphaMode.Premultiplied : DibAlphaMode.Opaque);
        if (image == null)
        {
            result.Note("dib-undecodable");
            return;
        }

        SKRect sourceRect = SourceRect(blt.SrcTransform, blt.XSrc, blt.YSrc, blt.CxSrc, blt.CySrc);
        DrawImage(image, sourceRect, DibSize(source, image), blt.XDest, blt.YDest, blt.CxDest, blt.CyDest, SKBlendMode.SrcOver, constantAlpha);
    }
}
