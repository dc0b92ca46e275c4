namespace Lornetec.Bind.UI.Shell.Host;

/// <summary>
///     Whether this press completes a double-click, so the title bar's double-click can be sent to the page
///     from the press itself. Matched on the times and positions the caller passes in; a press that completes
///     a double-click starts no new one.
/// </summary>
internal sealed class CaptionClicks
{
    private readonly long _doubleClickMs;
    private readonly int _width;
    private readonly int _height;
    private long? _last;
    private int _x;
    private int _y;

    public CaptionClicks(long doubleClickMs, int width, int height)
    {
        _doubleClickMs = doubleClickMs;
        _width = width;
        _height = height;
    }

    public bool IsDouble(long ms, int x, int y)
    {
        // Counts as a double only within the window and within half the width and height: with
        // width 4, x may move by up to 2.
        var double_click = _last is { } last && ms - last <= _doubleClickMs
            && Math.Abs(x - _x) * 2 <= _width && Math.Abs(y - _y) * 2 <= _height;

        // A completed double clears the first press, so a third quick press starts a new pair.
        _last = double_click ? null : ms;
        _x = x;
        _y = y;
        return double_click;
    }
}
