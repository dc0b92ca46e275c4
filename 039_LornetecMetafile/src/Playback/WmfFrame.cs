using Lornetec.Metafile;
using Lornetec.Metafile.Model;
using Lornetec.Metafile.Parsing;
using Lornetec.Metafile.Wmf;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>
/// The WMF world-to-device mapping. The metafile author chose an arbitrary logical unit grid
/// by declaring its logical extent (via META_SETWINDOWORG / META_SETWINDOWEXT, or a placeable
/// header) and how many logical units make up an inch (1440 by default). This struct bundles
/// the two together.
/// </summary>
internal readonly record struct WmfFrame(float OrgX, float OrgY, float ExtX, float ExtY, float UnitsPerInch)
{
    /// <summary>Device resolution, in pixels per inch.</summary>
    public const float DeviceDpi = 96f;

    /// <summary>Window origin, in logical units.</summary>
    public float OrgX { get; init; } = OrgX;

    /// <summary>Window origin, in logical units.</summary>
    public float OrgY { get; init; } = OrgY;

    /// <summary>Window extent, in logical units.</summary>
    public float ExtX { get; init; } = ExtX;

    /// <summary>Window extent, in logical units.</summary>
    public float ExtY { get; init; } = ExtY;

    /// <summary>Logical units per inch: from the placeable header's <c>Inch</c>, or the
    /// 1440 default when no placeable header is present.</summary>
    public float UnitsPerInch { get; init; } = UnitsPerInch;

    /// <summary>Device output dimension of the whole picture, in pixels at 96 DPI.</summary>
    public SKSize DevicePx => new(
        Math.Max(Math.Abs(ExtX) * DeviceDpi / UnitsPerInch, .001f),
        Math.Max(Math.Abs(ExtY) * DeviceDpi / UnitsPerInch, .001f));

    /// <summary>
    /// Determines the frame from the file: placeable header first, then the first valid
    /// SETWINDOWORG/SETWINDOWEXT records. Returns <c>null</c> when the extent is
    /// unknown or zero.
    /// </summary>
    public static WmfFrame? Of(MetafileDocument doc)
    {
        // Placeable bounds are taken only when both spans are non-zero; a degenerate header falls
        // through to the window records.
        if (doc.Placeable is { Right: var right, Left: var left, Bottom: var bottom, Top: var top } p
            && right != left && bottom != top)
        {
            // A non-positive Inch would divide by zero in DevicePx, so 1440 stands in for it.
            return new(left, top, right - left, bottom - top,
                p.Inch > 0 ? p.Inch : 1440);
        }

        // Only the first valid SetWindowOrg and SetWindowExt count; the `is null` guards ignore
        // later ones.
        short? ox = null, oy = null, ex = null, ey = null;
        var span = doc.Data.Span;
        foreach (var rec in doc.Records)
        {
            if (rec.Family is not RecordFamily.Wmf || !rec.IsValid) continue;
            switch ((WmfRecordType)rec.Type)
            {
                // The parameters after the 6-byte record header hold Y first, then X, so each pair
                // is read reversed.
                case WmfRecordType.SetWindowOrg when ox is null:
                    (oy, ox) = (Le.I16(rec.Slice(span)[6..], 0), Le.I16(rec.Slice(span)[6..], 2));
                    break;
                case WmfRecordType.SetWindowExt when ex is null:
                    (ey, ex) = (Le.I16(rec.Slice(span)[6..], 0), Le.I16(rec.Slice(span)[6..], 2));
                    break;
            }
            // Once both are found, the rest of the file is not scanned.
            if (ex is not null && ox is not null) break;
        }
        // A missing origin defaults to 0,0, but a missing or zero extent gives null because there
        // is no size to map.
        if (ex is not { } w || ey is not { } h || w == 0 || h == 0) return null;
        return new(ox ?? 0, oy ?? 0, w, h, 1440f);
    }
}
