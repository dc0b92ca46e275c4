namespace Lornetec.Docx.Layout.Engine;

using Lornetec.Docx.Layout.Model;

/// <summary>
/// A source-tagged run of characters: <paramref name="Length"/> characters
/// starting at <paramref name="RunStart"/> of <paramref name="Run"/>,
/// placed at output position <paramref name="Start"/>.
/// </summary>
internal sealed record SourceSpan(int Start, int Length, TextRun Run, int RunStart);

/// <summary>A position in a run's text.</summary>
internal readonly record struct SourcePoint(TextRun Run, int Start)
{
    /// <summary>The point <paramref name="taken"/> characters later in the same run.</summary>
    public SourcePoint After(int taken) => new(Run, this.Start + taken);
}

/// <summary>
/// Building and slicing lists of source-tagged segments, keeping them
/// non-overlapping and sorted.
/// </summary>
internal static class SourceSpans
{
    /// <summary>
    /// Appends the segments of one source-backed piece (at output position
    /// <paramref name="textLength"/>); a <see langword="null"/> source is a
    /// synthetic piece that terminates any current segment.
    /// </summary>
    public static IReadOnlyList<SourceSpan> Append(
        IReadOnlyList<SourceSpan> spans, int textLength, SourcePoint? source, int pieceLength)
    {
        // A null source adds nothing; the gap it leaves in output positions keeps the next piece
        // from coalescing with the one before.
        return (source is SourcePoint point)
            ? SourceSpans.Append(spans, new SourceSpan(textLength, pieceLength, point.Run, point.Start))
            : spans;
    }

    /// <summary>
    /// Appends a source-backed piece that is already broken into segments:
    /// positions are offset by the piece's output
    /// position, so a mid-string source switch yields its own segment.
    /// </summary>
    public static IReadOnlyList<SourceSpan> Append(
        IReadOnlyList<SourceSpan> spans, int textLength, IReadOnlyList<SourceSpan> pieceSpans)
    {
        var next = spans;

        foreach (var piece in pieceSpans)
        {
            // Piece-local starts become output starts: a segment at 2 in a piece placed at 10
            // lands at 12.
            next = SourceSpans.Append(next, piece with { Start = textLength + piece.Start });
        }

        return next;
    }

    /// <summary>Appends one complete segment, coalescing with the last so that a run's characters stay one mapping.</summary>
    private static IReadOnlyList<SourceSpan> Append(IReadOnlyList<SourceSpan> spans, SourceSpan next)
    {
        if (spans.Count > 0 && spans[^1] is { } last)
        {
            // Coalesce only when contiguous both in output and in the same run instance, e.g.
            // (0,3,run@5) then (3,2,run@8) becomes (0,5,run@5).
            if (last.Start + last.Length == next.Start &&
                ReferenceEquals(last.Run, next.Run) &&
                last.RunStart + last.Length == next.RunStart)
            {
                // The input list is copied, never modified, so earlier lists keep their contents.
                var extended = spans.ToList();
                extended[^1] = last with { Length = last.Length + next.Length };
                return extended;
            }
        }

        var appended = new List<SourceSpan>(spans);
        appended.Add(next);
        return appended;
    }

    /// <summary>Maps the tagged characters among the <paramref name="length"/> output characters starting at output position <paramref name="start"/>.</summary>
    public static IReadOnlyList<SourceSpan> Slice(IReadOnlyList<SourceSpan> spans, int start, int length)
    {
        var (sliced, taken) = (new List<SourceSpan>(), 0);

        foreach (var span in spans)
        {
            // Stop once the requested range is covered.
            if (taken >= length || span.Start >= start + length)
            {
                break;
            }

            // The segment's portion at or after the requested start.
            var skip = Math.Max(0, start - span.Start);
            // A segment wholly before start gives a non-positive take and is skipped. Example:
            // segment (4,6,run@10) sliced at 7 for 2 gives (0,2,run@13).
            var take = Math.Min(span.Length - skip, start + length - span.Start - skip);

            if (take <= 0)
            {
                continue;
            }

            sliced.Add(span with
            {
                Start = span.Start + skip - start,
                Length = take,
                RunStart = span.RunStart + skip,
            });

            taken += take;
        }

        return sliced;
    }

    /// <summary>Where the segments begin (the start of the first source-backed chunk).</summary>
    public static SourcePoint? StartOf(IReadOnlyList<SourceSpan> spans) =>
        spans.Count > 0 ? new SourcePoint(spans[0].Run, spans[0].RunStart) : null;
}
