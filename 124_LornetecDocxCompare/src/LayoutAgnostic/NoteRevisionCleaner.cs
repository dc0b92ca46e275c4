/*
 * Tidies footnote, endnote and comment revisions in a DOCX document after its paragraphs were
 * compared. Clean first derives, from the compared paragraph groups, the ids of notes and comments
 * whose left paragraphs never found a right-side partner. It then runs three passes over the
 * document's XML in a fixed order. First, body references of surviving notes lose a neighbouring
 * duplicate mark text and their wrapper. Next, references of removed notes and comments are
 * wrapped in revision mark elements. Last, content marks before each note's own reference run are
 * stripped in the notes parts. Only the first two passes read the deleted-id sets.
 */
using Lornetec.Docx.Compare.Config;
using Lornetec.Docx.Format;
using Lornetec.Docx.Format.Comments;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

internal static class NoteRevisionCleaner
{
    public static void Clean(
        DocxDocument document,
        ComparedParagraphSequence sequence,
        LayoutAgnosticOrientation orientation,
        DocxCompareConfigHelper configHelper,
        IReadOnlyDictionary<string, string> footnoteMarks,
        IReadOnlyDictionary<string, string> endnoteMarks)
    {
        var deletedFootnotes = CollectDeletedNoteIds(sequence, OutOfLineKind.Footnote);
        var deletedEndnotes = CollectDeletedNoteIds(sequence, OutOfLineKind.Endnote);
        var deletedComments = CollectDeletedNoteIds(sequence, OutOfLineKind.Comment);

        // footnoteMarks and endnoteMarks map a note id to the mark text expected next to its body
        // reference; an id missing from the map leaves that reference untouched.
        RestoreMarksBesideReferences(document, orientation, footnoteMarks, endnoteMarks, deletedFootnotes, deletedEndnotes);
        FlagContentOfRemovedNotes(document, orientation, configHelper, deletedFootnotes, deletedEndnotes, deletedComments);
        DropCarriedOverSymbols(document, orientation);
    }

    private static void RestoreMarksBesideReferences(
        DocxDocument document,
        LayoutAgnosticOrientation orientation,
        IReadOnlyDictionary<string, string> footnoteMarks,
        IReadOnlyDictionary<string, string> endnoteMarks,
        IReadOnlySet<string> deletedFootnotes,
        IReadOnlySet<string> deletedEndnotes)
    {
        // A main part without w:body leaves this pass with nothing to do.
        var body = document.MainDocxPart.XRoot.Element(XNames.W.body);
        if (body is null)
        {
            return;
        }

        // ToArray takes a snapshot, because the loop removes and replaces elements, which would
        // disturb a live Descendants walk.
        var references = body.Descendants()
            .Where(element => element.Name == XNames.W.footnoteReference || element.Name == XNames.W.endnoteReference)
            .ToArray();

        foreach (var reference in references)
        {
            var footnote = reference.Name == XNames.W.footnoteReference;
            var marks = footnote ? footnoteMarks : endnoteMarks;
            var deleted = footnote ? deletedFootnotes : deletedEndnotes;

            var noteId = reference.Attribute(XNames.W.id)?.Value;
            // References of deleted notes are handled later by FlagContentOfRemovedNotes, and a
            // reference without w:id is skipped.
            if (noteId is null || deleted.Contains(noteId))
            {
                continue;
            }

            var mark = marks.GetValueOrDefault(noteId);
            if (mark is null)
            {
                continue;
            }

            var run = reference.Parent;
            if (run is null || run.Name != XNames.W.r)
            {
                continue;
            }

            var host = run.Parent;
            // The run must sit directly inside an element of the structure mark kind, the same
            // kind MarkAffectedReference creates; any other parent is left alone.
            if (host is null || host.Name != orientation.StructureKind.Mark)
            {
                continue;
            }

            // Only a mark wrapper that holds nothing but the reference run
            // (besides its run properties) qualifies.
            var hasOtherHostChild = host.Elements()
                .Any(element => !ReferenceEquals(element, run));
            // Inside the run only w:rPr and the reference itself may appear, so a run that also
            // carries text keeps its wrapper.
            var hasTextSibling = run.Elements()
                .Any(element => element.Name != XNames.W.rPr && !ReferenceEquals(element, reference));

            if (hasOtherHostChild || hasTextSibling)
            {
                continue;
            }

            // For mark "2", a neighbouring content mark whose joined text is "2" or "2 "
            // qualifies; a text of "2a" or " 2" does not.
            var sibling = NeighbourTextElement(host, orientation);
            if (sibling is null || !TextMatches(sibling, orientation.ContentKind.TextName, mark))
            {
                continue;
            }

            // A neighbouring mark that only repeats the note's mark text is a
            // duplicate: drop it and unwrap the reference run.
            sibling.Remove();
            host.ReplaceWith(run);
        }
    }

    // In the notes parts, content marks placed before the run that holds a
    // note's own reference mark are removed.
    private static void DropCarriedOverSymbols(DocxDocument document, LayoutAgnosticOrientation orientation)
    {
        // A document without a footnotes or endnotes part yields a null root, which is skipped.
        foreach (var notes in new[] { document.MainDocxPart.FootnotesPart?.XRoot, document.MainDocxPart.EndnotesPart?.XRoot })
        {
            if (notes is null)
            {
                continue;
            }

            foreach (var reference in notes.Descendants().Where(IsNoteReference).ToArray())
            {
                // Takes the nearest enclosing w:r; a footnoteRef or endnoteRef outside any run is
                // ignored.
                var host = reference.Ancestors(XNames.W.r).FirstOrDefault();
                if (host is null)
                {
                    continue;
                }

                // Only element siblings before that run under the same parent are removed; content
                // marks after it stay.
                foreach (var sibling in host.ElementsBeforeSelf().Where(element => element.Name == orientation.ContentKind.Mark).ToArray())
                {
                    sibling.Remove();
                }
            }
        }
    }

    private static bool IsNoteReference(XElement element)
        => element.Name == XNames.W.footnoteRef || element.Name == XNames.W.endnoteRef;

    /// <summary>
    /// Only the immediate next and previous element siblings are checked, the next one first; the
    /// result is null when neither is a content mark.
    /// </summary>
    private static XElement? NeighbourTextElement(XElement host, LayoutAgnosticOrientation orientation)
        => new XElement?[] { host.ElementsAfterSelf().FirstOrDefault(), host.ElementsBeforeSelf().LastOrDefault() }
            .FirstOrDefault(element => element is not null && element.Name == orientation.ContentKind.Mark);

    // The text may carry one trailing separator space after the mark.
    private static bool TextMatches(XElement mark, XName textName, string expected)
    {
        // Text from every nested text element is joined, so a mark split over several text
        // elements still compares as one string.
        var text = string.Concat(mark.Descendants(textName).Select(t => t.Value));
        return text == expected || text == expected + " ";
    }

    private static void FlagContentOfRemovedNotes(
        DocxDocument document,
        LayoutAgnosticOrientation orientation,
        DocxCompareConfigHelper configHelper,
        IReadOnlySet<string> deletedFootnotes,
        IReadOnlySet<string> deletedEndnotes,
        IReadOnlySet<string> deletedComments)
    {
        // With all three sets empty the whole pass is skipped, including loading the comments.
        if (deletedFootnotes.Count == 0 && deletedEndnotes.Count == 0 && deletedComments.Count == 0)
        {
            return;
        }

        static bool IsAffected(string noteId, IReadOnlySet<string> set) => set.Contains(noteId);

        // Body references of removed notes
        var body = document.MainDocxPart.XRoot.Element(XNames.W.body);
        if (body is not null)
        {
            foreach (var reference in body.Descendants()
                         .Where(element => element.Name == XNames.W.footnoteReference
                                        || element.Name == XNames.W.endnoteReference
                                        || element.Name == XNames.W.commentReference)
                         .ToArray())
            {
                // Any reference that is neither a footnote nor an endnote reference is a
                // w:commentReference and is checked against the comment set.
                var set = reference.Name == XNames.W.footnoteReference ? deletedFootnotes
                    : reference.Name == XNames.W.endnoteReference ? deletedEndnotes
                    : deletedComments;
                var noteId = reference.Attribute(XNames.W.id)?.Value;
                if (noteId is not null && IsAffected(noteId, set))
                {
                    // The body reference run gets a revision wrapper so the removed note's anchor
                    // shows as changed.
                    MarkAffectedReference(reference, orientation, configHelper);
                }
            }
        }

        // Bodies of removed notes in the notes parts
        FlagNotesPart(document.MainDocxPart.FootnotesPart?.XRoot, XNames.W.footnote, XNames.W.footnoteRef, deletedFootnotes, orientation, configHelper);
        FlagNotesPart(document.MainDocxPart.EndnotesPart?.XRoot, XNames.W.endnote, XNames.W.endnoteRef, deletedEndnotes, orientation, configHelper);

        // Bodies of removed comments
        FlagCommentBodies(document, deletedComments, orientation, configHelper);
    }

    /// <summary>
    /// Matches notes by w:id on direct children of the part root only, then wraps every footnoteRef
    /// or endnoteRef run inside each removed note.
    /// </summary>
    private static void FlagNotesPart(XElement? notesRoot, XName noteContainer, XName referenceName, IReadOnlySet<string> removedNoteIds, LayoutAgnosticOrientation orientation, DocxCompareConfigHelper configHelper)
    {
        if (notesRoot is null || removedNoteIds.Count == 0)
        {
            return;
        }

        foreach (var note in notesRoot.Elements(noteContainer))
        {
            var noteId = note.Attribute(XNames.W.id)?.Value;
            if (noteId is null || !removedNoteIds.Contains(noteId))
            {
                continue;
            }

            foreach (var reference in note.Descendants(referenceName).ToArray())
            {
                MarkAffectedReference(reference, orientation, configHelper);
            }
        }
    }

    /// <summary>
    /// Edits go through CommentCollection rather than the XML in place, and Flush is reached only
    /// when at least one comment was replaced.
    /// </summary>
    private static void FlagCommentBodies(
        DocxDocument document,
        IReadOnlySet<string> removedCommentIds,
        LayoutAgnosticOrientation orientation,
        DocxCompareConfigHelper configHelper)
    {
        if (removedCommentIds.Count == 0 || document.MainDocxPart.CommentsPart is null)
        {
            return;
        }

        var comments = CommentCollection.From(document);
        var modified = false;
        foreach (var comment in comments.ToArray())
        {
            // The id is read from the comment's own content element, the same w:id that
            // CollectDeletedNoteIds takes from the comment ancestor.
            var commentId = comment.Content.Attribute(XNames.W.id)?.Value;
            if (commentId is null || !removedCommentIds.Contains(commentId))
            {
                continue;
            }

            // Flag a copy of the content and hand it back through Replace.
            var content = comment.Content.Clone();
            var references = content.Descendants(XNames.W.annotationRef).ToArray();
            if (references.Length == 0)
            {
                // A removed comment without w:annotationRef is not replaced and does not count as
                // a change.
                continue;
            }

            foreach (var reference in references)
            {
                MarkAffectedReference(reference, orientation, configHelper);
            }

            comments.Replace(comment.With(content));
            modified = true;
        }

        if (modified)
        {
            LaCommentParts.Flush(document, comments);
        }
    }

    /// <summary>
    /// Wraps the reference's run in a new element of the structure mark kind that carries the
    /// configured revision attributes. A reference whose parent is not a w:r is left as it is.
    /// </summary>
    private static void MarkAffectedReference(XElement reference, LayoutAgnosticOrientation orientation, DocxCompareConfigHelper configHelper)
    {
        var run = reference.Parent;
        if (run is null || run.Name != XNames.W.r)
        {
            return;
        }
        // A run already inside w:del or w:ins is left as it is, so it gets no second revision
        // wrapper.
        if (run.Ancestors().Any(ancestor => ancestor.Name == XNames.W.del || ancestor.Name == XNames.W.ins))
        {
            return;
        }

        var replacement = new XElement(orientation.StructureKind.Mark, configHelper.GetRevisionAttributes());
        run.ReplaceWith(replacement);
        // ReplaceWith has already detached the run, so Add moves this same element into the
        // wrapper. Adding first would insert a copy, because LINQ to XML clones an element that
        // still has a parent.
        replacement.Add(run);
    }

    private static IReadOnlySet<string> CollectDeletedNoteIds(ComparedParagraphSequence sequence, OutOfLineKind kind)
    {
        // A note whose left paragraphs appear only in groups without a right
        // side, and never in a group with both sides, was removed.
        var paired = new HashSet<string>();
        var unpaired = new HashSet<string>();
        foreach (var group in sequence.Groups)
        {
            // A group counts as paired only when both sides are non-empty; only left units are
            // read, so ids come from left paragraphs alone.
            var bothSides = group.Left.Count > 0 && group.Right.Count > 0;
            foreach (var unit in group.Left.Where(unit => unit.Kind == kind))
            {
                if (NoteIdOf(unit) is { } noteId)
                {
                    (bothSides ? paired : unpaired).Add(noteId);
                }
            }
        }

        // Example: id "5" seen in a left-only group and also in a group with both sides lands in
        // both sets, and ExceptWith drops it; an id seen only in left-only groups stays and is
        // reported as removed.
        unpaired.ExceptWith(paired);
        return unpaired;
    }

    private static string? NoteIdOf(ParagraphUnit unit)
    {
        var paragraph = unit.SourceParagraph;
        if (paragraph is null)
        {
            return null;
        }

        // The nearest footnote, endnote or comment ancestor supplies the id. A body paragraph has
        // no such ancestor and yields null, as does a unit without a source paragraph.
        var container = paragraph.Ancestors().FirstOrDefault(ancestor => ancestor.Name == XNames.W.footnote || ancestor.Name == XNames.W.endnote || ancestor.Name == XNames.W.comment);
        return container?.Attribute(XNames.W.id)?.Value;
    }
}
