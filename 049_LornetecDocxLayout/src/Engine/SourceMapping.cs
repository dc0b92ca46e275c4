namespace Lornetec.Docx.Layout.Engine;

using System.Diagnostics.CodeAnalysis;

using Lornetec.Docx.Layout.Model;

/// <summary>
/// A span of laid-out text together with the source-document position it
/// came from, so a printed character can be traced back to the run (and
/// paragraph) that produced it. Experimental: offsets and identity are
/// still settling.
/// </summary>
[Experimental(SourceMapDiagnostic.Id)]
public sealed record SourceMapping
{
    /// <summary>
    /// The run-local character offset this text starts at. It re-bases
    /// monotonically within the logical run: every run-piece emitted for
    /// that run — including further pieces of a field result or a
    /// tracked change — continues the same numbering rather than
    /// restarting at each run piece.
    /// </summary>
    public int TextStart { get; init; } = 0;

    /// <summary>
    /// Characters covered by this mapping, counted from TextStart; zero unless set.
    /// </summary>
    public int Length { get; init; } = 0;

    /// <summary>
    /// Required, so every mapping must name its source position when it is constructed.
    /// </summary>
    public required SourcePosition SourcePosition { get; init; }
}
