/*
 * Holds the drawing attributes and coordinate-mapping state for one device context during
 * playback, and turns that state into a page matrix and a clip. The mapping-mode and extent
 * setters take the device size in pixels and millimeters. When either size is missing they
 * substitute a 96 DPI device, and they keep Isotropic extents at equal physical scale on both
 * axes. PageTransform reads the mode, origins and extents to map logical coordinates to device
 * pixels. Clone gives the shallow copy kept for SAVEDC.
 */
using Lornetec.Metafile.Model;
using SkiaSharp;

namespace Lornetec.Metafile.Playback;

/// <summary>
/// One device context: the GDI drawing state, including the mapping from Logical units to
/// Device units. <see cref="Clone"/> is a <c>MemberwiseClone</c>, so a SAVEDC/RESTOREDC
/// stack entry is a shallow copy of this state.
/// </summary>
internal sealed class DcState
{
    /// <summary>
    /// Codes stored in BkMode, PolyFillMode, Rop2 and StretchMode; only these values are named, but
    /// the fields accept any uint.
    /// </summary>
    public const uint TransparentBk = 1;
    public const uint OpaqueBk = 2;
    public const uint FillAlternate = 1;
    public const uint FillWinding = 2;
    public const uint R2Black = 1;
    public const uint R2Nop = 11;
    public const uint R2MaskPen = 9;
    public const uint R2CopyPen = 13;
    public const uint R2White = 16;
    public const uint StretchBlackOnWhite = 1;
    public const uint StretchWhiteOnBlack = 2;
    public const uint StretchColorOnColor = 3;
    public const uint StretchHalftone = 4;

    /// <summary>
    /// Fallbacks for a device that reports no size. The second constant equals 96 divided by 25.4,
    /// the pixels per millimeter of a 96 DPI device.
    /// </summary>
    private const float AssumedDpi = 96f;
    private const float DevicePixelsPerMillimeterAt96Dpi = 3.7795277f;

    public GdiPen Pen;
    public GdiBrush Brush;
    public GdiFont Font;
    public GdiPalette Palette;
    public SKColor TextColor;
    public SKColor BkColor;
    public uint BkMode;
    public uint TextAlign;
    public uint PolyFillMode;
    public uint Rop2;
    public uint StretchMode;
    public float MiterLimit;
    public bool ArcClockwise;
    public PointL BrushOrigin;
    public float CharExtra;
    public float BreakExtra;

    public MapMode MapMode;
    public SKPoint WindowOrg;
    public SKSize WindowExt;
    public SKPoint ViewportOrg;
    public SKSize ViewportExt;

    /// <summary>
    /// Applied on top of the page transform.
    /// </summary>
    public SKMatrix World;

    public SKPoint CurrentPosition;

    // Clip intersected with MetaClip when drawing.
    public SKPath? Clip;

    public SKPath? MetaClip;

    /// <summary>
    /// Origins, CurrentPosition, TextAlign, CharExtra, BreakExtra and both clips are left at their
    /// zero or null defaults.
    /// </summary>
    public DcState()
    {
        Pen = GdiPen.Stock(SKColors.Black);
        Brush = GdiBrush.Solid(SKColors.White);
        Font = GdiFont.System;
        Palette = GdiPalette.Default;
        TextColor = SKColors.Black;
        BkColor = SKColors.White;
        BkMode = OpaqueBk;
        PolyFillMode = FillAlternate;
        Rop2 = R2CopyPen;
        StretchMode = StretchBlackOnWhite;
        MiterLimit = 10f;
        MapMode = MapMode.Text;
        WindowExt = new SKSize(1, 1);
        ViewportExt = new SKSize(1, 1);
        World = SKMatrix.Identity;
    }

    /// <summary>
    /// MemberwiseClone copies references, so a saved entry and the live state share the same Clip
    /// and MetaClip path objects. Reassigning a field in one leaves the other alone, but mutating a
    /// shared path affects both.
    /// </summary>
    public DcState Clone() => (DcState)MemberwiseClone();

    private static bool IsFixedMapMode(MapMode mode) =>
        mode is MapMode.Isotropic or MapMode.Anisotropic;

    public void SetMapMode(MapMode mode, SKSize devicePx, SKSize deviceMm)
    {
        // Reselecting Isotropic or Anisotropic while already in that mode keeps the extents the
        // metafile has set; any other mode is recomputed.
        if (mode == MapMode)
        {
            if (IsFixedMapMode(mode))
            {
                return;
            }
        }

        MapMode = mode;
        // devW and devH are the device's width and height in millimeters, not a per-pixel value.
        var (devW, devH) = DeviceMillimetersPerDevicePixel(devicePx, deviceMm);
        // The local function returns logical units per device millimeter. Isotropic starts with
        // the LoMetric factor, and the default arm, which covers Twips, is the reciprocal of the
        // Twips factor used in PageTransform.
        float DeviceMillimetersPerLogicalUnit() => mode switch
        {
            MapMode.LoMetric => 10,
            MapMode.HiMetric => 100,
            MapMode.LoEnglish => 1 / 0.254f,
            MapMode.HiEnglish => 1 / 0.0254f,
            MapMode.Isotropic => 10,
            _ => 1 / 0.017638888f,
        };

        if (mode == MapMode.Text)
        {
            WindowExt = new SKSize(1, 1);
            ViewportExt = new SKSize(1, 1);
            return;
        }

        // Switching into Anisotropic from another mode keeps whatever extents were already set.
        if (mode == MapMode.Anisotropic)
        {
            return;
        }

        // The window extent becomes the device size in logical units and the viewport extent the
        // device size in pixels, with y negated. Example: LoMetric on a 210x297 mm, 794x1123 px
        // device gives WindowExt 2100x2970 and ViewportExt 794x-1123. Isotropic is not forced to
        // equal scale here.
        var unit = DeviceMillimetersPerLogicalUnit();
        WindowExt = new SKSize(devW * unit, devH * unit);
        ViewportExt = new SKSize(DevicePixelOrAssumedDpi(devicePx.Width), -DevicePixelOrAssumedDpi(devicePx.Height));
    }

    public void SetExtent(bool viewport, int cx, int cy, SKSize devicePx, SKSize deviceMm)
    {
        // Extents can only be set in Isotropic or Anisotropic, and a zero in either dimension
        // ignores the whole call.
        if (!IsFixedMapMode(MapMode) || cx == 0 || cy == 0)
        {
            return;
        }

        if (viewport)
        {
            ViewportExt = new SKSize(cx, cy);
        }
        else
        {
            WindowExt = new SKSize(cx, cy);
        }

        ForceIsotropic(devicePx, deviceMm);
    }

    public bool ScaleExtent(
        bool viewport, int xNum, int xDenom, int yNum, int yDenom, SKSize devicePx, SKSize deviceMm)
    {
        // True means the record was handled even when nothing changed; false is returned only when
        // a result does not fit in an int.
        if (!IsFixedMapMode(MapMode))
        {
            return true;
        }

        if (xNum == 0 || xDenom == 0 || yNum == 0 || yDenom == 0)
        {
            return true;
        }

        var ext = viewport ? ViewportExt : WindowExt;
        // Products are taken in long from the truncated float extent, and the division truncates
        // toward zero. For example, a window width of 1000 scaled by 1/3 gives 333.
        var cx = (long)ext.Width * xNum / xDenom;
        var cy = (long)ext.Height * yNum / yDenom;
        if (cx is > int.MaxValue or < int.MinValue || cy is > int.MaxValue or < int.MinValue)
        {
            return false;
        }

        // A result that truncates to zero becomes 1, so the extent stays nonzero. For example,
        // 1000 scaled by 1/2000 gives 0, which is stored as 1.
        var scaled = new SKSize(
            cx == 0 ? 1 : (int)cx,
            cy == 0 ? 1 : (int)cy);
        if (viewport)
        {
            ViewportExt = scaled;
        }
        else
        {
            WindowExt = scaled;
        }

        ForceIsotropic(devicePx, deviceMm);
        return true;
    }

    private void ForceIsotropic(SKSize devicePx, SKSize deviceMm)
    {
        if (MapMode != MapMode.Isotropic || WindowExt.Width == 0 || WindowExt.Height == 0)
        {
            return;
        }

        var (devW, devH) = DeviceMillimetersPerDevicePixel(devicePx, deviceMm);
        var devPxW = DevicePixelOrAssumedDpi(devicePx.Width);
        var devPxH = DevicePixelOrAssumedDpi(devicePx.Height);
        // ratio and ratioH are millimeters per logical unit along each axis: viewport pixels times
        // device millimeters, divided by device pixels times window units.
        var ratio = Math.Abs((double)ViewportExt.Width * devW / (devPxW * WindowExt.Width));
        var ratioH = Math.Abs((double)ViewportExt.Height * devH / (devPxH * WindowExt.Height));
        if (ratio == 0 || ratioH == 0)
        {
            return;
        }

        // The axis with the larger scale has its viewport extent shrunk to the smaller scale,
        // rounded half up and kept at least 1 in magnitude with its sign. Example: at 1 mm per
        // pixel, WindowExt 10x10 and ViewportExt 40x20 give ratio 4 and ratioH 2, so the viewport
        // width becomes 20.
        if (ratio > ratioH)
        {
            var snapped = Math.Floor((ViewportExt.Width * ratioH / ratio) + 0.5);
            ViewportExt = new SKSize(snapped == 0 ? (ViewportExt.Width >= 0 ? 1 : -1) : (float)snapped, ViewportExt.Height);
        }
        else
        {
            var snapped = Math.Floor((ViewportExt.Height * ratio / ratioH) + 0.5);
            ViewportExt = new SKSize(ViewportExt.Width, snapped == 0 ? (ViewportExt.Height >= 0 ? 1 : -1) : (float)snapped);
        }
    }

    private static float DevicePixelOrAssumedDpi(float devicePx) => devicePx > 0 ? devicePx : AssumedDpi;

    /// <summary>
    /// Returns the device size in millimeters. A missing dimension is derived from the pixel size
    /// at 96 DPI, so with no sizes at all each axis is 25.4 mm.
    /// </summary>
    private static (float devW, float devH) DeviceMillimetersPerDevicePixel(SKSize devicePx, SKSize deviceMm) =>
        (
            deviceMm.Width > 0 ? deviceMm.Width : DevicePixelOrAssumedDpi(devicePx.Width) * 25.4f / AssumedDpi,
            deviceMm.Height > 0 ? deviceMm.Height : DevicePixelOrAssumedDpi(devicePx.Height) * 25.4f / AssumedDpi);

    public SKMatrix PageTransform(SKSize devicePx, SKSize deviceMm)
    {
        // Device pixels per millimeter, falling back to the 96 DPI value when no millimeter size
        // is known.
        var dpmX = deviceMm.Width > 0 ? devicePx.Width / deviceMm.Width : DevicePixelsPerMillimeterAt96Dpi;
        var dpmY = deviceMm.Height > 0 ? devicePx.Height / deviceMm.Height : DevicePixelsPerMillimeterAt96Dpi;

        float sx, sy;
        switch (MapMode)
        {
            // Fixed-unit modes scale by pixels per millimeter times millimeters per logical unit
            // and negate y, so logical y grows upward. Their extents are not read here.
            case MapMode.LoMetric:
                sx = dpmX * 0.1f;
                sy = -dpmY * 0.1f;
                break;
            case MapMode.HiMetric:
                sx = dpmX * 0.01f;
                sy = -dpmY * 0.01f;
                break;
            case MapMode.LoEnglish:
                sx = dpmX * 0.254f;
                sy = -dpmY * 0.254f;
                break;
            case MapMode.HiEnglish:
                sx = dpmX * 0.0254f;
                sy = -dpmY * 0.0254f;
                break;
            case MapMode.Twips:
                sx = dpmX * 0.017638888f;
                sy = -dpmY * 0.017638888f;
                break;
            // The scale is viewport over window extent per axis with signs kept, so a negative
            // extent flips that axis.
            case MapMode.Isotropic:
            case MapMode.Anisotropic:
                sx = WindowExt.Width != 0 ? ViewportExt.Width / WindowExt.Width : 1;
                sy = WindowExt.Height != 0 ? ViewportExt.Height / WindowExt.Height : 1;
                break;
            default:
                sx = 1;
                sy = 1;
                break;
        }

        // The translation sends WindowOrg to ViewportOrg. With WindowOrg.X 100, ViewportOrg.X 0
        // and sx 2, tx is -200, and logical x 100 lands on device x 0.
        var tx = ViewportOrg.X - (WindowOrg.X * sx);
        var ty = ViewportOrg.Y - (WindowOrg.Y * sy);
        return new SKMatrix(sx, 0, tx, 0, sy, ty, 0, 0, 1);
    }

    /// <summary>
    /// The clip to apply for the current record: <see cref="Clip"/> intersected with
    /// <see cref="MetaClip"/>. A newly built intersection is added to <paramref name="owned"/>.
    /// Null means no clip.
    /// </summary>
    public SKPath? EffectiveClip(List<SKPath> owned)
    {
        if (MetaClip == null)
        {
            return Clip;
        }

        if (Clip == null)
        {
            return MetaClip;
        }

        // A null result from Op is replaced by an empty path, which clips away all drawing. Only
        // this new path goes into owned; the Clip or MetaClip returned above stays referenced by
        // the state.
        var combined = MetaClip.Op(Clip, SKPathOp.Intersect) ?? new SKPath();
        owned.Add(combined);
        return combined;
    }
}
