/*
 * Builds the comment list for a side-by-side view from a compared revision package. Each revision
 * comment is read as characters tagged with change kinds, assigned to the left side, the right
 * side or both, and matched to at most one comment in each source document. A per-side matcher
 * removes each source comment it matches, so no source comment is used twice. The CommentOptions
 * value decides which sides are kept, whose text and author are shown, and how unmatched comments
 * are counted as skipped. Kept comments take their thread root and resolved state from the
 * revision package, are sorted by where their markers first appear, and are returned with only the
 * source anchors of the comments that were kept.
 */
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Comments;
using Lornetec.Docx.Format.Ids;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.RedlineSideBySide;

// Projects the compared revision package's comments (per the CommentOptions setup option)
// onto the SBS body, matching each one to the left and right source documents' comments.
internal static class SbsComments
{
    public static CommentProjection Project(string revisionPath, string leftSourcePath, string rightSourcePath, CommentOptions options)
    {
        // HideAll returns before any package is opened or read.
        if (options == CommentOptions.HideAll) return CommentProjection.Empty;

        (IReadOnlyList<SourceComment> leftComments, IReadOnlyList<SourceCommentAnchor> leftAnchors) = SourceComments.Read(leftSourcePath);
        (IReadOnlyList<SourceComment> rightComments, IReadOnlyList<SourceCommentAnchor> rightAnchors) = SourceComments.Read(rightSourcePath);
        // With no comments on either source side nothing could match, so the revision package is
        // never opened.
        if (leftComments.Count == 0 && rightComments.Count == 0) return CommentProjection.Empty;

        using DocxDocument revision = DocxDocument.Open(revisionPath);
        // A package without a comments part gives an empty array, so the loop adds nothing and the
        // projection has no comments.
        XElement[] revisionElements = revision.MainDocxPart.CommentsPart?.XRoot is XElement c
            ? c.Elements(XNames.W.comment).ToArray() : [];
        CommentCollection revisionComments = CommentCollection.From(revision);

        // One matcher per side is shared across the whole loop, and each match removes its source
        // comment, so earlier revision comments get first pick among identical candidates.
        SideMatcher leftSide = new(leftComments, leftAnchors);
        SideMatcher rightSide = new(rightComments, rightAnchors);

        // The paragraphs each revision comment's anchors sit in, on both sides' paragraph ids.
        Dictionary<string, (HashSet<string> Left, HashSet<string> Right)> anchorParas = CollectAnchorParaIds(revision);

        int skipped = 0;
        List<SbsComment> comments = [];
        foreach (XElement revisionComment in revisionElements)
        {
            // Comments without a w:id are skipped entirely and are not counted in skipped.
            if (revisionComment.Attribute(XNames.W.id)?.Value is not { } revisionId) continue;
            List<(char Char, SpanKind Kind)> content = ReadContent(revisionComment);
            IReadOnlyList<string> leftParaIds = ParaIds(revisionComment, DR.leftParaId);
            IReadOnlyList<string> rightParaIds = ParaIds(revisionComment, DR.rightParaId);

            bool inLeft, inRight;
            // Provenance here means the left and right paragraph ids stamped on the comment's own
            // paragraphs, and one id on a side is enough to place the comment there.
            if (leftParaIds.Count + rightParaIds.Count <= 0)
            {
                // no provenance at all: by where its text actually is
                (inLeft, inRight) = SidesFromContent(content, revisionComment);
            }
            else
            {
                inLeft = leftParaIds.Count > 0;
                inRight = rightParaIds.Count > 0;
            }

            bool countEachSide = options == CommentOptions.CompareComments;
            // ShowModified drops the left side and ShowOriginal drops the right before matching,
            // so a masked side never consumes a source comment.
            inLeft &= options != CommentOptions.ShowModified;
            inRight &= options != CommentOptions.ShowOriginal;
            (HashSet<string> Left, HashSet<string> Right) anchorSlots = anchorParas.GetValueOrDefault(revisionId);
            string? leftId = inLeft ? leftSide.Match(leftParaIds, anchorSlots.Left, SideText(content, Side.Left)) : null;
            string? rightId = inRight ? rightSide.Match(rightParaIds, anchorSlots.Right, SideText(content, Side.Right)) : null;

            // CompareComments counts each wanted side that found no match. Every other option
            // counts a comment once, and only when neither side matched. That includes a comment
            // whose only side was masked out, such as a right-only comment under ShowOriginal.
            if (countEachSide)
                skipped += (inLeft && leftId is null ? 1 : 0) + (inRight && rightId is null ? 1 : 0);
            else
                skipped += leftId is null && rightId is null ? 1 : 0;

            (string? Left, string? Right, IReadOnlyList<CommentContent> Content) display = options switch
            {
                CommentOptions.ShowOriginal => (leftId, null, WalkInert(leftComments, leftId)),
                CommentOptions.ShowModified => (null, rightId, WalkInert(rightComments, rightId)),
                CommentOptions.ShowModifiedAndOriginal => (leftId, rightId, rightId is not null ? WalkInert(rightComments, rightId) : WalkInert(leftComments, leftId)),
                _ => (leftId, rightId, WalkConverted(content)),
            };
            // The switch also clears the side an inert mode hides. ShowOriginal shows the left
            // text and ShowModified the right text. ShowModifiedAndOriginal prefers the right text
            // and falls back to the left. The remaining options show the revision text split into
            // change spans.
            leftId = display.Left;
            rightId = display.Right;
            IReadOnlyList<CommentContent> commentContent = display.Content;

            // A comment with neither side matched is dropped here, after its skipped count was
            // already taken.
            if (leftId is not null || rightId is not null)
            {
                // Thread root id + resolved state from the revision package.
                Comment? rootComment = revisionComments.TryFind(CommentId.From(revisionId), out Comment? found) ? found : null;
                DurableId? revisionRootId = rootComment?.RootId;
                // Only a reply gets a thread root: when the comment found by its durable root id
                // is the comment itself, or is missing from the package, the root stays null.
                string? threadRootId = revisionRootId is not null
                    && revisionComments.TryFind(revisionRootId, out Comment? root)
                    && root.CommentId.Id != revisionId
                    ? SbsComments.ViewerId(root.CommentId.Id) : null;
                // Under ShowOriginal the author, date and initials come from the matched left
                // source comment. Under any other option, or when no left comment has that id,
                // they come from the revision comment's attributes.
                SourceComment? displayLeft = options is CommentOptions.ShowOriginal
                    ? leftComments.FirstOrDefault(source => source.Id == leftId) : null;
                comments.Add(new SbsComment(SbsComments.ViewerId(revisionId),
                    displayLeft is null ? revisionComment.Attribute(XNames.W.author)?.Value : displayLeft.Author,
                    displayLeft is null ? revisionComment.Attribute(XNames.W.date)?.Value : displayLeft.Date,
                    displayLeft is null ? revisionComment.Attribute(XNames.W.initials)?.Value : displayLeft.Initials,
                    threadRootId, rootComment is not null && rootComment.Status == Comment.ThreadStatus.Resolved,
                    leftId, rightId, commentContent));
            }
        }

        // A reply whose thread root wasn't projected stands alone.
        HashSet<string> projectedIds = comments.Select(sbs => sbs.Id).ToHashSet();
        // This runs after the loop because a reply's root can be projected later in the loop than
        // the reply itself.
        comments = comments.Select(sbs => sbs.ThreadRootId is null || projectedIds.Contains(sbs.ThreadRootId)
            ? sbs : sbs with { ThreadRootId = null }).ToList();

        Dictionary<string, int> order = DocumentOrder(revision);
        // Comments with no marker sort last with int.MaxValue, and OrderBy is stable, so among
        // themselves they keep their loop order.
        comments = comments.OrderBy(sbs => order.GetValueOrDefault(sbs.Id, int.MaxValue)).ToList();

        // Only anchors of source comments that ended up displayed are returned, so anchors of
        // unmatched source comments are left out.
        HashSet<string> leftIds = comments.Select(sbs => sbs.LeftId).OfType<string>().ToHashSet();
        HashSet<string> rightIds = comments.Select(sbs => sbs.RightId).OfType<string>().ToHashSet();

        return new CommentProjection(comments,
            leftAnchors.Where(anchor => leftIds.Contains(anchor.CommentId)).ToList(),
            rightAnchors.Where(anchor => rightIds.Contains(anchor.CommentId)).ToList(), skipped);
    }

    /// <summary>
    /// The same prefix is applied to comment ids, thread root ids and document-order keys, so
    /// lookups between them line up; for example, revision id 7 becomes comment-7.
    /// </summary>
    internal static string ViewerId(string revisionId) => "comment-" + revisionId;

    // Position of each comment's first range start or reference in the package's content parts.
    private static Dictionary<string, int> DocumentOrder(DocxDocument revision)
    {
        var order = new Dictionary<string, int>();
        foreach (DocxPart part in revision.ContentParts)
        {
            IEnumerable<XElement> markers = part.XRoot?.Descendants().Where(e =>
                e.Name == XNames.W.commentRangeStart || e.Name == XNames.W.commentReference) ?? [];
            foreach (XElement marker in markers)
            {
                // TryAdd keeps the first marker's position, so a comment's range start and
                // reference count once. Because the position is order.Count, positions run
                // consecutively across parts in ContentParts order.
                if (marker.Attribute(XNames.W.id)?.Value is { } id)
                    order.TryAdd(ViewerId(id), order.Count);
            }
        }
        return order;
    }

    // The comment's text as characters with their change kinds, paragraphs joined by a
    // line break carrying the preceding paragraph mark's kind.
    private static List<(char Char, SpanKind Kind)> ReadContent(XElement comment)
    {
        List<(char Char, SpanKind Kind)> content = [];
        XElement[] paragraphs = comment.Descendants(XNames.W.p).ToArray();
        for (int i = 0; i < paragraphs.Length; i++)
        {
            // Example: paragraphs "ab" and "c", with an inserted first paragraph mark, give a, b,
            // a line break of kind Insert, then c. No break follows the last paragraph.
            if (i > 0)
                content.Add(('\n', ParagraphMarkKind(paragraphs[i - 1])));
            content.AddRange(ParagraphAtoms.Read(paragraphs[i]).Select(atom => (atom.Value, AtomKind(atom))));
        }
        return content;
    }

    private static SpanKind AtomKind(Atom atom)
    {
        // A custom revision attribute on the enclosing run wins over the atom's own kind.
        // Otherwise moves become plain Delete and Insert, so the content holds no move kinds, and
        // every other kind passes through unchanged.
        return atom.Source.AncestorsAndSelf(XNames.W.r).FirstOrDefault()?.Attribute(DR.customRevision)?.Value switch
        {
            "insert" => SpanKind.Insert,
            "delete" => SpanKind.Delete,
            _ => atom.Kind switch
            {
                SpanKind.MoveFrom => SpanKind.Delete,
                SpanKind.MoveTo => SpanKind.Insert,
                SpanKind kind => kind,
            },
        };
    }

    private static SpanKind ParagraphMarkKind(XElement paragraph)
    {
        XElement? markProperties = paragraph.Element(XNames.W.pPr)?.Element(XNames.W.rPr);
        // The paragraph marker attribute is checked first, against capitalized values unlike the
        // lowercase run attribute above. Without it, w:ins or w:del in the mark's run properties
        // decides, and a mark with neither is Match.
        return paragraph.Attribute(DR.pgMarkerChangeType)?.Value switch
        {
            "Insert" => SpanKind.Insert,
            "Delete" => SpanKind.Delete,
            _ => markProperties?.Element(XNames.W.ins) is not null ? SpanKind.Insert
                : markProperties?.Element(XNames.W.del) is not null ? SpanKind.Delete
                : SpanKind.Match,
        };
    }

    private static (bool Left, bool Right) SidesFromContent(IReadOnlyList<(char Char, SpanKind Kind)> content, XElement comment)
    {
        // An empty comment that has paragraphs falls back to the kinds of its paragraph marks, and
        // one with no paragraphs at all is placed on both sides.
        SpanKind[] kinds = content.Count > 0
            ? content.Select(item => item.Kind).ToArray()
            : comment.Descendants(XNames.W.p).Select(ParagraphMarkKind).ToArray();
        if (kinds.Length == 0) return (true, true);
        // A side is chosen when at least one kind is visible on it, so mixed content can land on
        // both sides.
        return (kinds.Any(k => ParagraphAtoms.IsVisibleOn(k, Side.Left)), kinds.Any(k => ParagraphAtoms.IsVisibleOn(k, Side.Right)));
    }

    // The comment text as it reads on one side.
    private static string SideText(IEnumerable<(char Char, SpanKind Kind)> content, Side side)
    {
        // The line breaks that join paragraphs are kept here, and Match's normalization strips
        // them as whitespace.
        return new string(content.Where(item => ParagraphAtoms.IsVisibleOn(item.Kind, side)).Select(item => item.Char).ToArray());
    }

    // A converted comment: consecutive characters of one change kind form one span.
    private static IReadOnlyList<CommentContent> WalkConverted(IEnumerable<(char Char, SpanKind Kind)> content)
    {
        List<CommentContent> spans = [];
        foreach ((char ch, SpanKind kind) in content)
        {
            // Example: Match a, Match b, Insert c gives two spans, Match "ab" and Insert "c".
            // Empty content gives an empty list.
            if (spans.Count > 0 && spans[^1].Kind == kind)
                spans[^1] = spans[^1] with { Text = spans[^1].Text + ch };
            else
                spans.Add(new CommentContent(kind, ch.ToString()));
        }
        return spans;
    }

    // Inert-mode content: the one side's comment text as a single unchanged span.
    private static IReadOnlyList<CommentContent> WalkInert(IReadOnlyList<SourceComment> comments, string? id)
    {
        // When no source comment has that id, the result is an empty list rather than an empty
        // span.
        if (comments.FirstOrDefault(c => c.Id == id) is not { } comment) return [];
        return [new CommentContent(SpanKind.Match, comment.Text)];
    }

    private static IReadOnlyList<string> ParaIds(XElement comment, XName attribute)
    {
        // Paragraphs lacking the attribute are skipped, while order and duplicates are kept, since
        // Match only tests membership.
        return comment.Descendants(XNames.W.p).Select(p => p.Attribute(attribute)?.Value).OfType<string>().ToList();
    }

    // Read this package's own paragraph ids per comment, from its range starts, range ends
    // and references.
    private static Dictionary<string, (HashSet<string> Left, HashSet<string> Right)> CollectAnchorParaIds(DocxDocument revision)
    {
        var map = new Dictionary<string, (HashSet<string> Left, HashSet<string> Right)>();
        foreach (DocxPart part in revision.ContentParts)
        {
            foreach (XElement e in part.XRoot?.Descendants() ?? [])
            {
                if (e.Name != XNames.W.commentRangeStart && e.Name != XNames.W.commentRangeEnd && e.Name != XNames.W.commentReference)
                    continue;
                if (e.Attribute(XNames.W.id)?.Value is not { } id) continue;
                // Markers outside any paragraph are ignored, and the nearest enclosing paragraph
                // supplies the ids.
                if (e.Ancestors(XNames.W.p).FirstOrDefault() is not { } paragraph) continue;
                // The tuple holds references to its two sets, so adding through slots updates the
                // sets stored in the map without writing it back. The sets are case-insensitive,
                // like the matcher's own sets.
                if (!map.TryGetValue(id, out (HashSet<string> Left, HashSet<string> Right) slots))
                    map[id] = slots = (new(StringComparer.OrdinalIgnoreCase), new(StringComparer.OrdinalIgnoreCase));
                if (paragraph.Attribute(DR.leftParaId)?.Value is { } left) slots.Left.Add(left);
                if (paragraph.Attribute(DR.rightParaId)?.Value is { } right) slots.Right.Add(right);
            }
        }
        return map;
    }

    // One source side's comments, matched to revision comments by paraId, anchor paragraphs
    // and normalized text. Each source comment is matched at most once.
    private sealed class SideMatcher
    {
        /// <summary>
        /// The source comments of this side not yet matched, in source order: id, normalized text,
        /// the comment's own paragraph ids, and the paragraph ids of its anchors.
        /// </summary>
        private readonly List<(string Key, string Text, HashSet<string> Paras, HashSet<string> AnchorParas)> anchored;

        public SideMatcher(IEnumerable<SourceComment> comments, IEnumerable<SourceCommentAnchor> anchors)
        {
            // The lookup gives an empty sequence for a comment without anchors, so every comment
            // gets a set, possibly an empty one.
            ILookup<string, string> anchorParas = anchors.ToLookup(c => c.CommentId, c => c.ParaId);
            anchored = comments.Select(c => (c.Id, NormalizeText(c.Text),
                new HashSet<string>(c.ParaIds, StringComparer.OrdinalIgnoreCase),
                new HashSet<string>(anchorParas[c.Id], StringComparer.OrdinalIgnoreCase))).ToList();
        }

        // Tries, in order: paraId and text, anchor paragraph and text, text alone, paraId alone.
        public string? Match(IReadOnlyList<string> paraIds, IReadOnlySet<string>? anchorParaIds, string text)
        {
            string normalized = NormalizeText(text);
            bool ByPara((string Key, string Text, HashSet<string> Paras, HashSet<string> AnchorParas) c) => paraIds.Any(c.Paras.Contains);
            // A null set, from a revision comment without anchor markers, means this stage never
            // matches.
            bool ByAnchor((string Key, string Text, HashSet<string> Paras, HashSet<string> AnchorParas) c) => anchorParaIds is not null && c.AnchorParas.Overlaps(anchorParaIds);

            int index = anchored.FindIndex(c => ByPara(c) && c.Text == normalized);
            if (index < 0) index = anchored.FindIndex(c => ByAnchor(c) && c.Text == normalized);
            // Text alone ignores position, so among identical texts the first remaining comment in
            // source order is taken.
            if (index < 0) index = anchored.FindIndex(c => c.Text == normalized);
            // This last stage accepts different text but needs paragraph ids, so with none it
            // cannot match.
            if (index < 0) index = anchored.FindIndex(ByPara);
            if (index < 0) return null;

            string key = anchored[index].Key;
            // Removing the match keeps one source comment from being paired with two revision
            // comments.
            anchored.RemoveAt(index);
            return key;
        }

        /// <summary>
        /// Drops whitespace and the object replacement character, straightens curly quotes and
        /// lowercases invariantly; for example, "Don’t  Fix" becomes "don'tfix".
        /// </summary>
        private static string NormalizeText(string text) => new(text.Where(c => !char.IsWhiteSpace(c) && c != '\uFFFC')
            .Select(c => c is '‘' or '’' ? '\'' : c is '“' or '”' ? '"' : char.ToLowerInvariant(c)).ToArray());
    }
}
