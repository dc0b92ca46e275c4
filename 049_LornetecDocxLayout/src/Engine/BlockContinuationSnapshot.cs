namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// Type-erased snapshot of a block's continuation state, paired with the layout it
/// belongs to. Captured when the body block-loop begins a block fresh and at the
/// end of each placement call, restored before each <see cref="IBlockLayout.PlaceInto"/>
/// and <see cref="IBlockLayout.ForceBreakAfterCurrent"/> call.
/// </summary>
/// <remarks>
/// <para>The body block-loop places each block fresh on its first attempt and, when only a sliver
/// remains on the page, places it a second time after the page break — the second time after
/// restoring this snapshot, so the attempt resumes exactly where the first left off. Only
/// <see cref="Paragraph"/> and <see cref="Table"/> carry cross-fragment state.</para>
/// <para>The abstract <see cref="Layout"/> + <see cref="RestoreInto"/> contract handles type
/// erasure once: every concrete subclass captures its narrow layout type and dispatches its
/// own <c>Restore</c> method. Adding a new continuation-aware block layout means one new
/// subclass, no caller edits.</para>
/// </remarks>
internal abstract record BlockContinuationSnapshot
{
    /// <summary>The captured layout. Caller asserts identity before restoring.</summary>
    internal abstract IBlockLayout Layout { get; }

    /// <summary>Restore this snapshot onto its captured layout.</summary>
    internal abstract void RestoreInto();

    /// <summary>
    /// Captures state for paragraph and table layouts and returns <c>null</c> when there is
    /// no current layout. Throws <see cref="InvalidOperationException"/> for any other
    /// layout type, so a newly introduced layout type cannot silently miss continuation state.
    /// </summary>
    internal static BlockContinuationSnapshot? Capture(IBlockLayout? current) => current switch
    {
        null => null,
        ParagraphBlockLayout paragraph => new Paragraph(paragraph, paragraph.Snapshot()),
        TableBlockLayout table => new Table(table, table.SnapshotResumeRow()),
        _ => throw new InvalidOperationException(
            $"Cannot snapshot a '{current.GetType().Name}' block continuation — only paragraph "
            + "and table continuations carry cross-fragment state."),
    };

    /// <summary>
    /// Paragraph continuation. Restores <see cref="ParagraphBlockLayout.Snapshot"/> via
    /// <see cref="ParagraphBlockLayout.Restore"/>.
    /// </summary>
    private sealed record Paragraph(ParagraphBlockLayout Instance, ParagraphBlockLayout.ContinuationState State)
        : BlockContinuationSnapshot
    {
        /// <summary>
        /// Exposed as the base interface so callers can compare identity with the current layout
        /// before restoring, without knowing the concrete type.
        /// </summary>
        internal override IBlockLayout Layout => Instance;

        /// <summary>
        /// Restores the state captured at construction; the same snapshot can be restored more than
        /// once, so each retry resumes from the same point.
        /// </summary>
        internal override void RestoreInto() => Instance.Restore(State);
    }

    /// <summary>
    /// Table continuation. Restores <see cref="TableBlockLayout.SnapshotResumeRow"/> via
    /// <see cref="TableBlockLayout.RestoreResumeRow"/>.
    /// </summary>
    private sealed record Table(TableBlockLayout Instance, TableBlockLayout.ResumeRowSnapshot State)
        : BlockContinuationSnapshot
    {
        internal override IBlockLayout Layout => Instance;

        /// <summary>
        /// Only the resume row is saved for a table, so any other table state is left as it stands
        /// when this is restored.
        /// </summary>
        internal override void RestoreInto() => Instance.RestoreResumeRow(State);
    }
}
