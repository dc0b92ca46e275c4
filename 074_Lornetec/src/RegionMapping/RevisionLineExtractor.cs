using Lornetec.Utilities.NetStandard.Chars;
using Aspose.Words;
using Aspose.Words.Layout;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Drawing;
using Lornetec.Utilities.NetStandard.Extensions;
using DocumentExtensions;
using LayoutExtensions;

namespace RegionMapping
{
  internal sealed class RevisionLineExtractor
  {
    private readonly Document document;
    private readonly DocumentBuilder documentBuilder;
    private readonly LayoutCollector collector;
    private readonly LayoutEnumerator enumerator;
    private readonly HashSet<string> bookmarknames;

    /// <param name="document">This class expects the passed Aspose.Words Document object to have
    /// had its numbering and date revision marked runs flattened.</param>
    public RevisionLineExtractor(Document document)
    {
      this.document = document;
      documentBuilder = new DocumentBuilder(document);
      // Every bookmark is inserted before the layout is built on the next line, so the collector
      // and enumerator see them. ToHashSet also forces the lazy paragraph sequence to run here.
      bookmarknames = Enumerable.Concat(RevisionBookmarkNames(), ParagraphBookmarkNames()).ToHashSet();
      // The collector and enumerator are created only after this call, so they reflect the
      // document with the bookmarks in it.
      document.UpdatePageLayout();
      collector = new LayoutCollector(document);
      enumerator = new LayoutEnumerator(document);
    }

    /// <summary>
    /// Represents the rectangle in which a node is drawn and the page index on which it's drawn.
    /// </summary>
    public sealed record LayoutRegion(RectangleF BBox, int PageIndex)
    {
      public RectangleF BBox { get; private set; } = BBox;

      public RectangleF GetBounds() => BBox;

      public void SetBounds(RectangleF bounds) => BBox = bounds;

      public int GetPageIndex() => PageIndex;

      /// <inheritdoc />
      public override string ToString()
      {
        StringBuilder sb = new StringBuilder();
        sb.Append("Region")
          .Append(" { ");

        // PrintMembers returns true when it wrote members, giving "Region { BBox = ..., PageIndex
        // = ... }" with a space before the closing brace.
        if (PrintMembers(sb))
          sb.Append(' ');

        sb.Append('}');
        return sb.ToString();
      }
    }

    /// <summary>
    /// Returns the <see cref="LayoutRegion"/> for the node, throwing an exception if the 
    /// node is not a <see cref="Paragraph"/> or <see cref="Run"/>.
    /// </summary>
    public LayoutRegion GetRegion(Node node)
    {
      // Bounds come from bookmarks placed beside the node, so call this before
      // RemoveRevisionBookmarks.
      return node switch
      {
        Run run => GetRunBounds(run),
        Paragraph para => GetParaBounds(para),
        _ => throw new ArgumentOutOfRangeException(nameof(node))
      };
    }

    /// <summary>
    /// Removes the bookmarks which were inserted in the document to track the tracked changes
    /// and the paragraph ends. For a given run with a tracked change, a bookmark was created:
    ///
    /// For insertions: The bookmark begins immediately before the insertion and ends immediately after it.
    /// For deletions: The bookmark begins immediately before the deleted run and ends immediately after the 
    ///     paragraph which contained the deleted run.
    /// </summary>
    public void RemoveRevisionBookmarks()
    {
      // Only bookmarks whose names this instance generated are removed. Bookmarks already in the
      // document stay.
      foreach (BookmarkStart bookmarkStart in document.GetChildNodes(NodeType.BookmarkStart, true)
                                                      .Cast<BookmarkStart>()
                                                      .Where(b => b.Name.IsAnyOf(bookmarknames)))
      {
        bookmarkStart.Remove();
      }

      foreach (BookmarkEnd bookmarkEnd in document.GetChildNodes(NodeType.BookmarkEnd, true)
                                                  .Cast<BookmarkEnd>()
                                                  .Where(b => b.Name.IsAnyOf(bookmarknames)))
      {
        bookmarkEnd.Remove();
      }
    }

    private IEnumerable<string> RevisionBookmarkNames()
    {
      // Style definition changes have no run to mark, and revisions whose parent is not a Run are
      // skipped.
      var revisions = document.Revisions.Where(rev => rev.RevisionType is not RevisionType.StyleDefinitionChange)
                              .Select(rev => rev.ParentNode)
                              .OfType<Run>()
                              .Select(run =>
                              {
                                // Runs inside OfficeMath get no bookmark. The null is filtered out
                                // below.
                                if (run.HasAncestorOfType(NodeType.OfficeMath))
                                  return null;

                                // The random suffix keeps generated names apart from each other
                                // and from existing bookmarks.
                                string bookmarkName = "revision_" + RandomUtils.RandomAscii(10);

                                documentBuilder.MoveTo(run);
                                documentBuilder.StartBookmark(bookmarkName);
                                // When the run is the last child, the bookmark end goes to the
                                // parent node instead.
                                documentBuilder.MoveTo(run.NextSibling ?? run.ParentNode);
                                documentBuilder.EndBookmark(bookmarkName);

                                return bookmarkName;
                              })
                              .WhereNotNull()
                              .ToArray();

      return revisions;
    }

    private IEnumerable<string> ParagraphBookmarkNames()
    {
      return document.GetChildNodes(NodeType.Paragraph, true)
                     .Cast<Paragraph>()
                     .Select(p =>
                     {
                       string bookmarkName = "paragraphEnd_" + RandomUtils.RandomAscii(10);

                       // The empty bookmark's end is later read as the paragraph's last child in
                       // GetParagraphMarkerBBoxFromBookmark.
                       documentBuilder.MoveTo(p);
                       documentBuilder.StartBookmark(bookmarkName);
                       documentBuilder.EndBookmark(bookmarkName);

                       return bookmarkName;
                     });
    }

    private LayoutRegion GetRunBounds(Run run)
    {
      // The search starts at the bookmark start and moves forward to the first span whose text
      // begins the run's text.
      enumerator.Current = GetPrecedingBookmarkStart(run);

      bool foundText = enumerator.FindMatchingBookmarkForward(run);
      var textBounds = enumerator.Rectangle;
      int pageIndex = enumerator.PageIndex;

      // If no span matched, the bounds and page are whatever entity the bounded search stopped on.
      if (!foundText)
        return new(textBounds, pageIndex);

      enumerator.Current = GetFollowingBookmarkEnd(run);

      // If the bookmark end is on another page, only the first span's rectangle on the start page
      // is used.
      if (enumerator.PageIndex != pageIndex)
        return new(textBounds, pageIndex);

      var bookmarkEndRectangle = enumerator.Rectangle;
      // The bottom is extended to the bookmark end so a run that wraps covers every line it spans.
      // For example, a text top of 100 and bottom of 112 with the end's bottom at 136 gives 100 to
      // 136.
      RectangleF bounds = bookmarkEndRectangle.Bottom > textBounds.Bottom
        ? RectangleF.FromLTRB(textBounds.Left, textBounds.Top, textBounds.Right, bookmarkEndRectangle.Bottom)
        : textBounds;

      return new(bounds, pageIndex);
    }

    private object GetPrecedingBookmarkStart(Run run)
    {
      // The cast relies on the bookmark start sitting directly before the run.
      var bookmarkStart = (BookmarkStart)run.PreviousSibling;
      return collector.GetEntity(bookmarkStart).AssertNotNull();
    }

    private object GetFollowingBookmarkEnd(Run run)
    {
      // The cast relies on the bookmark end sitting directly after the run.
      var bookmarkEnd = (BookmarkEnd)run.NextSibling;
      return collector.GetEntity(bookmarkEnd).AssertNotNull();
    }

    private LayoutRegion GetParaBounds(Paragraph paragraph)
    {
      // GetEntity can return null for a paragraph, so the paragraph-end bookmark is used instead.
      object entity = collector.GetEntity(paragraph);
      if (entity is null)
        return GetParagraphMarkerBBoxFromBookmark(paragraph);

      enumerator.Current = entity;
      return new(enumerator.Rectangle, enumerator.PageIndex);
    }

    private LayoutRegion GetParagraphMarkerBBoxFromBookmark(Paragraph paragraph)
    {
      // In cases where the entity for a paragraph is null, we instead use the bookmark which was placed at the end of
      // that paragraph. This will give us the bounds of the text up to and including the end of the paragraph (ignoring
      // the height of the paragraph mark, which we can't access).

      var bookmark = (BookmarkEnd)paragraph.LastChild;
      var entity = collector.GetEntity(bookmark).AssertNotNull();

      enumerator.Current = entity;
      return new(enumerator.Rectangle, enumerator.PageIndex);
    }
  }
}
