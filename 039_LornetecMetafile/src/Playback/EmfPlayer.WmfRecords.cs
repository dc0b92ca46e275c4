/*
 * Plays WMF records onto a Skia canvas by decoding each record's parameter bytes and changing
 * drawing state, the object table or the clip, or issuing a drawing call. PlayRecord validates a
 * record, classifies it for BeginCommand, strips the six-byte record header and hands the
 * parameters to ExecuteRecord, which switches on the record type. Created pens, brushes, fonts,
 * palettes and regions go into the objects array, and their positions there serve as the handles
 * that later select, delete, fill and clip records look up. Consecutive ExcludeClipRect records
 * build one pending region in clipMask, which PlayRecord flushes into the clip before any other
 * record type runs.
 */
using System.Collections.Concurrent;
using System.Text;
using Lornetec.Metafile.Abstractions;
using Lornetec.Metafile.Dib;
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;
using Lornetec.Metafile.Wmf;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>
/// Plays metafile records onto a Skia canvas. This part holds the record dispatch, the object table,
/// palette and region parsing, and clip-region handling.
/// </summary>
internal sealed partial class EmfPlayer : IDisposable
{
    // ---- dispatch ----

    private void PlayRecord(in MetafileRecord record, ReadOnlySpan<byte> data)
    {
        // The name is resolved before the validity check so that both the malformed-record note
        // and the error note can name the record.
        var typeName = WmfRecordTypes.Name((ushort)record.Type);

        if (!record.IsValid)
        {
            // Invalid records return here without reaching the RecordsPlayed increment, so only
            // valid records are counted, including ones whose execution throws.
            result.Note(record.Status == RecordStatus.Unknown ? "unknown-record" : "malformed:" + typeName);

            return;
        }

        // When ml7xgRrpkgG holds at least hgwxgo9L5Tb entries, CollapseToSolidInk runs before this
        // record is played.
        if (ml7xgRrpkgG.Count >= hgwxgo9L5Tb)
            CollapseToSolidInk();

        // The record type is narrowed to its 16-bit WMF function number before the switch.
        var type = (WmfRecordType)(ushort)record.Type;

        // A pending exclusion mask is applied before any record other than a further ExcludeClipRect.
        if (clipMask is not null && type is not WmfRecordType.ExcludeClipRect)
            FlushClipMask();

        // The two flags mark restore, clip and text records, and state-setting, object and blit
        // records, so that BeginCommand can treat each group differently.
        var resetsDraw = type is WmfRecordType.RestoreDC or WmfRecordType.SelectClipRegion or WmfRecordType.OffsetClipRgn
                              or WmfRecordType.ExcludeClipRect or WmfRecordType.IntersectClipRect or WmfRecordType.TextOut
                                or WmfRecordType.ExtTextOut;

        var resetsState = type is WmfRecordType.SetBkMode or WmfRecordType.SetRop2 or WmfRecordType.SetStretchBltMode
                             or WmfRecordType.SelectObject or WmfRecordType.DeleteObject or WmfRecordType.SetBkColor
                                or WmfRecordType.SetTextColor or WmfRecordType.CreateBrushIndirect or WmfRecordType.Escape
                               or WmfRecordType.BitBlt or WmfRecordType.DibBitBlt or WmfRecordType.StretchBlt
                               or WmfRecordType.DibStretchBlt or WmfRecordType.StretchDib;

        BeginCommand(resetsDraw, resetsState);

        try
        {
            // Six bytes are skipped to drop the WMF record header, which holds a 32-bit size and a
            // 16-bit function, so offset 0 of p is the first parameter; an OutOfMemoryException is
            // not caught and ends playback.
            ExecuteRecord(type, record.Slice(data)[6..], in record);
        }
        catch (Exception exception) when (exception is not OutOfMemoryException)
        {
            // A failing record is noted and playback continues with the next one.
            result.Note("player-error:" + typeName + ":" + exception.GetType().Name);
        }

        result.RecordsPlayed++;
    }

    /// <summary>
    /// WMF stores point parameters with y before x, so y is read at offset and x at offset + 2.
    /// </summary>
    private static SKPoint Point(ReadOnlySpan<byte> p, int offset) => new(Le.I16(p, offset + 2), Le.I16(p, offset));

    /// <summary>
    /// WMF rectangle parameters are stored in reverse order, bottom, right, top, left, so left is
    /// read at offset + 6 and bottom at offset.
    /// </summary>
    private static RectL ReadRect(ReadOnlySpan<byte> p, int offset) =>
        new(Le.I16(p, offset + 6), Le.I16(p, offset + 4), Le.I16(p, offset + 2), Le.I16(p, offset));

    /// <summary>
    /// Each case reads its fields at fixed byte offsets into p, the parameters without the record
    /// header; most WMF records list their parameters in reverse, so the last argument sits at
    /// offset 0.
    /// </summary>
    private void ExecuteRecord(WmfRecordType type, ReadOnlySpan<byte> p, in MetafileRecord record)
    {
        switch (type)
        {
            // ---- no-op ----
            case WmfRecordType.Eof:
            case WmfRecordType.RealizePalette:
            case WmfRecordType.SetRelAbs:
            case WmfRecordType.ResizePalette:
            case WmfRecordType.SetMapperFlags:
            case WmfRecordType.Escape:
                break;

            // ---- DC state ----
            case WmfRecordType.SetMapMode:
                ushort requestedMode = Le.U16(p, 0);

                // Mode numbers outside 1 to 8 are ignored and the current map mode stays; valid
                // modes also mark the transform for recomputation.
                if (requestedMode is >= 1 and <= 8)
                {
                    State.SetMapMode((MapMode)requestedMode, deviceSize, frameSize);
                    transformDirty = true;
                }

                break;

            case WmfRecordType.SetWindowOrg:
                State.WindowOrg = Point(p, 0);
                transformDirty = true;

                break;

            case WmfRecordType.SetWindowExt:
                // Extent records carry y at offset 0 and x at offset 2; the false argument selects
                // the window extent rather than the viewport extent.
                State.SetExtent(false, Le.I16(p, 2), Le.I16(p, 0), deviceSize, frameSize);
                transformDirty = true;

                break;

            case WmfRecordType.SetViewportOrg:
                State.ViewportOrg = Point(p, 0);
                transformDirty = true;

                break;

            case WmfRecordType.SetViewportExt:
                State.SetExtent(true, Le.I16(p, 2), Le.I16(p, 0), deviceSize, frameSize);
                transformDirty = true;

                break;

            case WmfRecordType.OffsetWindowOrg:
                State.WindowOrg += Point(p, 0);
                transformDirty = true;

                break;

            case WmfRecordType.OffsetViewportOrg:
                State.ViewportOrg += Point(p, 0);
                transformDirty = true;

                break;

            case WmfRecordType.ScaleWindowExt:
            case WmfRecordType.ScaleViewportExt:
                // The four values are read as xNum, xDenom, yNum, yDenom from the highest offset
                // down; a false result only adds a note, and the transform is still marked dirty.
                if (!State.ScaleExtent(type == WmfRecordType.ScaleViewportExt,
                    Le.I16(p, 6), Le.I16(p, 4), Le.I16(p, 2), Le.I16(p, 0), deviceSize, frameSize))
                    result.Note("extent-overflow");

                transformDirty = true;

                break;

            case WmfRecordType.SetBkMode:
                State.BkMode = Le.U16(p, 0);

                break;

            case WmfRecordType.SetBkColor:
                State.BkColor = CachedColor(new ColorRef(Le.U32(p, 0)));

                break;

            case WmfRecordType.SetTextColor:
                State.TextColor = CachedColor(new ColorRef(Le.U32(p, 0)));

                break;

            case WmfRecordType.SetTextAlign:
                State.TextAlign = Le.U16(p, 0);

                break;

            case WmfRecordType.SetPolyFillMode:
                State.PolyFillMode = Le.U16(p, 0);

                break;

            case WmfRecordType.SetRop2:
                State.Rop2 = Le.U16(p, 0);

                break;

            case WmfRecordType.SetStretchBltMode:
                State.StretchMode = Le.U16(p, 0);

                break;

            case WmfRecordType.SetTextCharExtra:
                State.CharExtra = Le.I16(p, 0);

                break;

            case WmfRecordType.SetTextJustification:
                short breakCount = Le.I16(p, 0);
                // Extra spacing is spread evenly over the break characters: an extra of 10 over 4
                // breaks gives 2.5 per break, and a zero or negative count gives 0.
                State.BreakExtra = breakCount > 0 ? Le.I16(p, 2) / (float)breakCount : 0;

                break;

            case WmfRecordType.SetLayout:
                // An RTL layout is noted rather than applied.
                if ((Le.U16(p, 0) & 1) != 0)
                    result.Note("layout-rtl");

                break;

            case WmfRecordType.SaveDC:
                SaveDC();

                break;

            case WmfRecordType.RestoreDC:
                RestoreDC(Le.I16(p, 0));

                break;

            // ---- objects ----
            case WmfRecordType.CreatePenIndirect:
                // The pen's style is at offset 0, its width x at offset 2 and its COLORREF at
                // offset 6; the width y value between them is not read.
                Insert(CreatePen(Le.U16(p, 0), Le.I16(p, 2), new(Le.U32(p, 6))));

                break;

            case WmfRecordType.CreateBrushIndirect:
                // The brush's style is at offset 0, its COLORREF at offset 2 and its hatch at
                // offset 6.
                Insert(CreateBrush(Le.U16(p, 0), new(Le.U32(p, 2)), Le.U16(p, 6)));

                break;

            case WmfRecordType.CreateFontIndirect:
                Insert(CreateFont(new(p)));

                break;

            case WmfRecordType.CreatePalette:
                Insert(new GdiPalette { Entries = ParsePaletteEntries(p) });

                break;

            case WmfRecordType.SetPalEntries:
            case WmfRecordType.AnimatePalette:
                UpdatePaletteEntries(p);

                break;

            case WmfRecordType.DibCreatePatternBrush:
                Insert(PatternBrush(p, record.Offset));

                break;

            case WmfRecordType.CreatePatternBrush:
                // Not supported; a black solid brush keeps the object table aligned.
                result.Note("record:CREATEPATTERNBRUSH");
                Insert(GdiBrush.Solid(SKColors.Black));

                break;

            case WmfRecordType.CreateRegion:
                Insert(ParseRegion(p));

                break;

            case WmfRecordType.SelectObject:
                // The handle is the objects index chosen by Insert; regions are refused here
                // because they are selected through SelectClipRegion.
                var selected = GetObject(Le.U16(p, 0));

                if (selected is null or GdiRegion)
                    result.Note("select-missing-object");
                else
                    ApplySelectedObject(selected);

                break;

            case WmfRecordType.SelectPalette:
                if (GetObject(Le.U16(p, 0)) is GdiPalette selectedPalette)
                    State.Palette = selectedPalette;

                break;

            case WmfRecordType.DeleteObject:
                ushort handle = Le.U16(p, 0);

                // A handle outside the table is ignored; otherwise the slot is cleared so that
                // Insert can reuse it for the next created object.
                if (handle < objects.Length)
                {
                    ReleaseObject(objects[handle]);
                    objects[handle] = null;
                }

                break;

            // ---- clipping ----
            case WmfRecordType.IntersectClipRect:
                ClipRectOp(ReadRect(p, 0), SKPathOp.Intersect);

                break;

            case WmfRecordType.ExcludeClipRect:
                var exclude = ReadRect(p, 0);
                // The corners are reordered so that a rectangle given right-to-left or
                // bottom-to-top still excludes the same area, and an empty one is skipped without
                // touching the pending mask.
                var excludeNormalized = new SKRectI(Math.Min(exclude.Left, exclude.Right), Math.Min(exclude.Top, exclude.Bottom), Math.Max(exclude.Left, exclude.Right), Math.Max(exclude.Top, exclude.Bottom));

                if (!excludeNormalized.IsEmpty)
                    ExcludeClipMask(excludeNormalized);

                break;

            case WmfRecordType.OffsetClipRgn:
                OffsetClipRegion(new(Le.I16(p, 2), Le.I16(p, 0)));

                break;

            case WmfRecordType.SelectClipRegion:
                SelectClipRegion(Le.U16(p, 0));

                break;

            // ---- paths ----
            case WmfRecordType.MoveTo:
                MoveTo(new(Le.I16(p, 2), Le.I16(p, 0)));

                break;

            case WmfRecordType.LineTo:
                LineTo(new(Le.I16(p, 2), Le.I16(p, 0)));

                break;

            case WmfRecordType.Polygon:
            case WmfRecordType.Polyline:
                var poly = new WmfPolyRecord(p);
                PolyLine(poly.Points, closed: type == WmfRecordType.Polygon);

                break;

            case WmfRecordType.PolyPolygon:
                PolyPolygon(new(p));

                break;

            case WmfRecordType.Rectangle:
                Rectangle(ReadRect(p, 0));

                break;

            case WmfRecordType.Ellipse:
                Ellipse(ReadRect(p, 0));

                break;

            case WmfRecordType.RoundRect:
                // RoundRect carries the corner height at offset 0 and the corner width at offset
                // 2, followed by the rectangle at offset 4.
                RoundRect(ReadRect(p, 4), new(Le.I16(p, 2), Le.I16(p, 0)));

                break;

            case WmfRecordType.Arc:
            case WmfRecordType.Pie:
            case WmfRecordType.Chord:
                var kind = type switch { WmfRecordType.Arc => EmfRecordType.Arc, WmfRecordType.Chord => EmfRecordType.Chord, _ => EmfRecordType.Pie };

                // The bounding box follows the two radial points, which are stored end first: the
                // end point is at offsets 0 to 3 and the start point at offsets 4 to 7.
                ArcFamily(kind, box: ReadRect(p, 8), start: new(Le.I16(p, 6), Le.I16(p, 4)), end: new(Le.I16(p, 2), Le.I16(p, 0)));

                break;

            case WmfRecordType.SetPixel:
                // The COLORREF comes first at offset 0, followed by y at 4 and x at 6.
                SetPixel(new(Le.I16(p, 6), Le.I16(p, 4)), new(Le.U32(p, 0)));

                break;

            case WmfRecordType.PatBlt:
                // The 32-bit raster operation is at offset 0, followed by height, width, y and x
                // in reverse order.
                PatBlt(Le.U32(p, 0), x: Le.I16(p, 10), y: Le.I16(p, 8), width: Le.I16(p, 6), height: Le.I16(p, 4));

                break;

            // ---- regions ----
            case WmfRecordType.FillRegion:
                // FillRegion takes the region handle at offset 0 and the brush handle at offset 2;
                // a brush handle that does not resolve to a GdiBrush makes the fill a no-op.
                FillRegion(Le.U16(p, 0), GetObject(Le.U16(p, 2)) as GdiBrush);

                break;

            case WmfRecordType.PaintRegion:
                // PaintRegion uses the same fill path as FillRegion, with the currently selected
                // brush.
                FillRegion(Le.U16(p, 0), State.Brush);

                break;

            // ---- text ----
            case WmfRecordType.ExtTextOut:
                var etx = new WmfExtTextOutRecord(p);
                var (left, top, right, bottom) = etx.Rect;

                OutputText(etx.X, etx.Y, etx.Options, hasRect: etx.HasRect, new(left, top, right, bottom), etx.Text, etx.Dx);

                break;

            case WmfRecordType.TextOut:
                var tx = new WmfTextOutRecord(p);
                // Plain TextOut has no options, no clip rectangle and no per-character advances.
                OutputText(tx.X, tx.Y, 0, hasRect: false, default, tx.Text, default);

                break;

            // ---- raster ----
            case WmfRecordType.BitBlt:
            case WmfRecordType.DibBitBlt:
            case WmfRecordType.StretchBlt:
            case WmfRecordType.DibStretchBlt:
            case WmfRecordType.StretchDib:
                BitBltFamily(type, p, in record);

                break;

            case WmfRecordType.SetDibToDev:
                result.Note("setdibtodev-skipped");

                break;

            default:
                result.Note("record:" + WmfRecordTypes.Name((ushort)type));

                break;
        }
    }

    // ---- objects ----
    private GdiObject? GetObject(ushort handle) => handle < objects.Length ? objects[handle] : null;

    /// <summary>
    /// The lowest free slot becomes the new object's handle, so the handles that later records pass
    /// index objects directly; when the table is full, the object is dropped and a note is added.
    /// </summary>
    private void Insert(GdiObject value)
    {
        var slot = Array.IndexOf(objects, null);

        if (slot < 0)
        {
            result.Note("object-table-full");

            return;
        }

        objects[slot] = value;
    }

    private void ReleaseObject(GdiObject? value)
    {
        // Only brushes and pens are ever swapped out of the live state; other object types are
        // removed from the table without touching State.
        if (value is not (GdiBrush or GdiPen))
            return;

        // A saved DC is a snapshot: restoring one resurrects its brush/pen. Only if NO saved state
        // anywhere holds the object, and the live state does, does the live reference become black/null.
        foreach (var saved in this.saved)
            if (ReferenceEquals(saved.Brush, value) || ReferenceEquals(saved.Pen, value))
                return;

        if (ReferenceEquals(State.Brush, value))
            State.Brush = GdiBrush.NullBrush;

        if (ReferenceEquals(State.Pen, value))
            State.Pen = GdiPen.Stock(SKColors.Black);
    }

    /// <summary>
    /// Each type goes to its matching State slot; any other GdiObject is ignored.
    /// </summary>
    private void ApplySelectedObject(GdiObject value)
    {
        switch (value)
        {
            case GdiPen pen:
                State.Pen = pen;

                break;

            case GdiBrush brush:
                State.Brush = brush;

                break;

            case GdiFont font:
                State.Font = font;

                break;

            case GdiPalette palette:
                State.Palette = palette;

                break;
        }
    }

    private static GdiFont CreateFont(WmfFontRecord font)
    {
        var charset = (MetafileCharset)font.CharSet;
        var bytes = font.FaceName;

        // Symbol-charset face names are decoded as Latin-1 so that their bytes map one-to-one onto
        // characters; every other charset goes through its code page.
        var face = charset == MetafileCharset.Symbol
            ? Encoding.Latin1.GetString(bytes)
            : CodePage(charset).GetString(bytes);

        // Face names are interned so that fonts created with the same face share one string.
        return new()
        {
            Height = font.Height,
            Width = font.Width,
            Escapement = font.Escapement,
            Orientation = font.Orientation,
            Weight = font.Weight,
            Italic = font.Italic,
            Underline = font.Underline,
            StrikeOut = font.StrikeOut,
            Charset = charset,
            Face = string.Intern(face),
        };
    }

    private static SKColor[] ParsePaletteEntries(ReadOnlySpan<byte> p)
    {
        // start(2) + count(2) + count*4: truncated files deliver what is there rather than nothing,
        // so the bound is data capacity and not the header count.
        int count = Math.Min(Le.U16(p, 2), (p.Length - 4) / 4);
        // For example, a header count of 10 with p.Length of 20 yields (20 - 4) / 4 = 4 entries;
        // each entry is red, green, blue and a flags byte, and the flags byte is not read.
        var entries = new SKColor[count];

        for (var i = 0; i < count; i++)
            entries[i] = new(p[4 + i * 4], p[5 + i * 4], p[6 + i * 4]);

        return entries;
    }

    private void UpdatePaletteEntries(ReadOnlySpan<byte> p)
    {
        // The Default palette is left unchanged, so palette updates apply only to a palette that
        // has been created and selected.
        if (State.Palette == GdiPalette.Default)
            return;

        int start = Le.U16(p, 0);
        var replacement = ParsePaletteEntries(p);
        // The palette grows when the update reaches past its end: a start of 250 with 10 entries
        // on a 256-entry palette resizes it to 260 before copying, and the added slots keep the
        // default SKColor.
        int needed = start + replacement.Length;

        if (needed > State.Palette.Entries.Length)
        {
            var entries = State.Palette.Entries;
            Array.Resize(ref entries, needed);
            State.Palette.Entries = entries;
        }

        replacement.CopyTo(State.Palette.Entries, start);
    }

    private GdiBrush PatternBrush(ReadOnlySpan<byte> p, int recordStart)
    {
        // Style 3 (BS_PATTERN) is not decoded and falls back to black.
        if (Le.U16(p, 0) == 3)
        {
            result.Note("record:DIBCREATEPATTERNBRUSH(BS_PATTERN)");

            return GdiBrush.Solid(SKColors.Black);
        }

        // The DIB begins after the style and color-usage words at offsets 0 and 2; an
        // availableSize of -1 is passed through to DibData.
        var dib = DibData(p[4..], (DibColorUsage)Le.U16(p, 2), availableSize: -1);

        var image = dib.IsPresent
            ? DecodeImage(dib.Info, dib.Bits, dib.Usage, recordStart, cacheOffset: 0, DibAlphaMode.Opaque)
            : null;

        if (image is null)
        {
            result.Note("dib-brush-undecodable");

            return GdiBrush.Solid(SKColors.Black);
        }

        // A decoded pattern becomes a style 6 brush that carries the image, with black as its
        // color.
        return new() { Style = 6, Color = SKColors.Black, Pattern = image };
    }

    private GdiRegion ParseRegion(ReadOnlySpan<byte> p)
    {
        var rects = new List<SKRect>();
        // The row count is read at offset 10, and the scan data starts at offset 22, after the
        // region header.
        short rowCount = Le.I16(p, 10);
        int pos = 22;

        // Inverted or zero-span runs are drawing no-ops; they are never negated into inverse geometry.
        for (var row = 0; row < rowCount && pos + 6 <= p.Length; row++)
        {
            ushort start = Le.U16(p, pos);
            short top = Le.I16(p, pos + 2);
            short bottom = Le.I16(p, pos + 4);
            // Each scan begins with a count of 16-bit values, followed by top and bottom; the
            // count is halved to get the left/right pairs, so a count of 4 yields 2 rectangles in
            // the band.
            int rows = start / 2;

            // A scan whose pairs would run past the data stops parsing, and the rectangles already
            // collected are kept.
            if (pos + 6 + rows * 4 > p.Length)
            {
                result.Note("region-truncated");

                break;
            }

            for (var k = 0; k < rows; k++)
            {
                short left = Le.I16(p, pos + 6 + k * 4);
                short right = Le.I16(p, pos + 8 + k * 4);

                if (right > left && bottom > top)
                    rects.Add(new(left, top, right, bottom));
            }

            // The scan is stepped over as 6 header bytes, count * 2 bytes of coordinates and a
            // 2-byte trailing count; with a count of 4, pos advances by 16.
            pos += 6 + start * 2 + 2;
        }

        return new() { Rects = [.. rects] };
    }

    // ---- clipping ----
    // Consecutive excluded rectangles accumulate in one region that is applied as a whole.
    private void ExcludeClipMask(SKRectI rect)
    {
        (clipMask ?? (clipMask = new())).Op(rect, SKRegionOperation.Union);

        // Once clipMaskSpans.SpanCost reports more than 512 for the rectangle's rows, the mask is
        // applied at once instead of growing further.
        if (clipMaskSpans.SpanCost(rect.Top, rect.Bottom) > 512)
            FlushClipMask();
    }

    private void FlushClipMask()
    {
        // The pending state is detached before applying it, so a later ExcludeClipRect starts a
        // new mask, and the using block disposes the old region.
        var mask = clipMask;
        clipMask = null;
        clipMaskSpans.Clear();

        using (mask)
        {
            // Flush runs before the clip is read or replaced.
            Flush();

            var existing = State.Clip;

            if (existing is not null && ReferenceEquals(existing, fallbackClip))
            {
                // A clip already reduced to its bounded fallback is kept as it is.
                result.Note("clip-complexity");

                return;
            }

            // The accumulated rectangles are turned into one boundary path and flattened, to be
            // cut out of the current clip.
            var cover = FlattenRegion(mask.GetBoundaryPath());

            // When the cover and the existing clip together exceed 0x2000 (8192) points, the
            // exclusion is dropped and the current clip is recorded as fallbackClip, so later
            // flushes leave it in place.
            if (cover.PointCount + (existing?.PointCount ?? 0) > 0x2000)
            {
                result.Note("clip-complexity");
                fallbackClip = existing;

                return;
            }

            // The cover is set against the full bounds and then removed through a Difference fill
            // of the clip coverage.
            SetClipPath(cover, Bounds());
            FillClipCoverage(cover, SKPathOp.Difference);

            // If State.Clip still holds the same object after these steps, it is also marked as
            // the fallback, which stops later exclusions from changing it.
            if (existing is not null && ReferenceEquals(State.Clip, existing))
                fallbackClip = existing;
        }
    }

    private void SelectClipRegion(ushort handle)
    {
        Flush();

        var region = GetObject(handle) as GdiRegion;

        if (region is null)
        {
            State.Clip = null; // No region resets the clip to the device surface.
            clipDirty = true;

            return;
        }

        using var path = new SKPathBuilder();

        // The region's rectangles are added to one path and flattened, and that path becomes both
        // the applied clip and the stored State.Clip.
        foreach (var r in region.Rects)
            path.AddRect(r);

        var clip = FlattenRegion(path.Detach());
        SetClipPath(clip, Bounds());
        State.Clip = clip;
        clipDirty = true;
    }

    private void FillRegion(ushort handle, GdiBrush? fill)
    {
        var region = GetObject(handle) as GdiRegion;

        if (region is null || fill is null)
            return;

        // The shared scratchPathBuilder is reset and filled with the region's rectangles before
        // painting.
        scratchPathBuilder.Reset();

        foreach (var r in region.Rects)
            scratchPathBuilder.AddRect(r);

        // The brush and pen are swapped for the duration of a fill-only paint, with the null pen
        // so no outline is drawn, and the previous pair is put back afterwards so the selected
        // objects do not change.
        var saveBrush = State.Brush;
        var savePen = State.Pen;
        State.Brush = fill;
        State.Pen = GdiPen.NullPen;
        PaintPath(fill: true, stroke: false);
        State.Brush = saveBrush;
        State.Pen = savePen;
    }
}
