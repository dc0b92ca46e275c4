/*
 * Checks that a WMF record is long enough for the fields of its function, returning null to accept
 * it or a short reason code. Validate strips the record header. It then either checks a minimum
 * parameter length directly or hands the parameter bytes to the validator for that record family.
 * Bitmap-carrying DIB records also receive the MetafileLimits. Functions that
 * WmfRecordTypes.IsKnown rejects, and known ones without a case, pass unchecked.
 */
using Lornetec.Metafile.Parsing;

namespace Lornetec.Metafile.Wmf;

/// <summary>
/// Validates one WMF record's field lengths (not its inner lengths) for the functions it
/// knows; unknown functions are accepted as they are.
/// </summary>
internal static class WmfRecordValidator
{
    /// <summary>
    /// Returns null when the record at <paramref name="record"/> is long enough for a known
    /// function (or is an unknown one); otherwise a short reason code.
    /// </summary>
    public static string? Validate(ushort function, ReadOnlySpan<byte> record, MetafileLimits limits)
    {
        if (!WmfRecordTypes.IsKnown(function))
        {
            return null;
        }

        // Skips the 6-byte WMF record header (32-bit size and 16-bit function), so every length
        // below counts parameter bytes. Slice throws on a record shorter than 6 bytes, so callers
        // must pass at least the header.
        var content = record.Slice(6);
        var type = (WmfRecordType)function;
        switch (type)
        {
            case WmfRecordType.ExtTextOut:
                return WmfExtTextOutRecord.Validate(content);
            case WmfRecordType.TextOut:
                return WmfTextOutRecord.Validate(content);
            case WmfRecordType.Polygon:
            case WmfRecordType.Polyline:
                return WmfPolyRecord.Validate(content);
            case WmfRecordType.PolyPolygon:
                return WmfPolyPolygonRecord.Validate(content);
            case WmfRecordType.Escape:
                return WmfEscapeRecord.Validate(content);
            case WmfRecordType.CreateFontIndirect:
                return WmfFontRecord.Validate(content);
            // Whether these two carry a source bitmap is decided from the function and the total
            // record length; the three DIB records below are always checked as carrying one.
            case WmfRecordType.DibBitBlt:
            case WmfRecordType.DibStretchBlt:
            {
                var source = WmfDibRecord.HasBitmap(function, record.Length);
                return WmfDibRecord.Validate(content, type, source, limits);
            }
            case WmfRecordType.DibCreatePatternBrush:
            case WmfRecordType.SetDibToDev:
            case WmfRecordType.StretchDib:
                return WmfDibRecord.Validate(content, type, hasBitmap: true, limits);
            // Without a bitmap, BitBlt needs 18 parameter bytes. With one, the first 16 bytes must
            // be present and the rest is checked as a 16-bit bitmap starting at offset 16.
            // StretchBlt below follows the same pattern with 22 and 20.
            case WmfRecordType.BitBlt:
            {
                if (!WmfDibRecord.HasBitmap(function, record.Length))
                {
                    return RequireAtLeast(content, 18);
                }

                var extra = RequireAtLeast(content, 16);
                return extra != null ? extra : WmfBitmap16.Validate(content[16..]);
            }
            case WmfRecordType.StretchBlt:
            {
                if (!WmfDibRecord.HasBitmap(function, record.Length))
                {
                    return RequireAtLeast(content, 22);
                }

                var extra = RequireAtLeast(content, 20);
                return extra != null ? extra : WmfBitmap16.Validate(content[20..]);
            }
            case WmfRecordType.CreatePatternBrush:
                return WmfBitmap16.Validate(content);
            case WmfRecordType.SetPalEntries:
            case WmfRecordType.CreatePalette:
            case WmfRecordType.AnimatePalette:
            {
                if (content.Length < 4)
                {
                    return "record-too-short";
                }

                var count = Le.U16(content, 2);
                return Le.InRange(4, count * 4L, content.Length) ? null : "palette-out-of-range";
            }
            case WmfRecordType.CreateRegion:
                return RequireAtLeast(content, 20);

            // These functions are accepted without any parameter bytes.
            case WmfRecordType.Eof:
            case WmfRecordType.SaveDC:
            case WmfRecordType.RealizePalette:
            case WmfRecordType.SetRelAbs:
                return null;

            // Each group below sets a minimum number of parameter bytes. WMF parameters are 16-bit
            // words, so 2 bytes is one word, 4 is two words, and so on up to 16 for the eight-word
            // Arc, Pie and Chord.
            case WmfRecordType.SetBkMode:
            case WmfRecordType.SetMapMode:
            case WmfRecordType.SetRop2:
            case WmfRecordType.SetPolyFillMode:
            case WmfRecordType.SetStretchBltMode:
            case WmfRecordType.SetTextCharExtra:
            case WmfRecordType.RestoreDC:
            case WmfRecordType.InvertRegion:
            case WmfRecordType.PaintRegion:
            case WmfRecordType.SelectClipRegion:
            case WmfRecordType.SelectObject:
            case WmfRecordType.SetTextAlign:
            case WmfRecordType.ResizePalette:
            case WmfRecordType.SetLayout:
            case WmfRecordType.DeleteObject:
            case WmfRecordType.SelectPalette:
                return RequireAtLeast(content, 2);

            case WmfRecordType.SetBkColor:
            case WmfRecordType.SetTextColor:
            case WmfRecordType.SetTextJustification:
            case WmfRecordType.SetWindowOrg:
            case WmfRecordType.SetWindowExt:
            case WmfRecordType.SetViewportOrg:
            case WmfRecordType.SetViewportExt:
            case WmfRecordType.OffsetWindowOrg:
            case WmfRecordType.OffsetViewportOrg:
            case WmfRecordType.LineTo:
            case WmfRecordType.MoveTo:
            case WmfRecordType.OffsetClipRgn:
            case WmfRecordType.FillRegion:
            case WmfRecordType.SetMapperFlags:
                return RequireAtLeast(content, 4);

            case WmfRecordType.CreateBrushIndirect:
            case WmfRecordType.ScaleWindowExt:
            case WmfRecordType.ScaleViewportExt:
            case WmfRecordType.ExcludeClipRect:
            case WmfRecordType.IntersectClipRect:
            case WmfRecordType.Ellipse:
            case WmfRecordType.FloodFill:
            case WmfRecordType.Rectangle:
            case WmfRecordType.SetPixel:
            case WmfRecordType.FrameRegion:
                return RequireAtLeast(content, 8);

            case WmfRecordType.CreatePenIndirect:
            case WmfRecordType.ExtFloodFill:
                return RequireAtLeast(content, 10);

            case WmfRecordType.RoundRect:
            case WmfRecordType.PatBlt:
                return RequireAtLeast(content, 12);

            case WmfRecordType.Arc:
            case WmfRecordType.Pie:
            case WmfRecordType.Chord:
                return RequireAtLeast(content, 16);

            // Known functions without a case here are accepted unchecked, like unknown ones.
            default:
                return null;
        }
    }

    /// <summary>
    /// Only a lower bound is checked; longer content is accepted.
    /// </summary>
    private static string? RequireAtLeast(ReadOnlySpan<byte> content, int length) =>
        content.Length >= length ? null : "record-too-short";
}
