/*
 * Maps each recognized EMF record type to the shape check for its record family and returns that
 * check's reason tag, or null when the bytes pass. Types outside the known set, the Header, and
 * known types with no case below all return null, so only the record walker's own size check
 * applies to them. The MetafileLimits reach only the poly, extended pen, DIB brush, region, blit,
 * DIB-bits, text and gradient validators. Every other family is checked against the record bytes
 * alone.
 */
using System;


namespace Lornetec.Metafile.Emf;

/// <summary>
/// Shape validation for every recognized EMF record. Unrecognized types pass through (forward compatibility).
/// </summary>
internal static class EmfRecordValidator
{
    /// <summary>Returns null if the record is well-formed, otherwise a short reason tag.</summary>
    public static string? Validate(uint type, ReadOnlySpan<byte> b, MetafileLimits limits)
    {
        // The known-type test comes before the enum cast, so an unlisted numeric value never
        // reaches the switch.
        if (!EmfRecordTypes.IsKnown(type)) return null; // unknown forward-compat record: no shape to check

        switch ((EmfRecordType)type)
        {
            // The header gets no shape check from this method and always passes.
            case EmfRecordType.Header: return null;
            // The end-of-file record has its own layout check and takes no limits.
            case EmfRecordType.Eof: return EmfEofRecord.Validate(b);

            // State and value records.
            case EmfRecordType.SetMapperFlags:
            case EmfRecordType.SetMapMode:
            case EmfRecordType.SetBkMode:
            case EmfRecordType.SetPolyFillMode:
            case EmfRecordType.SetRop2:
            case EmfRecordType.SetStretchBltMode:
            case EmfRecordType.SetTextAlign:
            case EmfRecordType.SetTextColor:
            case EmfRecordType.SetBkColor:
            case EmfRecordType.RestoreDC:
            case EmfRecordType.SelectObject:
            case EmfRecordType.DeleteObject:
            case EmfRecordType.SelectPalette:
            case EmfRecordType.SetArcDirection:
            case EmfRecordType.SetMiterLimit:
            case EmfRecordType.SelectClipPath:
            case EmfRecordType.SetIcmMode:
            case EmfRecordType.SetColorSpace:
            case EmfRecordType.DeleteColorSpace:
            case EmfRecordType.SetLayout:
                // All twenty state-setting and object-selection types above share one fixed-size
                // value check.
                return EmfValueRecord.Validate(b);

            // One point (or one extent pair).
            case EmfRecordType.SetWindowExtEx:
            case EmfRecordType.SetWindowOrgEx:
            case EmfRecordType.SetViewportExtEx:
            case EmfRecordType.SetViewportOrgEx:
            case EmfRecordType.SetBrushOrgEx:
            case EmfRecordType.OffsetClipRgn:
            case EmfRecordType.MoveToEx:
            case EmfRecordType.ResizePalette:
            case EmfRecordType.LineTo:
            case EmfRecordType.SetTextJustification: // two int32
                // Ten types carrying two 32-bit values, either a point or an extent pair, share
                // the pair check.
                return EmfPairRecord.Validate(b);

            case EmfRecordType.ExcludeClipRect:
            case EmfRecordType.IntersectClipRect:
            case EmfRecordType.Ellipse:
            case EmfRecordType.Rectangle:
            case EmfRecordType.FillPath:
            case EmfRecordType.StrokeAndFillPath:
            case EmfRecordType.StrokePath:
                // Seven types whose payload is one rectangle share the rectangle check.
                return EmfRectRecord.Validate(b);
            case EmfRecordType.RoundRect:
                return EmfRoundRectRecord.Validate(b);
            case EmfRecordType.Arc:
            case EmfRecordType.Chord:
            case EmfRecordType.Pie:
            case EmfRecordType.ArcTo:
                return EmfArcRecord.Validate(b);
            case EmfRecordType.AngleArc:
                return EmfAngleArcRecord.Validate(b);

            case EmfRecordType.ScaleViewportExtEx:
            case EmfRecordType.ScaleWindowExtEx:
                return EmfScaleExtRecord.Validate(b);
            case EmfRecordType.SetWorldTransform:
                // The flag is false for SetWorldTransform and true for ModifyWorldTransform, so
                // one transform validator can tell the two layouts apart.
                return EmfXFormRecord.Validate(b, false);
            case EmfRecordType.ModifyWorldTransform:
                return EmfXFormRecord.Validate(b, true);
            case EmfRecordType.SetPixelV:
                return EmfSetPixelRecord.Validate(b);
            case EmfRecordType.ExtFloodFill:
                return EmfExtFloodFillRecord.Validate(b);

            case EmfRecordType.PolyBezier:
            case EmfRecordType.Polygon:
            case EmfRecordType.Polyline:
            case EmfRecordType.PolyBezierTo:
            case EmfRecordType.PolylineTo:
                // The flag is false here for 32-bit point arrays and true below for the 16-bit
                // variants. The limits cap the point count.
                return EmfPolyRecord.Validate(b, false, limits);
            case EmfRecordType.PolyBezier16:
            case EmfRecordType.Polygon16:
            case EmfRecordType.Polyline16:
            case EmfRecordType.PolyBezierTo16:
            case EmfRecordType.PolylineTo16:
                return EmfPolyRecord.Validate(b, true, limits);
            case EmfRecordType.PolyPolyline:
            case EmfRecordType.PolyPolygon:
                // The same 32-bit versus 16-bit flag applies to the multi-polygon records.
                return EmfPolyPolyRecord.Validate(b, false, limits);
            case EmfRecordType.PolyPolyline16:
            case EmfRecordType.PolyPolygon16:
                return EmfPolyPolyRecord.Validate(b, true, limits);
            case EmfRecordType.PolyDraw:
                return EmfPolyDrawRecord.Validate(b, false, limits);
            case EmfRecordType.PolyDraw16:
                return EmfPolyDrawRecord.Validate(b, true, limits);

            case EmfRecordType.CreatePen:
                return EmfCreatePenRecord.Validate(b);
            case EmfRecordType.ExtCreatePen:
                return EmfExtCreatePenRecord.Validate(b, limits);
            case EmfRecordType.CreateBrushIndirect:
                return EmfCreateBrushRecord.Validate(b);
            case EmfRecordType.CreateMonoBrush:
            case EmfRecordType.CreateDIBPatternBrushPt:
                return EmfDibBrushRecord.Validate(b, limits);
            case EmfRecordType.ExtCreateFontIndirectW:
                return EmfFontRecord.Validate(b);
            case EmfRecordType.CreatePalette:
                return EmfPaletteRecord.Validate(b, false);
            case EmfRecordType.SetPaletteEntries:
                // The palette flag is false for CreatePalette and true for SetPaletteEntries.
                // Neither case passes limits.
                return EmfPaletteRecord.Validate(b, true);

            case EmfRecordType.Comment:
                return EmfCommentRecord.Validate(b);

            case EmfRecordType.FillRgn:
            case EmfRecordType.FrameRgn:
            case EmfRecordType.InvertRgn:
            case EmfRecordType.PaintRgn:
            case EmfRecordType.ExtSelectClipRgn:
                // The actual record type is passed on because one region validator covers five
                // record kinds.
                return EmfRegionRecord.Validate(b, (EmfRecordType)type, limits);

            case EmfRecordType.BitBlt:
            case EmfRecordType.StretchBlt:
            case EmfRecordType.AlphaBlend:
            case EmfRecordType.TransparentBlt:
                // As with regions, one blit validator covers four kinds and needs the type to pick
                // a layout.
                return EmfBltRecord.Validate(b, (EmfRecordType)type, limits);
            case EmfRecordType.MaskBlt:
                return EmfMaskBltRecord.Validate(b, limits);
            case EmfRecordType.PlgBlt:
                return EmfPlgBltRecord.Validate(b, limits);
            case EmfRecordType.StretchDIBits:
                // The flag is true for StretchDIBits and false for SetDIBitsToDevice.
                return EmfDibitsRecord.Validate(b, true, limits);
            case EmfRecordType.SetDIBitsToDevice:
                return EmfDibitsRecord.Validate(b, false, limits);
            case EmfRecordType.ExtTextOutW:
                // The flag is true for the UTF-16 (W) text records and false for the single-byte
                // (A) ones. The same holds for PolyTextOut below.
                return EmfExtTextOutRecord.Validate(b, true, limits);
            case EmfRecordType.ExtTextOutA:
                return EmfExtTextOutRecord.Validate(b, false, limits);
            case EmfRecordType.PolyTextOutW:
                return EmfPolyTextOutRecord.Validate(b, true, limits);
            case EmfRecordType.PolyTextOutA:
                return EmfPolyTextOutRecord.Validate(b, false, limits);
            case EmfRecordType.SmallTextOut:
                return EmfSmallTextOutRecord.Validate(b, limits);

            case EmfRecordType.GradientFill:
                return EmfGradientFillRecord.Validate(b, limits);

            // These two fixed-size records are checked inline against a minimum span length only,
            // with no field-level check.
            case EmfRecordType.SetColorAdjustment: return b.Length < 32 ? "record-too-short" : null;
            case EmfRecordType.ColorCorrectPalette: return b.Length < 24 ? "record-too-short" : null;

            // Known types listed in the enum but given no case here fall through to null.
            default: return null; // skipped/no-op records: the walker's size check is all that applies
        }
    }
}
