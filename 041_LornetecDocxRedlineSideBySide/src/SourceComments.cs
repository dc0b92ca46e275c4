using Lornetec.Docx.Format;
using Lornetec.Xml;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.RedlineSideBySide;

/// <summary>
/// Extracts a comparison's pre-existing comments from the source file.
///
/// Two jobs. First, <see cref="Read"/> lifts the comment metadata the comparison
/// data doesn't carry: id, the comment's full text, its author, date and initials.
/// Second, <see cref="Read"/> finds every <c>commentRangeStart</c>/<c>commentRangeEnd</c>
/// and <c>commentReference</c> and resolves it to a <see cref="SourceCommentAnchor"/>:
/// the run-atom span in the paragraph it sits in.
///
/// Run atoms, not pages: that span is coordinate-free, so it lines up against either
/// source version.
/// </summary>
internal static class SourceComments
{
    public static (IReadOnlyList<SourceComment> Comments, IReadOnlyList<SourceCommentAnchor> Anchors) Read(
        string sourcePath)
    {
        using DocxDocument doc = DocxDocument.Open(sourcePath);

        if (doc.MainDocxPart.CommentsPart?.XRoot is not XElement commentsRoot)
        {
            return ([], []);
        }

        List<SourceComment> comments = commentsRoot.Elements(XNames.W.comment)
            .Select(c => new SourceComment(
                Id: c.Attribute(XNames.W.id)?.Value ?? string.Empty,
                Text: ContentText(c),
                ParaIds: c.Descendants(XNames.W.p)
                    .Select(p => p.Attribute(XNames.W14.paraId)?.Value)
                    .OfType<string>()
                    .ToList(),
                Author: c.Attribute(XNames.W.author)?.Value,
                Date: c.Attribute(XNames.W.date)?.Value,
                Initials: c.Attribute(XNames.W.initials)?.Value))
            .ToList();

        // With no comments, the content parts are never scanned.
        if (comments.Count == 0)
        {
            return ([], []);
        }

        List<SourceCommentAnchor> anchors = [];
        foreach (DocxPart part in doc.ContentParts)
        {
            XElement? partRoot = part.XRoot;
            if (partRoot is not null)
            {
                anchors.AddRange(FromPart(partRoot).Select(a => a with { Part = part.Uri.ToString() }));
            }
        }

        // Keep only anchors of comments that exist in the comments part.
        HashSet<string> ours = comments.Select(c => c.Id).ToHashSet();
        // Markers whose id has no entry in the comments part are dropped.
        return (comments, anchors.Where(a => ours.Contains(a.CommentId)).ToList());
    }

    /// <summary>The comment's text, paragraphs joined with newlines.</summary>
    public static string ContentText(XElement comment) =>
        string.Join("\n", comment.Descendants(XNames.W.p).Select(ParagraphAtoms.Text));

    /// <summary>
    /// Every comment anchor in the part, as run-atom spans of its paragraphs.
    ///
    /// A comment whose range cannot be placed, or that only has a reference mark, gets a
    /// one-atom anchor next to its start or reference mark instead.
    /// </summary>
    private static IEnumerable<SourceCommentAnchor> FromPart(XElement root)
    {
        // The markers live in paragraphs and can be nested deep — inside text boxes —
        // so the search must cover the whole tree, not just rendered paragraphs.
        var markers = root.Descendants().Where(e => e.Name == XNames.W.commentRangeStart
                                                   || e.Name == XNames.W.commentRangeEnd
                                                   || e.Name == XNames.W.commentReference).ToArray();
        if (markers.Length == 0)
        {
            yield break;
        }

        // Document order of every element, to compare marker positions with atom sources.
        var paraOrder = root.DescendantsAndSelf()
            .Select((e, i) => (e, i))
            .ToDictionary(x => x.e, x => x.i);

        // Only paragraphs with a paraId are indexed, because each anchor is keyed by that id;
        // markers in paragraphs without one snap to a neighbour like markers outside any
        // paragraph.
        var paras = ParagraphAtoms.RenderedParagraphs(root).Where(p => p.Attribute(XNames.W14.paraId) is not null)
            .Select(p => (p, paraOrder[p], Atoms: ParagraphAtoms.Read(p))).ToArray();
        if (paras.Length == 0)
        {
            yield break;
        }
        Dictionary<XElement, int> paraIndex = paras.Select((x, i) => (x.p, i)).ToDictionary(x => x.p, x => x.i);

        (int Paragraph, int Offset)? At(XElement marker, bool isStart)
        {
            int rank = paraOrder[marker];
            XElement? own = marker.Ancestors(XNames.W.p).FirstOrDefault(p => paraIndex.ContainsKey(p));
            if (own is not null)
            {
                int index = paraIndex[own];
                // The offset counts the paragraph's atoms whose source element comes before the
                // marker in document order, so a marker sitting before the first run gives 0 and
                // one after the last run gives Atoms.Count.
                return (index, paras[index].Atoms.Count(a => paraOrder[a.Source] < rank));
            }
            // Not inside a rendered paragraph: snap to the nearest one in the same text box,
            // the next one for a start and the previous one for an end.
            XElement? box = TextBoxOf(marker);
            if (isStart)
            {
                // A start outside any rendered paragraph snaps to offset 0 of the next paragraph
                // in the same text box, so the range begins where content resumes; null when no
                // such paragraph follows.
                int i = Array.FindIndex(paras, q => q.Item2 > rank && ReferenceEquals(TextBoxOf(q.p), box));
                return i < 0 ? null : (i, 0);
            }
            int last = Array.FindLastIndex(paras, q => q.Item2 < rank && ReferenceEquals(TextBoxOf(q.p), box));
            // An end snaps to just past the last atom of the previous paragraph in the same text
            // box, mirroring the start rule; null when none precedes it.
            return last < 0 ? null : (last, paras[last].Atoms.Count);
        }

        (int Paragraph, int Offset)? Previous((int Paragraph, int Offset) at)
        {
            if (at.Offset > 0)
            {
                return (at.Paragraph, at.Offset - 1);
            }
            XElement? box = TextBoxOf(paras[at.Paragraph].p);
            bool Usable(int index) => paras[index].Atoms.Count > 0 && ReferenceEquals(TextBoxOf(paras[index].p), box);
            for (int i = at.Paragraph - 1; i >= 0; i--)
            {
                if (Usable(i))
                {
                    return (i, paras[i].Atoms.Count - 1);
                }
            }
            // When no earlier paragraph in the box has atoms, this falls forward and starts the
            // scan at the marker's own paragraph, which can still hold atoms when the offset was
            // 0.
            for (int i = at.Paragraph; i < paras.Length; i++)
            {
                if (Usable(i))
                {
                    return (i, 0);
                }
            }
            return null;
        }

        // A range can cross text-box boundaries; of the paragraphs in between, only those
        // in the same text box as one of its ends are covered.
        Dictionary<string, XElement> starts = new(), ends = new(), singles = new();
        foreach (var el in markers)
        {
            string? id = el.Attribute(XNames.W.id)?.Value;
            if (id is not null)
                (el.Name == XNames.W.commentRangeStart ? starts
               : el.Name == XNames.W.commentRangeEnd ? ends
               : singles).TryAdd(id, el);
        }

        // Ids that appear only as range ends are skipped, since nothing can place them without a
        // start or reference.
        foreach (var id in starts.Keys.Concat(singles.Keys).Distinct())
        {
            List<SourceCommentAnchor> anchors = [];
            if (starts.TryGetValue(id, out XElement? st) && ends.TryGetValue(id, out XElement? end)
                && At(st, true) is { } from && At(end, false) is { } to)
            {
                for (int i = from.Paragraph; i <= to.Paragraph; i++)
                {
                    XElement? w = TextBoxOf(paras[i].p);
                    // Paragraphs strictly between the two ends are kept only when they share a
                    // text box with either end, so a range crossing into a text box does not cover
                    // the unrelated text around it.
                    if (i == from.Paragraph || i == to.Paragraph || ReferenceEquals(w, TextBoxOf(paras[from.Paragraph].p)) || ReferenceEquals(w, TextBoxOf(paras[to.Paragraph].p)))
                    {
                        int begin = i == from.Paragraph ? from.Offset : 0;
                        int stop = i == to.Paragraph ? to.Offset : paras[i].Atoms.Count;
                        // Empty slices, such as an end that snaps to offset 0 of its paragraph,
                        // add no anchor.
                        if (stop > begin)
                        {
                            anchors.Add(new(id, ParaId(paras[i].p), begin, stop, ""));
                        }
                    }
                }
            }
            if (anchors.Count == 0)
            {
                // With no usable range, the reference mark is preferred over the range start as
                // the fallback position.
                XElement? lone = singles.GetValueOrDefault(id) ?? st;
                if (lone is not null && At(lone, false) is { } at)
                {
                    // The fallback anchor covers the single atom just before the mark; if the text
                    // box has no atom anywhere, it becomes a zero-width anchor at the mark itself.
                    anchors.Add(Previous(at) is { } prev
                        ? new(id, ParaId(paras[prev.Paragraph].p), prev.Offset, prev.Offset + 1, "")
                        : new(id, ParaId(paras[at.Paragraph].p), at.Offset, at.Offset, ""));
                }
            }
            foreach (SourceCommentAnchor anchor in anchors)
            {
                yield return anchor;
            }
        }
    }

    private static string ParaId(XElement paragraph) =>
        paragraph.Attribute(XNames.W14.paraId)!.Value;

    private static XElement? TextBoxOf(XElement element) =>
        element.Ancestors(XNames.W.txbxContent).FirstOrDefault();
}
