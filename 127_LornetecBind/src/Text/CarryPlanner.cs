namespace Lornetec.Bind.Text;

using Lornetec.Bind.Types;

/// <summary>
/// Carries a mark from one version of a document to another by its anchors, against a
/// <see cref="Carry"/> between the two documents.
/// </summary>
public static class CarryPlanner
{
    /// <summary>
    /// Places every anchor in the new document: the quads each one covers, on the one page all
    /// anchors agree on, with the quality of the weakest anchor. With
    /// <paramref name="byIdentity"/>, the glyphs the text anchors cover in the new document are
    /// collected as well, for as long as every text anchor yields them.
    /// </summary>
    public static Placement Place(
        Carry carry,
        IReadOnlyList<Anchor> anchors,
        MarkInventory? old,
        MarkInventory? @new,
        bool byIdentity = false)
    {
        int? page = null;
        List<Quad> quads = [];
        var glyphs = byIdentity ? new List<GlyphId>() : null;
        var quality = 1f;

        foreach (var anchor in anchors)
        {
            (int Page, IReadOnlyList<Quad> Rects, float Quality)? matched;

            switch (anchor)
            {
                case Anchor.Text text:
                {
                    var result = carry.Place(text);

                    switch (result)
                    {
                        case CarryResult.Matched m:
                        {
                            var target = carry.New.PageAt(carry.New.IndexOfPage(m.Range.Page));

                            var span = new HitSpan(m.Range.Start, m.Range.Length);
                            if (glyphs != null)
                            {
                                var inSpan = HitGeometry.Identity(target.Glyphs, span);

                                if (inSpan is { Count: > 0 })
                                {
                                    glyphs.AddRange(inSpan);
                                    matched = (
                                        m.Range.Page,
                                        HitGeometry.Rects(target.Glyphs, span),
                                        m.Quality);
                                    // This break leaves only the inner switch, with matched
                                    // already set; the break after the inner switch then leaves
                                    // the anchor switch.
                                    break;
                                }
                            }

                            // Identity glyphs are all or nothing. Once one text anchor yields
                            // none, collection stops for every later anchor and the placement
                            // carries no glyphs, so those gathered from earlier anchors are
                            // dropped too.
                            glyphs = null;

                            var matchedIds = Matched(target, m.Range);
                            // Whole-span rects are tried before per-glyph rects. A candidate is
                            // kept only if removing under it takes exactly the glyphs whose text
                            // overlaps the range, no more and no fewer; if neither candidate does,
                            // the mark needs placement as Overreach.
                            var rects = new IReadOnlyList<Quad>?[]
                                {
                                    HitGeometry.Rects(target.Glyphs, span),
                                    HitGeometry.GlyphRects(target.Glyphs, span),
                                }.FirstOrDefault(r => r != null && GlyphRemoval
                                    .Removed(target, r)
                                    .SetEquals(matchedIds));

                            if (rects == null)
                            {
                                return new Placement.NeedsPlacement(
                                    PlacementReason.Overreach,
                                    m.Range);
                            }

                            matched = (m.Range.Page, rects, m.Quality);
                            break;
                        }

                        case CarryResult.Changed c:
                            return new Placement.NeedsPlacement(
                                PlacementReason.Changed,
                                c.Range);

                        case CarryResult.Split:
                            return new Placement.NeedsPlacement(PlacementReason.Split);

                        default:
                            return new Placement.NeedsPlacement(PlacementReason.Lost);
                    }

                    break;
                }

                case Anchor.Image image:
                {
                    // With @new set, any unread image makes the anchor Lost, as does a match on a
                    // page listed in ImagesUnlisted. In that case old must be non-null.
                    matched =
                        @new?.ImagesUnread is { Count: 0 }
                        && AnchorMatcher.MatchImage(image, old!.Images, @new.Images) is { } found
                        && !@new.ImagesUnlisted.Contains(found.Item1)
                            ? (found.Item1, new[] { found.Item2 }, found.Item3)
                            : null;

                    if (matched == null)
                    {
                        return new Placement.NeedsPlacement(PlacementReason.Lost);
                    }

                    // When the matched page is not among the new document's pages, the overreach
                    // check is skipped and the image placement stands.
                    var image_page = carry.New.Document.Pages.FirstOrDefault(
                        p => p.Page == matched.Value.Page);

                    if (image_page != null
                        && GlyphRemoval.Removed(image_page, matched.Value.Rects).Count > 0)
                    {
                        return new Placement.NeedsPlacement(PlacementReason.Overreach);
                    }

                    break;
                }

                case Anchor.Page pageAnchor:
                    if (@new == null)
                    {
                        return new Placement.NeedsPlacement(PlacementReason.Unsupported);
                    }

                    var pages = carry.NewPages(@new);
                    var newIndex = AnchorMatcher.MatchPage(pageAnchor, pages);

                    if (newIndex == null)
                    {
                        // Ambiguous when the fingerprint occurs among the new pages but the
                        // matcher gave no single page; Lost when it does not occur at all.
                        return new Placement.NeedsPlacement(
                            pages.Contains(pageAnchor.Fingerprint)
                                ? PlacementReason.Ambiguous
                                : PlacementReason.Lost);
                    }

                    // Nothing of its own, but the page every other anchor had to agree on.
                    matched = (carry.New.PageAt(newIndex.Value).Page, Array.Empty<Quad>(), 1f);
                    break;

                default:
                    return new Placement.NeedsPlacement(PlacementReason.Unsupported);
            }

            // The first placed anchor fixes the page. Any later anchor on another page splits the
            // mark.
            if (page != null)
            {
                if (page != matched!.Value.Page)
                {
                    return new Placement.NeedsPlacement(PlacementReason.Split);
                }
            }

            page = matched!.Value.Page;

            quads.AddRange(matched.Value.Rects);
            // Quality starts at 1 and page anchors add 1, so only text and image anchors can lower
            // the weakest quality.
            quality = Math.Min(quality, matched.Value.Quality);
        }

        // An empty anchor list places nothing and is reported as Lost.
        return page == null
            ? new Placement.NeedsPlacement(PlacementReason.Lost)
            : new Placement.Placed(page.Value, quads, quality) { Glyphs = glyphs };
    }

    /// <summary>
    /// The indices of the glyphs of <c>page</c> whose text overlaps the range.
    /// </summary>
    static HashSet<int> Matched(PageText page, TextRange range)
    {
        var matched = new HashSet<int>();

        for (var i = 0; i < page.Glyphs.Count; i++)
        {
            var glyph = page.Glyphs[i];

            // The test treats both ranges as half-open. For a range at 10 of length 5, a glyph at
            // 14 of length 2 overlaps and one at 15 does not. Zero-length glyphs are never
            // counted.
            if (glyph.TextLength > 0
                && glyph.TextStart < range.Start + range.Length
                && glyph.TextStart + glyph.TextLength > range.Start)
            {
                matched.Add(i);
            }
        }

        return matched;
    }

    /// <summary>
    /// A page the mark was on, as an anchor: only when its fingerprint is known and no other
    /// page of the old document shares it.
    /// </summary>
    public static Anchor.Page? PageAnchor(Carry carry, int oldPage, MarkInventory? old)
    {
        if (old == null)
        {
            return null;
        }

        var pages = carry.OldPages(old);
        var fingerprint = pages[carry.Old.IndexOfPage(oldPage)];

        // A fingerprint shared by two old pages could not name one page, so it gives no anchor.
        return fingerprint == null || pages.Count(f => f == fingerprint) != 1
            ? null
            : new Anchor.Page(fingerprint);
    }

    /// <summary>
    /// For each new hit, the index of the old hit of the same criterion whose first range maps
    /// onto the new hit's first range. <c>-1</c> where no old hit does.
    /// </summary>
    public static int[] Hints(
        Carry carry,
        IReadOnlyList<TextHit> oldHits,
        IReadOnlyList<TextHit> newHits)
    {
        var old = new Dictionary<(string Criterion, TextRange Range), int>();

        for (var i = 0; i < oldHits.Count; i++)
        {
            var hit = oldHits[i];
            var matched = carry.MapRange(hit.FirstRange);

            if (matched is CarryResult.Matched m)
            {
                // TryAdd keeps the lowest-index old hit when several map onto the same criterion
                // and range; the others never appear as hints.
                old.TryAdd((hit.CriterionId, m.Range), i);
            }
        }

        // Only an exact match of the mapped first range counts; an overlap gives -1.
        return newHits
            .Select(h => old.TryGetValue((h.CriterionId, h.FirstRange), out var i) ? i : -1)
            .ToArray();
    }

    /// <summary>
    /// Whether two hits are the same: same criterion, same text, and every span of the old hit
    /// mapping with full quality onto the corresponding span of the new one.
    /// </summary>
    public static bool SameText(Carry carry, TextHit old, TextHit @new) =>
        old.CriterionId == @new.CriterionId
        && string.Equals(old.Text, @new.Text, StringComparison.Ordinal)
        && old.Segments.Count == @new.Segments.Count
        && old.Segments
            .Zip(@new.Segments)
            .All(s =>
                s.First.Spans.Count == s.Second.Spans.Count
                && s.First.Spans
                    .Zip(s.Second.Spans)
                    .All(x => carry.MapRange(new TextRange(
                                  s.First.Page,
                                  x.First.Start,
                                  x.First.Length))
                              is CarryResult.Matched mm
                              && mm.Quality == 1
                              && mm.Range == new TextRange(
                                  s.Second.Page,
                                  x.Second.Start,
                                  x.Second.Length)));

    /// <summary>
    /// Whether every span of the old hit carries over to the corresponding span of the new one:
    /// unchanged, where no word run lies around it; else the word runs around both hold the
    /// same number of characters, each mapping onto its counterpart, and where no clause ends
    /// on the span's line or in its run, the lines around both spans are unchanged.
    /// </summary>
    public static bool SameWords(Carry carry, TextHit old, TextHit @new) =>
        old.Segments
            .Zip(@new.Segments)
            .All(s =>
                s.First.Spans
                    .Zip(s.Second.Spans)
                    .All(x =>
                    {
                        // A span with no non-space character has no run, so the two spans are
                        // compared as they stand.
                        if (ParagraphRun(
                                carry.Old,
                                s.First.Page,
                                x.First,
                                carry.Old.IsParagraphBreak) is not { } oldRun)
                        {
                            return carry.Unchanged(
                                new TextRange(s.First.Page, x.First.Start, x.First.Length),
                                new TextRange(s.Second.Page, x.Second.Start, x.Second.Length));
                        }

                        // The counts must match before the zip, which would otherwise stop at the
                        // shorter run.
                        if (ParagraphRun(
                                carry.New,
                                s.Second.Page,
                                x.Second,
                                carry.New.IsParagraphBreak) is not { } newRun
                            || oldRun.Chars.Count != newRun.Chars.Count)
                        {
                            return false;
                        }

                        if (!oldRun.Chars
                                .Zip(newRun.Chars)
                                .All(c => carry.MapOld(c.First) == c.Second))
                        {
                            return false;
                        }

                        // The lines around both spans must be unchanged only when no clause ends
                        // on the span's line or in its run.
                        return !NoClauseEnd(
                                   carry.Old,
                                   s.First.Page,
                                   x.First,
                                   oldRun.Chars)
                               || carry.Unchanged(
                                   LineAround(carry.Old, s.First.Page, x.First),
                                   LineAround(carry.New, s.Second.Page, x.Second));
                    }));

    /// <summary>
    /// The word runs around each span of the hit, one per line, each as the offset of the
    /// span's first character within its run, a bar, and the run's characters; an empty line
    /// where a span has no run.
    /// </summary>
    public static string Context(JoinedText text, TextHit hit) =>
        string.Join(
            "\n",
            hit.Segments.SelectMany(s => s.Spans.Select(x =>
                ParagraphRun(
                        text,
                        s.Page,
                        x,
                        i => text.Text[i] == '\n' || text.IsLineBreak(i)) is { } run
                    ? $"{run.Offset}|{string.Concat(run.Chars.Select(i => text.Text[i]))}"
                    : "")));

    /// <summary>
    /// Whether no clause ends on the lines around the span, nor at any character of the run.
    /// </summary>
    static bool NoClauseEnd(JoinedText text, int page, HitSpan span, List<int> run)
    {
        var line = LineAround(text, page, span);
        // The line range is relative to the page text, while the run holds indices into the joined
        // text, so each is tested against its own string.
        var pageText = text.PageAt(text.IndexOfPage(page)).Text;

        return !Enumerable
                   .Range(line.Start, line.Length)
                   .Any(i => Sentences.EndsClause(pageText, i))
               && !run.Any(i => Sentences.EndsClause(text.Text, i));
    }

    /// <summary>
    /// The whole lines of the page the span lies on.
    /// </summary>
    static TextRange LineAround(JoinedText text, int page, HitSpan span)
    {
        var pageText = text.PageAt(text.IndexOfPage(page)).Text;
        // The guard keeps LastIndexOf from being called with a start of -1. For page text
        // "ab\ncd\nef" and a span at 4 of length 1, the range runs from 3 to 5, "cd".
        var start = span.Start == 0 ? 0 : pageText.LastIndexOf('\n', span.Start - 1) + 1;
        var next = pageText.IndexOf('\n', span.Start + span.Length);
        var end = next >= 0 ? next : pageText.Length;

        return new TextRange(page, start, end - start);
    }

    /// <summary>
    /// The non-space characters of the words the span runs over, extended by up to six further
    /// words on each side across gaps that hold no break and no line break after a sentence's
    /// end; furniture is left out unless the span starts on it. With them, the index of the
    /// span's first character among them. <c>null</c> where the span holds no non-space
    /// character.
    /// </summary>
    static (int Offset, List<int> Chars)? ParagraphRun(
        JoinedText text,
        int page,
        HitSpan span,
        Func<int, bool> isBreak)
    {
        // These are indices into the joined text, not the page text.
        var chars = text.NonSpaceIn(new TextRange(page, span.Start, span.Length));

        if (chars.Count == 0)
        {
            return null;
        }

        // Furniture counts as word text only when the span itself starts on furniture. Since the
        // flag comes from chars[0], the span's first character is never excluded by it.
        var skipFurniture = !text.IsFurniture(chars[0]);
        var start = chars[0];
        var end = chars[^1] + 1;

        while (IsWord(start - 1))
        {
            start--;
        }

        while (IsWord(end))
        {
            end++;
        }

        // At most six further words are taken on each side.
        for (var k = 0; k < 6; k++)
        {
            var i = start - 1;

            while (IsGap(i))
            {
                i--;
            }

            // The scan stops when nothing was skipped, because the character before the run is a
            // break, a line break after a sentence end or past the text. It also stops when the
            // gaps end on something other than a word.
            if (i == start - 1 || !IsWord(i))
            {
                break;
            }

            while (IsWord(i - 1))
            {
                i--;
            }

            start = i;
        }

        for (var k = 0; k < 6; k++)
        {
            var i = end;

            while (IsGap(i))
            {
                i++;
            }

            if (i == end || !IsWord(i))
            {
                break;
            }

            while (IsWord(i + 1))
            {
                i++;
            }

            end = i + 1;
        }

        // Spaces, line breaks and skipped furniture are left out. For "the big cat sat" with the
        // span on "cat", the run is "thebigcatsat" and the offset is 6.
        var run = Enumerable.Range(start, end - start).Where(IsWord).ToList();

        return (run.IndexOf(chars[0]), run);

        bool InRange(int i) => i >= 0 && i < text.Length;

        bool IsWord(int i) =>
            InRange(i)
            && text.Text[i] is not ('\n' or ' ')
            && (!skipFurniture || !text.IsFurniture(i));

        // A gap is a non-word character that is not a break. A line break ends the gap when the
        // last word before it ends a sentence, so a new line after a full stop bounds the run but
        // a space after one does not.
        bool IsGap(int i) =>
            InRange(i)
            && !IsWord(i)
            && !isBreak(i)
            && (text.Text[i] != '\n' || !EndsSentenceBefore(i));

        // Walks back over non-word characters to the last word character before the line break.
        bool EndsSentenceBefore(int i)
        {
            while (InRange(i) && !IsWord(i))
            {
                i--;
            }

            return InRange(i) && Sentences.Ends(text.Text, i);
        }
    }
}
