using System.Text;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>List-number spans for both sides, taken from the numbering values recorded on paragraphs.</summary>
internal sealed class NumberingSpans
{
    private readonly List<(string Part, ProjectedSpan Span)> _left = [];
    private readonly List<(string Part, ProjectedSpan Span)> _right = [];
    private readonly HashSet<(string Part, string ParaId)> _insParaId = [];
    private readonly HashSet<(string Part, string ParaId)> _delParaId = [];
    private readonly Dictionary<XElement, int> _ownGroups = new();

    public IReadOnlyDictionary<XElement, int> OwnGroups => _ownGroups;

    public void Visit(string part, XElement paragraph, IReadOnlyList<Atom> atoms, Dictionary<int, ChangeGroup> groups)
    {
        if (ParagraphAtoms.IsInFallback(paragraph))
        {
            return;
        }

        var leftParaId = paragraph.Attribute(DR.leftParaId)?.Value;
        var rightParaId = paragraph.Attribute(DR.rightParaId)?.Value;
        var origin = paragraph
            .Attribute(DR.revisionParaId)
            ?.Value is { } revisionParaId
            ? ProjectedSpan.NumberOrigin(revisionParaId)
            : null;

        // A paragraph id contributes its left number only the first time it is seen for a part;
        // later visits to the same id add no second span.
        var firstSide = leftParaId is not null && _insParaId.Add((part, leftParaId));
        // Same rule for the right side, tracked in a separate set so a left and a right id may
        // share a value.
        var secondSide = rightParaId is not null && _delParaId.Add((part, rightParaId));
        var previous = Value(paragraph, DR.previousNumberingValue);
        var current = Value(paragraph, DR.currentNumberingValue);

        // Such a record is semantically no-change and must not manufacture a deletion/insertion of that
        // marker.
        if (previous is not null && previous == current)
        {
            return;
        }

        // Only a side claimed here for the first time keeps its marker value.
        previous = firstSide ? previous : null;
        current = secondSide ? current : null;
        if (previous is null && current is null)
        {
            return;
        }

        // Both sides are present: one own change group covers both markers.
        if (leftParaId is not null && rightParaId is not null)
        {
            var group0 = Own(paragraph);
            if (previous is not null)
            {
                _left.Add((part, Spanned(leftParaId, SpanKind.Delete, previous, group0, origin)));
            }
            if (current is not null)
            {
                _right.Add((part, Spanned(rightParaId, SpanKind.Insert, current, group0, origin)));
            }
            return;
        }

        // Only one side is present: the marker joins the group of a visible atom of the same kind, else of
        // the first visible atom; with no such atom, the paragraph gets its own group.
        string? value;
        string? paraId;
        Atom[] candidates;
        Side side;
        SpanKind kind;
        if (leftParaId is null)
        {
            (side, kind) = (Side.Right, SpanKind.Insert);
            (paraId, value) = (rightParaId, current);
        }
        else
        {
            (side, kind) = (Side.Left, SpanKind.Delete);
            (paraId, value) = (leftParaId, previous);
        }

        if (paraId is null || value is null)
        {
            return;
        }

        candidates = atoms
            .Where(a => a.Kind is not (SpanKind.None or SpanKind.Restyle) && ParagraphAtoms.IsVisibleOn(a.Kind, side))
            .ToArray();
        var shared = candidates.FirstOrDefault(a => a.Kind == kind);
        // A default Atom has Group 0, so an unmatched FirstOrDefault falls through to the first
        // visible candidate, and then to an own group.
        var anchor = shared.Group > 0 ? shared : candidates.FirstOrDefault();
        var span =
            anchor.Group > 0
                ? Spanned(paraId, anchor.Kind, value, anchor.Group, origin)
                : Spanned(paraId, kind, value, Own(paragraph), origin);
        (side == Side.Left ? _left : _right).Add((part, span));

        int Own(XElement element)
        {
            // Ids run 1..Count only while the dictionary holds consecutive keys from 1; an own
            // group reuses the next free number, never 0.
            var id = groups.Count + 1;
            groups[id] = new ChangeGroup(id, part, leftParaId, rightParaId, null);
            // A paragraph that gets two own groups keeps only the last id here.
            _ownGroups[element] = id;
            return id;
        }
    }

    /// <summary>Adds the recorded spans of a projected side, routing each span's paragraph and ordering it
    /// by the side's cluster membership the text spans use.</summary>
    public SideProjection AddTo(SideProjection side, PieceRoute route)
    {
        var blocks = side.Side == Side.Left ? _left : _right;
        var order = new Dictionary<string, int>();
        foreach (var paragraph in side.Paragraphs)
        {
            // A paragraph without cluster members is ordered as a cluster of itself; TryAdd keeps
            // the first position for an id listed twice.
            var members = side.ClusterMembers.GetValueOrDefault(paragraph.ParaId)
                         ?? new[] { paragraph.ParaId };
            foreach (var member in members) { order.TryAdd(member, order.Count); }
        }

        // Only numbers whose routed paragraph belongs to this side are kept.
        var mine = blocks
            .Select(x => route(x.Part, x.Span.ParaId) is { } paraId ? x.Span with { ParaId = paraId } : null)
            .OfType<ProjectedSpan>()
            .Where(s => order.ContainsKey(s.ParaId));
        var spans = side.Spans
            .Concat(mine)
            // Within the same paragraph, the number precedes the text.
            .OrderBy(s => order.GetValueOrDefault(s.ParaId, int.MaxValue))
            .ThenBy(s => s.IsNumber ? 0 : 1)
            .ToArray();
        return side with { Spans = spans };
    }

    /// <summary>Flattens a paragraph's spans to display text, separating a number from the run that
    /// follows it (numbering props and run text are distinct parts in OOXML but adjacent on a page).</summary>
    public static string TokenText(IEnumerable<ProjectedSpan> spans)
    {
        var items = spans.ToArray();
        var text = new StringBuilder();
        for (var i = 0; i < items.Length; i++)
        {
            text.Append(items[i].Text);
            // A space is added only when the number and the next span share a paragraph, e.g. "2."
            // then "Scope" gives "2. Scope"; a trailing number gets none.
            if (items[i].IsNumber
                && i + 1 < items.Length
                && items[i + 1].ParaId == items[i].ParaId) { text.Append(' '); }
        }

        return text.ToString();
    }

    // The two marker values are deliberately NOT joined into a single "a/b" key: for a hierarchical list a
    // change of value can legitimately contain "/" ("1/" → "2/"), which would let a distinct edit collapse
    // into another's signature.
    public static string Signature(XElement paragraph)
        => "\u0003" + (Value(paragraph, DR.previousNumberingValue) ?? string.Empty)
                    + "\u0003" + (Value(paragraph, DR.currentNumberingValue) ?? string.Empty);

    /// <summary>
    /// An empty attribute counts as absent, so "" and a missing value are treated alike.
    /// </summary>
    private static string? Value(XElement element, XName name) => element.Attribute(name)?.Value is { Length: > 0 } value ? value : null;
    private static ProjectedSpan Spanned(string paragraph, SpanKind kind, string value, int group,
                                         string? origin)
        => new(paragraph, 0, 0, kind, value, group, true) { Origin = origin };
}
