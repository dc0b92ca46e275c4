/*
 * Plays back EMF records by sending each decoded record type to a handler that changes the current
 * device-context State, the object table, the clip, the path bracket, or draws. Mapping and
 * world-transform changes raise transformDirty, and clip changes raise clipDirty, for the drawing
 * code to act on. GDI objects live in one index-based array: StoreObject fills it, ResolveHandle
 * reads it, and handles with the top bit set resolve to stock objects instead. SaveDC pushes
 * clones of State onto the saved list and RestoreDC returns to one of them. Rejected or
 * unsupported input is recorded with result.Note, and playback continues.
 */
using Lornetec.Metafile.Abstractions;
using Lornetec.Metafile.Emf;
using Lornetec.Metafile.Model;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>The EMF playback dispatcher: GDI-context state and a switch over
/// every enumerated record type.</summary>
internal sealed partial class EmfPlayer : IDisposable
{
    /// <summary>
    /// b is the record payload, which each case wraps in a record view; record is passed on only
    /// where a handler needs its offset or the whole record.
    /// </summary>
    private void Dispatch(EmfRecordType t, ReadOnlySpan<byte> b, in MetafileRecord record)
    {
        switch (t)
        {
            // Recognised no-ops.
            case EmfRecordType.Header or EmfRecordType.Eof or EmfRecordType.SetMapperFlags
                or EmfRecordType.SetColorAdjustment or EmfRecordType.RealizePalette
                or EmfRecordType.FlattenPath or EmfRecordType.Comment
                or EmfRecordType.SetIcmMode
                or EmfRecordType.CreateColorSpace or EmfRecordType.SetColorSpace
                or EmfRecordType.DeleteColorSpace
                or EmfRecordType.GlsRecord or EmfRecordType.GlsBoundedRecord
                or EmfRecordType.PixelFormat or EmfRecordType.DrawEscape
                or EmfRecordType.ExtEscape or EmfRecordType.ForceUfiMapping
                or EmfRecordType.NamedEscape or EmfRecordType.ColorCorrectPalette
                or EmfRecordType.SetIcmProfileA or EmfRecordType.SetIcmProfileW
                or EmfRecordType.SetLinkedUfis or EmfRecordType.ColorMatchToTargetW
                or EmfRecordType.CreateColorSpaceW:
                break;

            // ── mapping & transform state ──────────────────────────────────
            case EmfRecordType.SetMapMode:
            {
                uint m = new EmfValueRecord(b).Value;
                // Only map modes 1 to 8 are applied. Any other value leaves the mode and the
                // transformDirty flag untouched.
                if (m is >= 1 and <= 8) { State.SetMapMode((MapMode)m, deviceSize, frameSize); transformDirty = true; }
                break;
            }
            case EmfRecordType.SetWindowExtEx:
            {
                var p = new EmfPairRecord(b);
                State.SetExtent(viewport: false, p.X, p.Y, deviceSize, frameSize);
                transformDirty = true;
                break;
            }
            case EmfRecordType.SetWindowOrgEx:
                // The origin is stored without any range check; raising transformDirty is what
                // makes later drawing rebuild the page transform from it.
                State.WindowOrg = new SKPoint(new EmfPairRecord(b).X, new EmfPairRecord(b).Y);
                transformDirty = true;
                break;
            case EmfRecordType.SetViewportExtEx:
            {
                var p = new EmfPairRecord(b);
                State.SetExtent(viewport: true, p.X, p.Y, deviceSize, frameSize);
                transformDirty = true;
                break;
            }
            case EmfRecordType.SetViewportOrgEx:
                State.ViewportOrg = new SKPoint(new EmfPairRecord(b).X, new EmfPairRecord(b).Y);
                transformDirty = true;
                break;
            case EmfRecordType.ScaleViewportExtEx or EmfRecordType.ScaleWindowExtEx:
                HandleScaleExt(t, new EmfScaleExtRecord(b));
                break;
            case EmfRecordType.SetWorldTransform:
            {
                // worldTransformActive is raised before the finiteness check, so even a rejected
                // transform lets a later MWT_SET through in HandleModifyWorld.
                worldTransformActive = true;
                var m = new EmfXFormRecord(b).Transform;
                if (IsFiniteXForm(m)) SetWorld(ToMatrix(m));
                else result.Note("transform-non-finite");
                break;
            }
            case EmfRecordType.ModifyWorldTransform:
                HandleModifyWorld(new EmfXFormRecord(b));
                break;

            case EmfRecordType.SetBkMode:
                State.BkMode = new EmfValueRecord(b).Value;
                break;
            case EmfRecordType.SetBkColor:
                State.BkColor = ResolveColor(new EmfValueRecord(b).Color);
                break;
            case EmfRecordType.SetTextColor:
                State.TextColor = ResolveColor(new EmfValueRecord(b).Color);
                break;
            case EmfRecordType.SetTextAlign:
                State.TextAlign = new EmfValueRecord(b).Value;
                break;
            case EmfRecordType.SetPolyFillMode:
                State.PolyFillMode = new EmfValueRecord(b).Value;
                break;
            case EmfRecordType.SetRop2:
                State.Rop2 = new EmfValueRecord(b).Value;
                break;
            case EmfRecordType.SetStretchBltMode:
                State.StretchMode = new EmfValueRecord(b).Value;
                break;
            case EmfRecordType.SetMiterLimit:
            {
                uint raw = new EmfValueRecord(b).Value;
                // A raw value of 1 to 999 is taken as an integer limit. A larger value is reread
                // as the bits of a float, so bits holding 4.0f give 4. Zero, or bits that are
                // non-finite or not positive, fall back to 10.
                float asFloat = BitConverter.UInt32BitsToSingle(raw);
                State.MiterLimit = raw is > 0 and < 1000 ? raw
                    : float.IsFinite(asFloat) && asFloat > 0 ? asFloat : 10f;
                break;
            }
            case EmfRecordType.SetArcDirection:
                // Only the value 2 selects clockwise; every other value sets ArcClockwise to
                // false.
                State.ArcClockwise = new EmfValueRecord(b).Value == 2;
                break;
            case EmfRecordType.SetBrushOrgEx:
                State.BrushOrigin = new EmfPairRecord(b).Point;
                break;
            case EmfRecordType.SetLayout:
                // Right-to-left layout is only recorded as a note and does not change drawing.
                if ((new EmfValueRecord(b).Value & 1) != 0) result.Note("layout-rtl");
                break;
            case EmfRecordType.SetTextJustification:
                // Justification is never applied; a non-zero first value is only noted.
                if (new EmfPairRecord(b).X != 0) result.Note("text-justification");
                break;

            // ── state stack ────────────────────────────────────────────────
            case EmfRecordType.SaveDC: PushSave(); break;
            case EmfRecordType.RestoreDC:
                // SignedValue keeps negative counts, which RestoreTo treats as relative to the top
                // of the save stack.
                RestoreTo(new EmfValueRecord(b).SignedValue);
                break;

            // ── object definition (one handle namespace, index-based) ─────
            case EmfRecordType.CreatePen: CreatePen(new EmfCreatePenRecord(b)); break;
            case EmfRecordType.ExtCreatePen: CreateExtPen(new EmfExtCreatePenRecord(b)); break;
            case EmfRecordType.CreateBrushIndirect: CreateBrush(new EmfCreateBrushRecord(b)); break;
            case EmfRecordType.CreateMonoBrush or EmfRecordType.CreateDIBPatternBrushPt:
                // The record offset becomes the pattern cache key, so a brush record replayed at
                // the same offset reuses its decoded image.
                CreateDibBrush(new EmfDibBrushRecord(b), t == EmfRecordType.CreateMonoBrush, record.Offset);
                break;
            case EmfRecordType.ExtCreateFontIndirectW:
                CreateFont(new EmfFontRecord(b));
                break;
            case EmfRecordType.CreatePalette:
                CreatePalette(new EmfPaletteRecord(b, setEntries: false));
                break;
            case EmfRecordType.SetPaletteEntries:
                SetPaletteEntries(new EmfPaletteRecord(b, setEntries: true));
                break;
            case EmfRecordType.ResizePalette:
                break;   // no-op by design
            case EmfRecordType.SelectObject: SelectObject(new EmfValueRecord(b).Value); break;
            case EmfRecordType.SelectPalette:
                // Unlike SelectObject, this accepts only palettes; any other handle or a missing
                // handle is ignored without a note.
                if (ResolveHandle(new EmfValueRecord(b).Value) is GdiPalette pal) State.Palette = pal;
                break;
            case EmfRecordType.DeleteObject:
            {
                uint h = new EmfValueRecord(b).Value;
                // Stock handles (top bit set) and handles beyond the table are ignored.
                // ObjectRemoved runs before the slot is cleared so it can purge the object from
                // every DC.
                if ((h & 0x8000_0000) == 0 && h < (uint)objects.Length)
                {
                    ObjectRemoved(objects[h]);
                    objects[h] = null!;
                }
                break;
            }

            // ── clip ───────────────────────────────────────────────────────
            case EmfRecordType.IntersectClipRect:
                IntersectClip(new EmfRectRecord(b).Rect, SKPathOp.Intersect);
                break;
            case EmfRecordType.ExcludeClipRect:
                // ExcludeClipRect reuses the intersect path with a Difference operation, removing
                // the rectangle from the clip.
                IntersectClip(new EmfRectRecord(b).Rect, SKPathOp.Difference);
                break;
            case EmfRecordType.ExtSelectClipRgn:
                ExtSelectClip(new EmfRegionRecord(b, t));
                break;
            case EmfRecordType.OffsetClipRgn:
                OffsetClip(new EmfPairRecord(b).Point);
                break;
            case EmfRecordType.SetMetaRgn:
                SetMetaRgn();
                break;
            case EmfRecordType.SelectClipPath:
                SelectClipPath(new EmfValueRecord(b).Value);
                break;

            // ── outline paths ──────────────────────────────────────────────
            case EmfRecordType.BeginPath: BeginPath(); break;
            // EndPath only closes the bracket and leaves pathBuilder in place, whereas AbortPath
            // disposes it.
            case EmfRecordType.EndPath: inPathBracket = false; break;
            case EmfRecordType.CloseFigure:
                // The figure is closed only inside an open bracket with a builder and while
                // kBmxgl6VR0I is false; closing then sets LEmxgYtjZwm.
                if (inPathBracket && pathBuilder is not null && !kBmxg16VR0I) { pathBuilder.Close(); LEmxgYtjZwm = true; }
                break;
            case EmfRecordType.AbortPath:
                pathBuilder?.Dispose(); pathBuilder = null; inPathBracket = false; break;
            case EmfRecordType.FillPath: OutlinePath(fill: true, stroke: false); break;
            case EmfRecordType.StrokePath: OutlinePath(fill: false, stroke: true); break;
            case EmfRecordType.StrokeAndFillPath: OutlinePath(fill: true, stroke: true); break;
            case EmfRecordType.WidenPath: WidenPathBracket(); break;

            case EmfRecordType.MoveToEx: MoveTo(new EmfPairRecord(b).Point); break;
            case EmfRecordType.LineTo: LineTo(new EmfPairRecord(b).Point); break;
            case EmfRecordType.PolyBezier or EmfRecordType.Polygon or EmfRecordType.Polyline
                or EmfRecordType.PolyBezierTo or EmfRecordType.PolylineTo
                or EmfRecordType.PolyBezier16 or EmfRecordType.Polygon16 or EmfRecordType.Polyline16
                or EmfRecordType.PolyBezierTo16 or EmfRecordType.PolylineTo16:
                PolyDispatch(t, new EmfPolyRecord(b, wide: (uint)t >= 0x55));
                break;
            case EmfRecordType.PolyPolyline or EmfRecordType.PolyPolygon
                or EmfRecordType.PolyPolyline16 or EmfRecordType.PolyPolygon16:
                PolyPolyDispatch(t, new EmfPolyPolyRecord(b, wide: (uint)t >= 0x55));
                break;
            case EmfRecordType.PolyDraw or EmfRecordType.PolyDraw16:
                PolyDraw(new EmfPolyDrawRecord(b, wide: t == EmfRecordType.PolyDraw16));
                break;

            // ── shapes ─────────────────────────────────────────────────────
            case EmfRecordType.Rectangle: Rectangle(new EmfRectRecord(b).Rect); break;
            case EmfRecordType.RoundRect:
            {
                var rr = new EmfRoundRectRecord(b);
                RoundRect(rr.Box, rr.Corner);
                break;
            }
            case EmfRecordType.Ellipse: Ellipse(new EmfRectRecord(b).Rect); break;
            case EmfRecordType.Arc or EmfRecordType.Chord or EmfRecordType.Pie or EmfRecordType.ArcTo:
            {
                var a = new EmfArcRecord(b);
                Arc(t, a.Box, a.Start, a.End);
                break;
            }
            case EmfRecordType.AngleArc: AngleArc(new EmfAngleArcRecord(b)); break;
            case EmfRecordType.SetPixelV:
                // The payload is wrapped twice, once for the point and once for the color.
                SetPixelV(new EmfSetPixelRecord(b).Point, new EmfSetPixelRecord(b).Color);
                break;
            case EmfRecordType.FillRgn or EmfRecordType.FrameRgn or EmfRecordType.InvertRgn
                or EmfRecordType.PaintRgn:
                PaintRegion(t, new EmfRegionRecord(b, t));
                break;
            case EmfRecordType.GradientFill: GradientFill(new EmfGradientFillRecord(b)); break;

            // ── bitmaps & text ─────────────────────────────────────────────
            case EmfRecordType.BitBlt or EmfRecordType.StretchBlt or EmfRecordType.AlphaBlend
                or EmfRecordType.TransparentBlt:
                BitBlt(new EmfBltRecord(b, t), in record);
                break;
            case EmfRecordType.SetDIBitsToDevice or EmfRecordType.StretchDIBits:
                SetDibits(new EmfDibitsRecord(b, t == EmfRecordType.StretchDIBits), in record);
                break;
            case EmfRecordType.ExtTextOutA or EmfRecordType.ExtTextOutW:
            {
                var x = new EmfExtTextOutRecord(b, t == EmfRecordType.ExtTextOutW);
                // Graphics mode 2 on any text record latches worldTransformActive, and it never resets
                // here.
                worldTransformActive |= x.GraphicsMode == 2;
                // The whole string is drawn with the graphics mode carried by its own record.
                ExtTextOut(x.Text, x.GraphicsMode);
                break;
            }
            case EmfRecordType.PolyTextOutA or EmfRecordType.PolyTextOutW:
            {
                var x = new EmfPolyTextOutRecord(b, t == EmfRecordType.PolyTextOutW);
                worldTransformActive |= x.GraphicsMode == 2;
                // Each string in the record is drawn in order through the same ExtTextOut path as
                // a single-string record.
                for (int i = 0; i < x.Count; i++) ExtTextOut(x[i], x.GraphicsMode);
                break;
            }

            // ── anything else is noted ─────────────────────────────────────
            default:
                // The note carries the record type name, so each distinct unhandled type can be
                // told apart in the result.
                result.Note("record:" + EmfRecordTypes.Name((uint)t));
                break;
        }
    }

    private void ObjectRemoved(GdiObject obj)
    {
        // Fonts, palettes and null slots return at once; only brushes and pens are purged.
        if (obj is not (GdiBrush or GdiPen)) return;
        // Purge every DC (current and saved) so a RestoreDC can never
        // resurrect the handle.
        PurgeFromDc(State, obj);
        foreach (var saved in this.saved) PurgeFromDc(saved, obj);
    }

    private void PushSave()
    {
        // Once the depth limit is reached the save is dropped with a note, and a later RestoreDC
        // that counts on it ends out of range.
        if (saved.Count >= options.Limits.MaxSaveDepth)
        {
            result.Note("savedc-depth");
            return;
        }
        // A clone is stored so that later changes to State do not alter the saved copy.
        saved.Add(State.Clone());
    }

    private void RestoreTo(int n)
    {
        // Negative n counts back from the top and positive n is a 1-based absolute level. With
        // three saves, -1 gives index 2 and 2 gives index 1; 0 gives -1 and is rejected.
        int index = n < 0 ? saved.Count + n : n - 1;
        if (index < 0 || index >= saved.Count)
        {
            result.Note("restoredc-out-of-range");
            return;
        }
        var target = saved[index];
        // The target and every later save are removed, so restoring the same level twice needs a
        // fresh SaveDC in between.
        saved.RemoveRange(index, saved.Count - index);
        // Clips are compared by reference, so clipDirty is raised only when the restored state
        // carries a different clip or meta-clip object.
        if (!ReferenceEquals(target.Clip, State.Clip) || !ReferenceEquals(target.MetaClip, State.MetaClip))
        {
            clipDirty = true;
        }
        State = target;
        // transformDirty is always raised because the restored state may carry a different map
        // mode, extents or world transform.
        transformDirty = true;
    }

    private void HandleScaleExt(EmfRecordType t, EmfScaleExtRecord e)
    {
        // The first argument picks the viewport extent for ScaleViewportExtEx and the window
        // extent otherwise; ScaleExtent returns false on overflow.
        bool ok = State.ScaleExtent(t == EmfRecordType.ScaleViewportExtEx,
            e.XNum, e.XDenom, e.YNum, e.YDenom, deviceSize, frameSize);
        if (!ok) result.Note("extent-overflow");
        // transformDirty is raised even when scaling fails, alongside the note.
        transformDirty = true;
    }

    private void HandleModifyWorld(EmfXFormRecord e)
    {
        // MWT_SET is honoured only after worldTransformActive has been raised by SetWorldTransform or by a
        // text record with graphics mode 2.
        if (e.Mode == 4 && !worldTransformActive)
        {
            result.Note("mwt-set-compatible-ignored");
            return;
        }
        // Mode 1 skips the finiteness check because identity ignores the supplied matrix.
        if (e.Mode != 1 && !IsFiniteXForm(e.Transform))
        {
            result.Note("transform-non-finite");
            return;
        }
        var m = ToMatrix(e.Transform);
        // With SkiaSharp's concat semantics, mode 2 yields World·m and mode 3 yields m·World. An
        // unknown mode keeps World but still goes through SetWorld, which raises transformDirty.
        var next = e.Mode switch
        {
            1 => SKMatrix.Identity,                           // MWT_IDENTITY
            2 => State.World.PreConcat(m),                   // MWT_LEFTMULTIPLY
            3 => State.World.PostConcat(m),              // MWT_RIGHTMULTIPLY
            4 => m,                     // MWT_SET
            _ => State.World
        };
        SetWorld(next);
    }

    private void SetWorld(SKMatrix m)
    {
        // Reject a transform that is not finite, alone or combined with the
        // page transform: keep the previous one and note it.
        if (!IsFiniteMatrix(m) || !IsFiniteMatrix(State.PageTransform(deviceSize, frameSize).PreConcat(m)))
        {
            result.Note("transform-non-finite");
            return;
        }
        State.World = m;
        transformDirty = true;
    }

    /// <summary>
    /// The perspective entries are checked as well, because the result of a concatenation is tested
    /// here, not just an XFORM.
    /// </summary>
    private static bool IsFiniteMatrix(SKMatrix m) =>
        float.IsFinite(m.ScaleX) && float.IsFinite(m.SkewX) && float.IsFinite(m.TransX) &&
        float.IsFinite(m.SkewY) && float.IsFinite(m.ScaleY) && float.IsFinite(m.TransY) &&
        float.IsFinite(m.Persp0) && float.IsFinite(m.Persp1) && float.IsFinite(m.Persp2);

    /// <summary>The XFORM row-vector convention mapped onto the
    /// column-convention SKMatrix: X' = A·x + C·y + Dx, Y' = B·x + D·y + Dy.</summary>
    internal static SKMatrix ToMatrix(XForm x) => IsFiniteXForm(x)
        ? new SKMatrix(x.M11, x.M21, x.Dx, x.M12, x.M22, x.Dy, 0, 0, 1)
        : SKMatrix.Identity;

    /// <summary>True when all six XFORM components are finite.</summary>
    private static bool IsFiniteXForm(XForm x) =>
        float.IsFinite(x.M11) && float.IsFinite(x.M12) && float.IsFinite(x.M21) &&
        float.IsFinite(x.M22) && float.IsFinite(x.Dx) && float.IsFinite(x.Dy);

    private SKColor ResolveColor(ColorRef c)
    {
        SKColor rgb;
        // Flags value 1 marks a palette index held in the low 16 bits. With 256 entries, index 300
        // wraps to entry 44.
        if (c.Flags == 1)
        {
            var entries = State.Palette.Entries;
            int index = (int)c.Value & 0xFFFF;
            // An empty palette yields black instead of indexing an empty array.
            rgb = entries.Length == 0 ? SKColors.Black : entries[index % entries.Length];
        }
        else
        {
            rgb = new SKColor(c.R, c.G, c.B);
        }
        // Palette and RGB colors both pass through the optional color transform, so every color
        // taken from a record is transformed the same way.
        return ApplyColorTransform(rgb);
    }

    private SKColor ApplyColorTransform(SKColor c) =>
        options.ColorTransform is { } ct ? ct(c) : c;

    /// <summary>
    /// A handle with the top bit set goes to the stock table. Otherwise a handle past the array end
    /// or an empty slot gives null.
    /// </summary>
    private GdiObject? ResolveHandle(uint h) =>
        (h & 0x8000_0000) != 0
            ? StockObjects.Get(h)
            : (h < objects.Length ? objects[h] : null);

    private void StoreObject(uint handle, GdiObject obj)
    {
        // Handle 0 and handles at or above MaxObjectHandles are refused, and the object is
        // discarded with a note.
        if (handle == 0 || handle >= options.Limits.MaxObjectHandles)
        {
            result.Note("object-handle-out-of-range");
            return;
        }
        if (handle >= objects.Length)
        {
            // The array grows to double the handle, capped at the limit. With length 8 and handle
            // 10 it grows to 20, so handle 10 fits.
            Array.Resize(ref objects, (int)Math.Min((long)handle * 2, options.Limits.MaxObjectHandles));
        }
        objects[handle] = obj;
    }

    private void SelectObject(uint h)
    {
        var obj = ResolveHandle(h);
        switch (obj)
        {
            case GdiPen p: State.Pen = p; break;
            case GdiBrush b: State.Brush = b; break;
            case GdiFont f: State.Font = f; break;
            case GdiPalette p: State.Palette = p; break;
            // A resolved object of any other type leaves State unchanged without a note; only a
            // missing handle is noted.
            case null: result.Note("select-missing-object"); break;
        }
    }

    private void CreatePen(EmfCreatePenRecord e) =>
        StoreObject(e.Handle, BuildPen(e.Style, e.Width, e.Color));

    private GdiPen BuildPen(uint style, int width, ColorRef color)
    {
        // A negative width is treated as its absolute value before the cosmetic test.
        width = Math.Abs(width);
        uint basic = style & 0xF;
        // A pen wider than 1 with basic style 1 to 4 has its low four style bits cleared, so style
        // 1 at width 3 becomes style 0. At width 1 it keeps style 1.
        bool geometric = width > 1 && basic is >= 1 and <= 4;
        if (geometric) style &= ~0xFu;
        return new GdiPen
        {
            Style = style,
            Width = width,
            Color = ResolveColor(color),
            // Width 0 draws one device pixel wide.
            Cosmetic = width == 0
        };
    }

    private void CreateExtPen(EmfExtCreatePenRecord e)
    {
        // Bit 0x10000 of the style marks a geometric pen; otherwise the width is forced to 0 and
        // the pen is cosmetic.
        bool geometric = (e.Style & 0x10000) != 0;
        float[]? user = null;
        if ((e.Style & 0xF) == 7 && e.StyleEntries.Length > 0)
        {
            // An odd entry count is padded to even by repeating the last entry, so 4, 2, 6 becomes
            // 4, 2, 6, 6. Negative entries are clamped to 0.
            user = new float[e.StyleEntries.Length + (e.StyleEntries.Length & 1)];
            for (int i = 0; i < e.StyleEntries.Length; i++) user[i] = Math.Max(e.StyleEntries[i], 0);
            if ((e.StyleEntries.Length & 1) != 0) user[^1] = user[^2];
        }
        uint handle = e.Handle;
        // NonSolidBrush is set for brush styles above 1. A geometric pen with width 0 is still
        // marked cosmetic.
        var pen = new GdiPen
        {
            Style = e.Style,
            Width = geometric ? e.Width : 0,
            Color = ResolveColor(e.Color),
            Cosmetic = !geometric || e.Width == 0,
            UserStyle = user,
            NonSolidBrush = e.BrushStyle > 1
        };
        StoreObject(handle, pen);
        // Brush style 1 replaces the pen just stored under the same handle with the shared null
        // pen.
        if (e.BrushStyle == 1)
            StoreObject(e.Handle, GdiPen.NullPen);
    }

    private void CreateBrush(EmfCreateBrushRecord e) =>
        StoreObject(e.Handle, BuildBrush(e.Style, e.Color, e.Hatch));

    private GdiBrush BuildBrush(uint style, ColorRef color, uint hatch)
    {
        // Styles 0, 1 and 2 are kept as given; any larger style is noted and stored as style 0.
        if (style > 2)
        {
            // Styles beyond hatched fall back to solid.
            result.Note($"brush-style:{style}");
            style = 0;
        }
        return new GdiBrush { Style = style, Color = ResolveColor(color), Hatch = hatch };
    }

    /// <summary>Decode the brush's bitmap once at creation. Decoded patterns
    /// are cached by (record offset, flavour).</summary>
    private void CreateDibBrush(EmfDibBrushRecord e, bool mono, int offset)
    {
        var dib = e.Pattern;
        SKImage? pattern = null;
        // An absent pattern leaves pattern null, which produces the undecodable note and a solid
        // brush.
        if (dib.IsPresent)
        {
            int flavour = mono ? 1 : 0;
            // The cache key pairs the record offset with flavour 1 for mono and 0 otherwise.
            if (!imageCache.TryGet(offset, flavour, out pattern))
            {
                var limits = ComputeLimits();
                // When ComputeLimits returns null, decoding is skipped. Mono patterns decode
                // opaque with a black and white color pair; the rest use the current palette.
                pattern = limits is null ? null : mono
                    ? DibDecoder.Decode(dib.Info, dib.Bits, dib.Usage, State.Palette, limits,
                        DibAlphaMode.Opaque, (SKColors.Black, SKColors.White))
                    : DibDecoder.Decode(dib.Info, dib.Bits, dib.Usage, State.Palette, limits);
                // A null decode result is cached too, so a later lookup at the same offset gets
                // null instead of decoding again.
                imageCache.Set(offset, flavour, pattern, default);
            }
        }
        if (pattern is null)
        {
            result.Note("dib-brush-undecodable");
        }
        // A decoded pattern gives style 6; otherwise the brush is stored as solid black with style
        // 0.
        StoreObject(e.Handle, new GdiBrush
        {
            Style = pattern is null ? 0u : 6u,
            Color = SKColors.Black,
            Pattern = pattern,
            MonoPattern = mono
        });
    }
}
