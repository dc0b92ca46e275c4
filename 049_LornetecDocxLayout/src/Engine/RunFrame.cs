using Lornetec.Docx.Layout.Fonts;
using Lornetec.Docx.Layout.Model;

namespace Lornetec.Docx.Layout.Engine;

/// <summary>Positioned run frame: the visible text of one or more adjacent runs on one emitted line.</summary>
/// <param name="RunIndex">0-based index of the frame's first (leftmost) run in the paragraph.</param>
/// <param name="Text">Visible characters of the frame as positioned.</param>
/// <param name="Bounds">Lornetec.Docx.Layout.Model.LayoutRect occupied by the frame on its line.</param>
/// <param name="Style">Lornetec.Docx.Layout.Model.RunProperties of the frame's first run.</param>
/// <param name="Font">Lornetec.Docx.Layout.Fonts.ResolvedFont resolved from <paramref name="Style"/>.</param>
public sealed record RunFrame(
    int RunIndex,
    string Text,
    LayoutRect Bounds,
    RunProperties Style,
    ResolvedFont Font)
{
    /// <summary>Extra width added to the frame's spaces by justification; 0 when not justified.</summary>
    internal double SpaceExpansion { get; init; }

    /// <summary>Resolved bidirectional embedding level of the frame's text.</summary>
    internal byte Level { get; init; }

    /// <summary>Whether the frame's run carries a revision.</summary>
    internal bool HasRevision { get; init; }
}
