using Avalonia;
using Avalonia.Controls.Shapes;
using Avalonia.Controls.Templates;

namespace Lornetec.Tabs.Avalonia.Reorder
{
    /// <summary>
    /// Outcome of force-committing a restore-in-flight.
    /// </summary>
    internal enum RestoreOutcome
    {
        None,
        Restored,
        /// <summary>
        /// The in-flight restore was forced to commit rather than finishing as Restored.
        /// </summary>
        ForceCommitted
    }

    /// <summary>
    /// Host-side contract a drop target implements so the controller can drive
    /// a nascent-window preview (per-tab reorder-class packing).
    /// Unlike the old synthetic overlay headers, every tab here is real model
    /// data: <see cref="BeginPreview"/> inserts a placeholder at
    /// <c>incoming</c> (the model is afterwards exact initially-built state),
    /// and the header-remove handshake makes the single-header own-window case
    /// a pure reorder against that same insert.
    /// </summary>
    internal interface ITabDropTarget
    {
        /// <summary>
        /// UpdatePreview returns this when no incoming index applies. Real indices are zero or
        /// more, so -1 cannot collide with one.
        /// </summary>
        const int NoPreview = -1;

        /// <summary>
        /// Begins a preview for <paramref name="item"/> (its header template
        /// carried from the source): inserts a model placeholder at
        /// <c>incoming</c> and positions its slot under the grab.
        /// </summary>
        /// <returns>The clamped incoming index.</returns>
        int BeginPreview(
            object item, IDataTemplate? header, PixelPoint screen,
            Point tabGrabOffset, bool ghost, int incoming);

        /// <summary>
        /// Per-move hit-test: returns the incoming index (or <see cref="NoPreview"/>).
        /// </summary>
        int UpdatePreview(PixelPoint screen);
        /// <summary>
        /// Ends the preview without the final redistribution that CommitPreview performs.
        /// </summary>
        void EndPreview();

        /// <summary>
        /// Final redistribution: the placeholder stays where the header
        /// stopped and the survivors reflow to the packed extents.
        /// </summary>
        PreviewCommit CommitPreview();
    }
}
