using System;
using System.Drawing;

namespace ElraVan.Hosting.Avalonia;

/// <summary>
/// Common composition-window detach and focus contract.
/// </summary>
public interface INativeContentHost
{
    /// <summary>Diagnostic Win32 handle for the hosted composition window.</summary>
    nint DiagnosticHwnd { get; }

    /// <summary>Parks the hosted content for later reuse.</summary>
    void Park();

    /// <summary>Detaches the hosted content and releases adapter-owned Win32 resources.</summary>
    void Detach();

    /// <summary>Moves keyboard focus into the hosted content.</summary>
    void FocusContent();

    /// <summary>
    /// Drops the composition window within its holder's z-order. Returns
    /// whether the window still existed to lower.
    /// </summary>
    bool SendToBack();

    /// <summary>
    /// Applies <paramref name="size"/> to a composition window that has not
    /// been created yet, so it is created at that size instead of a one-pixel
    /// placeholder. No effect once the window exists.
    ///
    /// Returns whether the size was applied before the content is created.
    /// Thread: UI.
    /// </summary>
    bool TryApplyInitialSize(Size size);

    /// <summary>
    /// Requests one invocation after the composition window has rendered.
    /// Returns whether rendering was requested. Thread: UI.
    /// </summary>
    bool NotifyWhenRendered(Action onRendered);
}
