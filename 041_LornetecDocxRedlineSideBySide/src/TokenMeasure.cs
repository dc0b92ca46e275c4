/*
 * Builds per-side lookup tables once, in the constructor, from the side-by-side projection, each
 * side's measured geometry and the move list. Measure, Regions and Mark then answer per token from
 * those tables. A token's provenance sources lead to its origins or paragraphs, then to measured
 * spans, then to page regions. Move tokens, comment anchors and view-only anchor tokens each take
 * their own path. After construction only the _regions cache changes, so the indexes must be built
 * before any query is made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.ComparisonData.Converters.Ideal;
using Lornetec.Docx.ChangeList.Models.Primitives;
using Lornetec.Docx.ChangeList.Provenance;
using Lornetec.Utilities.NetStandard.Collections;
using IdealRectangle = Lornetec.ComparisonData.Converters.Ideal.Rectangle;
using Region = Lornetec.ComparisonData.Converters.Ideal.Region;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// Fills the ChangeList tokens' geometry from the measurement's spans. The ChangeList
/// carries tokens and edits; side-by-side's viewer consumes both; so this maps the
/// renderer's projection onto them.
/// </summary>
internal sealed class TokenMeasure
{
    private readonly RedlineSideBySideProjection _result;
    private readonly SideGeometry _left;
    private readonly SideGeometry _right;

    /// <summary>Token id → its provenance sources.</summary>
    private readonly IReadOnlyDictionary<string, IReadOnlyList<TokenSource>> _provenance;

    /// <summary>(side, span origin) → its measured spans.</summary>
    private readonly Dictionary<(Side, string), List<SpanGeometry>> _spansByOrigin = new();

    /// <summary>Span origin → its change group.</summary>
    private readonly Dictionary<string, int> _groupByOrigin = new();

    /// <summary>(side, change group) → its tables' measured spans.</summary>
    private readonly Dictionary<(Side, int), List<SpanGeometry>> _tableSpansByGroup = new();

    /// <summary>(side, cell paragraph id) → its table's measured spans.</summary>
    private readonly Dictionary<(Side, string), List<SpanGeometry>> _tableSpansByCellPara = new();

    /// <summary>(side, token id) → its measured regions, for <see cref="Regions"/>.</summary>
    private readonly Dictionary<(Side, string), IReadOnlyList<SimpleRegion>> _regions = new();

    /// <summary>The view token → its Ideal move id, for the masked run-move tokens.</summary>
    private readonly Dictionary<string, string> _moveByToken = new();

    /// <summary>
    /// Indexes both sides up front so each later lookup is a dictionary hit instead of a scan over
    /// every span.
    /// </summary>
    public TokenMeasure(RedlineSideBySideProjection result, SideGeometry left, SideGeometry right,
        IReadOnlyDictionary<string, IReadOnlyList<TokenSource>> provenance, IEnumerable<MoveOperationDetails> moves)
    {
        _result = result;
        this._left = left;
        this._right = right;
        this._provenance = provenance;

        foreach (var move in moves)
        {
            // Each move part gives up to two keys, its original and modified token ids, and
            // OfType<string> drops whichever is null.
            foreach (var key in move.Parts.SelectMany(p => new[] { p.TokenId.Original, p.TokenId.Modified }).OfType<string>())
            {
                // TryAdd keeps the first move that names a token, so a token listed by two moves
                // measures as part of the earlier one.
                _moveByToken.TryAdd(key, move.Id);
            }
        }

        // Left and right share the same code, and their results are kept apart by putting the side
        // into every key.
        foreach (var (side, projection, geometry) in new[]
        {
            (Side.Left, result.Left, left),
            (Side.Right, result.Right, right),
        })
        {
            // Plain spans and match spans are merged into one lookup, and spans with no measured
            // rectangles are left out, so every SpanGeometry built below has at least one region.
            var regionsBySpan = geometry.SpanRegions.Concat(geometry.MatchRegions)
                .Where(kv => kv.Value.Count > 0).ToDictionary(kv => kv.Key, kv => kv.Value);
            foreach (var span in projection.Spans.Concat(projection.MatchSpans))
            {
                // A span without an origin cannot be reached from any token source, so it is not
                // indexed at all.
                if (span.Origin is null) continue;
                // The group is recorded before the region check, so GroupsOf still finds
                // unmeasured spans. The left side is processed first, so its group wins when both
                // sides share an origin.
                _groupByOrigin.TryAdd(span.Origin, span.Group);
                if (regionsBySpan.TryGetValue(span, out var regions))
                    GetSpansByOrigin((side, span.Origin)).Add(new SpanGeometry(span, regions.ToArray()));
            }
            foreach (var table in projection.TableRegions)
            {
                // A table is indexed only when its own span was measured with at least one region.
                if (!geometry.SpanRegions.TryGetValue(table.Span, out var regions) || regions.Count == 0) continue;
                // The same SpanGeometry goes both into its change group's list and into the list
                // of every paragraph inside its cells.
                var geo = new SpanGeometry(table.Span, regions.ToArray());
                GetTableSpansByGroup((side, table.Span.Group)).Add(geo);
                foreach (var id in table.CellParaIds)
                    GetTableSpansByCellPara((side, id)).Add(geo);
            }
        }

        // Get-or-create helpers: the first call for a key creates and stores an empty list, and
        // later calls append to it.
        List<SpanGeometry> GetSpansByOrigin((Side, string) key)
        {
            if (!_spansByOrigin.TryGetValue(key, out var list))
                _spansByOrigin[key] = list = new List<SpanGeometry>();
            return list;
        }

        List<SpanGeometry> GetTableSpansByGroup((Side, int) key)
        {
            if (!_tableSpansByGroup.TryGetValue(key, out var list))
                _tableSpansByGroup[key] = list = new List<SpanGeometry>();
            return list;
        }

        List<SpanGeometry> GetTableSpansByCellPara((Side, string) key)
        {
            if (!_tableSpansByCellPara.TryGetValue(key, out var list))
                _tableSpansByCellPara[key] = list = new List<SpanGeometry>();
            return list;
        }
    }

    /// <summary>Copies a token with its regions and geometry.</summary>
    public DocumentToken Measure(DocumentToken token, Side side)
    {
        // A token that belongs to a move is measured from every span of that move's groups, not
        // from its own provenance sources.
        var spans = _moveByToken.TryGetValue(token.Id, out var moveId)
            ? MoveSpans(moveId, side)
            : TokenSpans(token.Id, side);
        var view = ChangeListProjector.Copy(token);
        // The view id is built from the side, and the child ids are rewritten the same way so they
        // still point to the view copies.
        view.Id = ChangeListProjector.ViewId(token.Id, side);
        view.ChildTokenIds = token.ChildTokenIds?.Select(id => ChangeListProjector.ViewId(id, side)).ToList();
        // Comment anchors frame their comment's body. Other tokens use their span regions, and
        // AnchorRegions is used when IdealRegions returns null.
        view.Regions =
            token.Kind == "comment-anchor" ? CommentRegions(token.CommentId, side)
            : ViewRegions.IdealRegions(spans) ?? AnchorRegions(token.Id, side);
        return view;
    }

    /// <summary>A token's measured regions on one side, cached.</summary>
    public IReadOnlyList<SimpleRegion> Regions(string tokenId, Side side)
    {
        // Results are cached per (side, token id). Unlike Measure, this path always uses
        // TokenSpans, even for move tokens.
        if (_regions.TryGetValue((side, tokenId), out var cached))
            return cached;
        IReadOnlyList<SimpleRegion> regions = TokenSpans(tokenId, side).SelectMany(s => s.Regions).ToArray();
        _regions[(side, tokenId)] = regions;
        return regions;
    }

    /// <summary>The spans for a text token: its sources when mapped, else its change groups' table spans.</summary>
    private List<SpanGeometry> TokenSpans(string key, Side side)
    {
        // Positioned sources (Before or After) are left to AnchorRegions, so only sources with
        // Point None are read here.
        var geometry = side == Side.Left ? _left : _right;
        var sources = Sources(key).Where(s => s.Point == TokenSourcePoint.None).ToArray();
        // Run sources resolve through SpansOf. Paragraph-mark sources look up spans stored under
        // the numbered origin of the paragraph id.
        var direct = sources.Where(s => s.Kind == TokenSourceKind.Run).SelectMany(s => SpansOf(s.Id, side))
            .Concat(sources.Where(s => s.Kind == TokenSourceKind.ParagraphMark)
                .SelectMany(s => (IEnumerable<SpanGeometry>?)_spansByOrigin.GetValueOrDefault((side, ProjectedSpan.NumberOrigin(s.Id))) ?? Enumerable.Empty<SpanGeometry>()));
        // Each paragraph-mark source maps to its revised paragraph on this side. A missing entry
        // yields a null id, which OfType drops, and each paragraph is visited once.
        var spans = sources.Where(s => s.Kind == TokenSourceKind.ParagraphMark)
            .Select(s => _result.RevisionParagraphs.GetValueOrDefault(s.Id))
            .Select(p => side == Side.Left ? p.Item1 : p.Item2)
            .OfType<string>().Distinct()
            .SelectMany(p => CellSpans(geometry, p, side)).ToList();
        // Whole-table spans of the token's change groups are used only when no cell or cell-table
        // span was found.
        if (spans.Count == 0)
            spans = GroupsOf(key)
                .SelectMany(g => (IEnumerable<SpanGeometry>?)_tableSpansByGroup.GetValueOrDefault((side, g)) ?? Enumerable.Empty<SpanGeometry>())
                .ToList();
        // Direct spans are always kept, and Distinct removes any span reached by more than one
        // route.
        return direct.Concat(spans).Distinct().ToList();
    }

    /// <summary>A revised paragraph's spans: its cell's regions, else its table's spans.</summary>
    private IEnumerable<SpanGeometry> CellSpans(SideGeometry geometry, string paraId, Side side)
    {
        // When the paragraph has its own cell regions, a zero-length match span is made, with the
        // paragraph id as origin and U+FFFC as text, to carry them.
        if (geometry.CellRegions.TryGetValue(paraId, out var regions) && regions.Count > 0)
            return new[]
            {
                new SpanGeometry(new ProjectedSpan(paraId, 0, 0, SpanKind.Match, '\uFFFC'.ToString(), 0, false), regions.ToArray()),
            };
        // Without cell regions, the paragraph falls back to the spans of the table that contains
        // it, or to nothing.
        return (IEnumerable<SpanGeometry>?)_tableSpansByCellPara.GetValueOrDefault((side, paraId)) ?? Enumerable.Empty<SpanGeometry>();
    }

    /// <summary>The spans for a source: a revision paragraph, else a leading run's paragraph.</summary>
    private IEnumerable<SpanGeometry> SpansOf(string origin, Side side)
    {
        // An exact origin match wins. Otherwise a run recorded as leading a paragraph borrows the
        // spans stored under that paragraph's numbered origin.
        var direct = _spansByOrigin.GetValueOrDefault((side, origin));
        if (direct is not null) return direct;
        var leading = _result.LeadingRunParagraphs.TryGetValue(origin, out var para)
            ? _spansByOrigin.GetValueOrDefault((side, ProjectedSpan.NumberOrigin(para))) : null;
        return (IEnumerable<SpanGeometry>?)leading ?? Enumerable.Empty<SpanGeometry>();
    }

    /// <summary>A comment anchor frames its comment's body on its side.</summary>
    private List<Region> CommentRegions(string commentId, Side side)
    {
        var geometry = side == Side.Left ? _left : _right;
        // Comments are matched through their viewer id, and a null comment id leads to an empty
        // result.
        var comment = commentId is null ? null : _result.Comments.Comments.FirstOrDefault(c => c.Id == SbsComments.ViewerId(commentId));
        var bodyParaId = side == Side.Left ? comment?.LeftId : comment?.RightId;
        // No body paragraph on this side, or no measured body, gives an empty list rather than
        // null.
        if (bodyParaId is null || !geometry.CommentRegions.TryGetValue(bodyParaId, out var regions))
            return new List<Region>();
        // The body's rectangles are merged into one region per page, so a body that spans two
        // pages gives two regions.
        return regions.GroupBy(r => r.PageIndex).Select(g => ViewRegions.IdealRegion(g.Key, g.SelectMany(r => r.Rectangles))).ToList();
    }

    /// <summary>The paragraph marks for a token: beside its edited paragraph, else at the end of its revised paragraph's band.</summary>
    public List<Mark>? Mark(string tokenId, Side side)
    {
        var geometry = side == Side.Left ? _left : _right;
        // A paragraph-mark edit: the mark sits beside its edited paragraph (side-dependent).
        var markGroup = GroupsOf(tokenId).Select(g => _result.Groups.GetValueOrDefault(g))
            .FirstOrDefault(g => g is not null);
        // The group's paragraph id for this side decides where the mark goes, since the two sides'
        // paragraphs differ.
        if (markGroup is not null)
            return ViewRegions.MarkAt(geometry, side == Side.Left ? markGroup.LeftParaId : markGroup.RightParaId, markGroup);
        // The end-of-deleted-block ¶: a deleted block ending mid-document.
        var modID = Sources(tokenId).Where(s => s.Kind == TokenSourceKind.ParagraphMark)
            .Select(s => _result.RevisionParagraphs.GetValueOrDefault(s.Id)).Select(p => side == Side.Left ? p.Item1 : p.Item2)
            .FirstOrDefault(p => p is not null);
        // Only the first paragraph-mark source with a revised paragraph on this side is used. Null
        // is returned when no band is found.
        var band = ViewRegions.Band(geometry, modID);
        return band is null ? null : ViewRegions.EndMarks(band);
    }

    /// <summary>A move with its parts' tokens projected to the view.</summary>
    public static MoveOperationDetails Move(MoveOperationDetails move) => new()
    {
        Id = move.Id,
        Parts = move.Parts.Select(part => new MovePart
        {
            Id = part.Id,
            TokenId = new OperationTokenId
            {
                Original = ChangeListProjector.ViewId(part.TokenId.Original, Side.Left),
                Modified = ChangeListProjector.ViewId(part.TokenId.Modified, Side.Right),
            },
            Marks = part.Marks,
            SubOperations = part.SubOperations.Select(sub => new ComparisonOperation
            {
                Id = sub.Id,
                Kind = sub.Kind,
                TokenId = new OperationTokenId
                {
                    Original = sub.Kind is "deletion" or "inline-sub-match" ? ChangeListProjector.ViewId(sub.TokenId?.Original ?? sub.TokenId?.Modified, Side.Left) : null,
                    Modified = sub.Kind is "insertion" or "inline-sub-match" ? ChangeListProjector.ViewId(sub.TokenId?.Modified, Side.Right) : null,
                },
                Marks = sub.Marks,
            }).ToList(),
        }).ToList(),
    };

    /// <summary>The spans of a text-run move's runs on one side.</summary>
    private List<SpanGeometry> MoveSpans(string moveName, Side side)
    {
        // A move's groups are found by matching each group's MoveName with the move id.
        var geometry = side == Side.Left ? _left : _right;
        var groupIds = _result.Groups.Values.Where(g => g.MoveName == moveName).Select(g => g.Id).ToHashSet();
        // Only plain span regions are read, not match regions, and only non-empty ones whose kind
        // is visible on this side.
        return geometry.SpanRegions.Where(kv => kv.Value.Count > 0 && groupIds.Contains(kv.Key.Group)
                && ParagraphAtoms.IsVisibleOn(kv.Key.Kind, side))
            .Select(kv => new SpanGeometry(kv.Key, kv.Value.ToArray())).ToList();
    }

    /// <summary>The sources a view token ID was rewritten from.</summary>
    private IReadOnlyList<TokenSource> Sources(string key) =>
        _provenance.GetValueOrDefault(key) ?? Array.Empty<TokenSource>();

    /// <summary>The distinct change groups a view token ID was rewritten from.</summary>
    private IEnumerable<int> GroupsOf(string key) => Sources(key)
        .Select(s => s.Kind == TokenSourceKind.ParagraphMark ? ProjectedSpan.NumberOrigin(s.Id) : s.Id)
        .Select(GroupOf).Where(g => g > 0).Distinct();

    /// <summary>A view-only token's anchor: a thin bar at the leading or trailing edge of its run.</summary>
    private List<Region> AnchorRegions(string key, Side side)
    {
        // Only the first positioned run source is used, and a token without one gets no anchor.
        var source = Sources(key).FirstOrDefault(s => s.Point != TokenSourcePoint.None && s.Kind == TokenSourceKind.Run);
        var spans = source is null ? null : _spansByOrigin.GetValueOrDefault((side, source.Id));
        // Every indexed span has at least one region, so once a non-empty list is found the
        // Regions[0] read below has something to read.
        if (spans is null || spans.Count == 0) return new List<Region>();
        // Before anchors use the first rectangle of the first span. After anchors use the last
        // rectangle of the last span's last region.
        var first = source!.Point == TokenSourcePoint.Before;
        var lastRegions = spans[spans.Count - 1].Regions;
        var region = first ? spans[0].Regions[0] : lastRegions[lastRegions.Count - 1];
        var rect = first ? region.Rectangles[0] : region.Rectangles[region.Rectangles.Count - 1];
        // Min and max make the edge correct whichever way the rectangle's left and right are
        // stored. For example, Left 100 and Right 40 give a Before edge of 40 and an After edge of
        // 100.
        double edge = first ? Math.Min(rect.Left, rect.Right) : Math.Max(rect.Left, rect.Right);
        return new List<Region> { new()
        {
            PageIndex = region.PageIndex,
            Rectangles = new List<IdealRectangle> { new()
            {
                // The bar is 0.5 units wide from the edge, and top and bottom are ordered the same
                // way so its height is never negative.
                Left = edge, Right = edge + 0.5,
                Top = Math.Min(rect.Top, rect.Bottom), Bottom = Math.Max(rect.Top, rect.Bottom),
            } },
        } };
    }

    /// <summary>
    /// An unknown origin returns 0, which GroupsOf filters out, so 0 can never be taken as a real
    /// group.
    /// </summary>
    private int GroupOf(string origin) => _groupByOrigin.TryGetValue(origin, out var number) ? number : 0;
}
