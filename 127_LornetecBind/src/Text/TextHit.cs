using Lornetec.Bind.Types;

namespace Lornetec.Bind.Text;

/// <summary>One match of a <see cref="Criterion"/>.</summary>
/// <remarks>
/// <c>HitKey</c> is the deterministic identity of the hit. <c>Segments.Count == 1</c> in the
/// common case; multi-segment composites use the list. <c>FirstRange</c> is the projection
/// used by single-Range filters.
/// </remarks>
public sealed record TextHit(
  string HitKey,
  IReadOnlyList<HitSegment> Segments,
  string CriterionId,
  Origin Origin,
  float? Confidence)
{
  /// <summary>Text excerpt for the hit.</summary>
  public string Snippet { get; init; } = "";

  /// <summary>References this hit covers.</summary>
  public IReadOnlyList<string> Covers { get; init; } = [];

  /// <summary>Where the hit landed relative to the target's text layout.</summary>
  public HitPosition Position { get; init; }

  /// <summary>Text-only view of the hit.</summary>
  public string Text { get; init; } = "";

  /// <summary>Tree-browser path the hit lives in, or null for un-placed hits.</summary>
  public NameGroupRef? Group { get; init; }

  /// <summary>Range from the first to the last span of the first segment. Convenience for single-Range filters / save targets.</summary>
  public TextRange FirstRange
  {
    // Only the first segment counts; later segments on other pages or runs are left out of this
    // range.
    get
    {
      // Requires at least one segment with at least one span; an empty list throws here instead of
      // yielding an empty range.
      var firstSpan = Segments[0].Spans[0];
      var lastSpan = Segments[0].Spans[^1];
      // Length runs from the first span's start to the last span's end, gaps included: Start 10
      // and last span Start 20, Length 5 give Length 15.
      return new TextRange(Segments[0].Page, firstSpan.Start, lastSpan.Start + lastSpan.Length - firstSpan.Start);
    }
  }
}

/// <summary>A maximal run of <see cref="HitSpan"/>s whose split residue all lands in skip-chars.</summary>
/// <remarks>
/// All <see cref="Spans"/> share one Page. Identity via <c>HitKey</c> lives on
/// the parent <see cref="TextHit"/> — <see cref="HitSegment"/> is positional.
/// </remarks>
public sealed record HitSegment(int Page, IReadOnlyList<HitSpan> Spans, IReadOnlyList<Quad> Rects)
{
  /// <summary>Glyphs for each quad in <see cref="Rects" />. Index-paired with <see cref="Rects" />.</summary>
  public IReadOnlyList<GlyphId> Glyphs { get; init; }

  /// <summary>Per-word bboxes for each quad in <see cref="Rects" />. Index-paired with <see cref="Rects" />.</summary>
  public IReadOnlyList<Quad> Boxes { get; init; } = [];
}
