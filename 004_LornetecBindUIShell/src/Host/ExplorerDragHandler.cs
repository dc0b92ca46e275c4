using System.Reflection;
using Lornetec.Bind.Worker.Contracts;
using Lornetec.Utilities.NetStandard.Logging;
using Xilium.CefGlue;
using Xilium.CefGlue.Common.Handlers;

namespace Lornetec.Bind.UI.Shell.Host;

/// <summary>
///     Reads an OS file drag over the window, and passes on the page's draggable regions.
/// </summary>
internal sealed class ExplorerDragHandler : DragHandler
{
    /// <summary>
    /// Logger named after this class, like the others, without naming the type by hand.
    /// </summary>
    private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(MethodBase.GetCurrentMethod()!.DeclaringType!);

    private readonly Action<string[]> _dragging;
    private readonly Action<CefBrowser, CefDraggableRegion[]>? _regions;

    public ExplorerDragHandler(Action<string[]> dragging, Action<CefBrowser, CefDraggableRegion[]>? regions = null)
    {
        _dragging = dragging;
        _regions = regions;
    }

    /// <summary>
    ///     Reports the files of a drag entering the window; the drag itself is never refused here.
    /// </summary>
    protected override bool OnDragEnter(CefBrowser browser, CefDragData dragData, CefDragOperationsMask mask)
    {
        Entered(() =>
        {
            // A drag that isn't of files gives null, which Entered reports as an empty list.
            var paths = dragData.IsFile ? dragData.GetFilePaths() : null;
            // Paths reach the log only through the sanitizer; the counts need no sanitising.
            Log.Debug($"Drag enter (CEF): {paths?.Length ?? 0} path(s), {paths?.Count(Path.IsPathRooted) ?? 0} rooted {string.Join(" ", (paths ?? []).Select(LogSanitizer.SanitizeFilePath))}");
            return paths;
        });

        // Returning false lets CEF carry on with the drag; true would cancel it.
        return false;
    }

    /// <summary>
    ///     Passes on where the page's own draggable bands are, for the main frame only.
    /// </summary>
    protected override void OnDraggableRegionsChanged(CefBrowser browser, CefFrame frame, CefDraggableRegion[]? draggable)
    {
        // Only the main frame's bands count; a subframe's report must not replace them.
        if (_regions == null || !frame.IsMain)
        {
            return;
        }

        try
        {
            // A null report becomes an empty one, so the receiver clears its bands rather than
            // keeping stale ones.
            _regions(browser, draggable ?? []);
        }
        catch (Exception ex)
        {
            Log.Error($"Taking the page's caption regions failed\n{FailureCause.Of(ex)}");
        }
    }

    /// <summary>
    ///     The enter, behind a delegate so the failure path can be exercised without CEF's native records.
    ///     Enumerating a drag's files touches the platform, and anything that escapes the overload would
    ///     unwind into CEF's own frames.
    /// </summary>
    internal void Entered(Func<string[]?> paths)
    {
        try
        {
            // Enumerating the files and the callback share one try, so a failure in either is only
            // logged.
            _dragging(paths() ?? []);
        }
        catch (Exception ex)
        {
            Log.Error($"Reading a drag into the window failed\n{FailureCause.Of(ex)}");
        }
    }
}
