/*
 * Finds page rectangles for revised runs and paragraph marks in an Aspose.Words document. The
 * constructor brackets each non-deleted revision run outside tables with a bookmark and adds an
 * empty bookmark at every paragraph end. It then rebuilds the page layout so the shared
 * LayoutCollector and LayoutEnumerator can use those bookmarks as anchors in GetBBoxOfNode.
 * CleanBookmarks removes them afterwards by their recorded names.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using Aspose.Words;
using Aspose.Words.Layout;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Redline.RevisionLines
{
    internal class LayoutExtractor
    {
        private readonly Document _document;
        private readonly DocumentBuilder _builder;
        private readonly LayoutCollector _layoutCollector;
        private readonly LayoutEnumerator _layoutEnumerator;
        /// <summary>
        /// Random names of the bookmarks the constructor inserted, so CleanBookmarks removes only
        /// those and leaves the document's own bookmarks.
        /// </summary>
        private readonly HashSet<string> _bookmarks;

        public LayoutExtractor(Document document)
        {
            _document = document;
            _builder = new DocumentBuilder(_document);

            // ToHashSet forces both lazy sequences to insert here, revision bookmarks first. A run
            // at a paragraph's end therefore keeps its own BookmarkEnd as NextSibling, with the
            // paragraph-end pair after it.
            _bookmarks = InsertBookmarksBeforeRevisedRuns()
                         .Concat(InsertBookmarksAtParagraphEnds())
                         .ToHashSet();

            // The layout is rebuilt after the insertions and before the collector and enumerator
            // are created, so the new bookmarks are part of the layout they read.
            _document.UpdatePageLayout();

            _layoutCollector = new LayoutCollector(_document);
            _layoutEnumerator = new LayoutEnumerator(_document);
        }

        public Region GetBBoxOfNode(Node node) => node switch
        {
            Run run => GetRunBBox(run),
            Paragraph paragraph => GetParagraphMarkerBBox(paragraph),
            _ => throw new ArgumentOutOfRangeException(nameof(node))
        };

        public void CleanBookmarks()
        {
            _document.GetChildNodes(NodeType.BookmarkStart, true)
                     .Cast<BookmarkStart>()
                     .Where(b => b.Name.IsAnyOf(_bookmarks))
                     .ForEach(b => b.Remove());

            _document.GetChildNodes(NodeType.BookmarkEnd, true)
                     .Cast<BookmarkEnd>()
                     .Where(b => b.Name.IsAnyOf(_bookmarks))
                     .ForEach(b => b.Remove());
        }

        /// <summary>
        /// Deletions are skipped, and only revisions whose parent node is a Run get a bookmark; the
        /// null returned for table runs is filtered out.
        /// </summary>
        private IEnumerable<string> InsertBookmarksBeforeRevisedRuns()
            => _document.Revisions.Where(rev => rev.RevisionType != RevisionType.Deletion)
                        .Select(rev => rev.ParentNode)
                        .OfType<Run>()
                        .Select(TryInsertBookmarkAroundRun)
                        .WhereNotNull();

        private string? TryInsertBookmarkAroundRun(Run run)
        {
            if (run.IsDescendantOf(NodeType.Table)) return null;

            var name = $"revision_{RandomUtils.RandomAscii(10)}";

            // The start lands directly before the run; moving to the next sibling, or to the
            // paragraph end when the run is last, puts the end directly after it.
            _builder.MoveTo(run);
            _builder.StartBookmark(name);
            _builder.MoveTo(run.NextSibling ?? run.ParentNode);
            _builder.EndBookmark(name);

            return name;
        }

        private IEnumerable<string> InsertBookmarksAtParagraphEnds()
            => _document.GetChildNodes(NodeType.Paragraph, true)
                        .Cast<Paragraph>()
                        .Select(InsertBookmarkAtParagraphEnd);

        private string InsertBookmarkAtParagraphEnd(Paragraph paragraph)
        {
            var name = $"paragraphEnd_{RandomUtils.RandomAscii(10)}";

            // MoveTo on a paragraph puts the cursor at its end, so this BookmarkEnd becomes the
            // paragraph's LastChild, which GetParagraphMarkerBBoxFromBookmark depends on.
            _builder.MoveTo(paragraph);
            _builder.StartBookmark(name);
            _builder.EndBookmark(name);

            return name;
        }

        /// <summary>
        /// Steps forward from the run's BookmarkStart to the first span whose text is a prefix of
        /// the run's text; if none is found within the step limit, the rectangle where the
        /// enumerator stopped is returned.
        /// </summary>
        private Region GetRunBBox(Run run)
        {
            // 1. get a baseline rect - preceding marker bookmark
            var start = GetPrecedingBookmarkStart(run);

            // NOTE: we should be able to use `CurrentParagraph` instead of the BookmarkStart
            // but earlier versions of Aspose seem to miss entities to non-textual Runs when
            // starting from a CurrentParagraph, even though it seems to be doing the same thing.

            _layoutEnumerator.Current = start!;

            var found = _layoutEnumerator.TryMoveForwardTo(run);

            var (rect, page) = (_layoutEnumerator.Rectangle, _layoutEnumerator.PageIndex);
            if (!found) return new(rect, page);

            // 2. expand the rect to embrace trailing marker bookmark if necessary
            var end = GetFollowingBookmarkEnd(run);

            _layoutEnumerator.Current = end!;

            // An end bookmark on another page keeps the span rectangle; on the same page a lower
            // end stretches the bottom, e.g. span 100–112 with end bottom 126 gives 100–126.
            if (_layoutEnumerator.PageIndex != page) return new(rect, page);

            var (endRect, _) = (_layoutEnumerator.Rectangle, _layoutEnumerator.PageIndex);

            // NOTE: this slightly inflates the returned rect but having it consistent with the paragraph
            // bbox that's otherwise calculated is much more important.
            var bbox = endRect.Bottom > rect.Bottom
                ? RectangleF.FromLTRB(rect.Left, rect.Top, rect.Right, endRect.Bottom)
                : rect;

            return new(bbox, page);
        }

        private object GetPrecedingBookmarkStart(Run run)
        {
            // The cast holds only for runs bookmarked in the constructor, whose BookmarkStart sits
            // directly before them.
            var precedingBookmarkStart = (BookmarkStart) run.PreviousSibling;

            return _layoutCollector.GetEntity(precedingBookmarkStart).AssertNotNull();
        }

        private object GetFollowingBookmarkEnd(Run run)
        {
            var followingBookmarkEnd = (BookmarkEnd) run.NextSibling;

            return _layoutCollector.GetEntity(followingBookmarkEnd).AssertNotNull();
        }

        private Region GetParagraphMarkerBBox(Paragraph paragraph)
        {
            var entity = _layoutCollector.GetEntity(paragraph);

            // A paragraph with no layout entity of its own falls back to the bookmark added at its
            // end.
            if (entity == null) return GetParagraphMarkerBBoxFromBookmark(paragraph);

            _layoutEnumerator.Current = entity;

            return new(_layoutEnumerator.Rectangle, _layoutEnumerator.PageIndex);
        }

        private Region GetParagraphMarkerBBoxFromBookmark(Paragraph paragraph)
        {
            // NOTE: we're piggybacking on the bookmark that we inserted at the end of the paragraph to
            // get at the paragraph marker region.

            var bookmarkEnd = (BookmarkEnd) paragraph.LastChild;

            var entity = _layoutCollector.GetEntity(bookmarkEnd).AssertNotNull();

            _layoutEnumerator.Current = entity;

            return new(_layoutEnumerator.Rectangle, _layoutEnumerator.PageIndex);
        }

        public record Region(RectangleF BBox, int PageIndex);
    }
}
