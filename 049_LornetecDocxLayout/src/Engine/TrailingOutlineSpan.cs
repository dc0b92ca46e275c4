using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>
/// The paragraph mark's run properties ride a trailing marker run over every body
/// line's last piece, so the writer can vend a separate containing span for it. The writer
/// folds spans it cannot tell apart into one and cannot emit an empty span, so this must run
/// only when that containing span really exists — <see cref="SpansTrailingMark"/> over there:
/// a real trailing <c>&lt;w:tab&gt;</c>'s span, still open when the tab ends the line, before
/// the mark supplies the next span; otherwise only after a span-closing run.
/// Inert when the mark shares that run's own outline (one containing span either side) or the
/// following body line keeps formatting that matches the mark.
/// </summary>
internal static class TrailingOutlineSpan
{
    /// <summary>
    /// The mark's <c>w:outline</c> keeps its own mark-only span; with the same outline as the
    /// run the marker is vended nowhere.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static ParagraphFrame Apply(ParagraphFrame frame, bool holdsMark = true) => null!;

    /// <summary>Splits a marked line's <c>w:outline</c>, so the mark has its own span.</summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static RunFrame[] MarkLine(LineFrame line, RunProperties mark) => null!;

    /// <summary>
    /// Counts the pieces among runs from start to end, the span the writer would emit separately.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static int CountPieces(IReadOnlyList<RunFrame> runs, int start, int end) => 0;

    /// <summary>
    /// A character that starts a new piece, so pieces on either side of it stay distinct for the
    /// writer.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool IsPieceBreaker(char ch) => true;

    /// <summary>
    /// The same effective <c>w:outline</c> value — no props being one.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    internal static bool SharesOutline(RunProperties? run, RunProperties? other) => true;
}
