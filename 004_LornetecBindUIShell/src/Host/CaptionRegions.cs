using System.Linq;
using System.Runtime.CompilerServices;

namespace Lornetec.Bind.UI.Shell.Host;

/// <summary>
///     What the page says its draggable bands are, and the hit test over it. The page reports them in CSS
///     pixels, while a window's hit test is in device ones, so each test divides by the scale it is given.
///     Written and read from different threads, and one regionless report empties it, so a page without an
///     editor strip leaves no stale band behind. An immutable array swapped whole, so a move test never sees
///     a half-written set.
/// </summary>
internal sealed class CaptionRegions
{
    /// <summary>
    /// Replaced whole and never changed in place; Volatile pairs the writer's swap with the
    /// reader's read across threads.
    /// </summary>
    private Region[] _regions = [];

    public void Set(IEnumerable<Region> regions)
    {
        // ToArray copies the regions, so later changes to the caller's sequence cannot reach a hit
        // test.
        Volatile.Write(ref _regions, regions.ToArray());
    }

    public bool IsCaption(double x, double y, double scale)
    {
        // Device to CSS pixels: at scale 1.5, device x 300 tests as CSS x 200.
        var cx = x / scale;
        var cy = y / scale;
        var caption = false;

        // The last region containing the point decides, so a later non-draggable region cuts a
        // hole in an earlier draggable band.
        foreach (var region in Volatile.Read(ref _regions))
        {
            if (region.Contains(cx, cy))
            {
                caption = region.Draggable;
            }
        }

        return caption;
    }

    internal readonly record struct Region(int X, int Y, int Width, int Height, bool Draggable)
    {
        public bool Contains(double x, double y) => x >= X && y >= Y && x < X + Width && y < Y + Height;
    }
}
