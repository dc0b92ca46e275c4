using Lornetec.Tabs.Avalonia.Platform;

namespace Lornetec.Tabs.Avalonia.Reorder
{
    /// <summary>
    /// Outcome of releasing outside the current window.
    /// </summary>
    internal enum TearOffDecision
    {
        /// <summary>
        /// Releasing outside the window neither tears off tabs nor moves the window.
        /// </summary>
        None,
        /// <summary>Tear off one or more selected tabs into a new window.</summary>
        TearOffMulti,
        /// <summary>Lone tab outside its window: move the whole window (no new window).</summary>
        MoveWindowSingle
    }
}
