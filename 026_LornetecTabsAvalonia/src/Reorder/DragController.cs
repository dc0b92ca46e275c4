using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Threading;
using Lornetec.Tabs.Avalonia.Platform;
#if AVALONIA_WIN32 || AVALONIA_X11 || AVALONIA_MACOS || AVALONIA_BROWSER
using Lornetec.Tabs.Avalonia.Platform.Native;
#endif

namespace Lornetec.Tabs.Avalonia.Reorder
{
    /// <summary>
    /// The lifecycle phase of a tab drag.
    /// </summary>
    internal enum DragPhase
    {
        None,
        /// <summary>Press recorded; nothing gesture-meaningful has happened yet.</summary>
        PendingDrag,
        /// <summary>Movement crossed the activation threshold; pure in-strip reorder.</summary>
        ReorderDragging,
        /// <summary>Pointer crossed the detach margin (auto-tear: cursor follows a nascent window).</summary>
        Detached,
        /// <summary>Native nascent window promotion is in progress.</summary>
        TearingOff,
        /// <summary>Nascent window, hovering over a compatible target: in-target reorder.</summary>
        LiveInsertPreview,
        WindowDragging,
    }

    /// <summary>
    /// An input event that drives a drag phase transition.
    /// </summary>
    internal enum DragTrigger
    {
        Press,
        MoveBeyondThreshold,
        LeaveStrip,
        EnterStrip,
        LeaveTarget,
        GrabWindow,
        Release,
        Escape,
        CaptureLost,
        WindowClosed,
        /// <summary>The drag was called off by code rather than by the user's input.</summary>
        Cancel,
        /// <summary>A poll of the pointer found the drag can no longer go on (its button is no longer held).</summary>
        CancelPoll,
    }
}
