/*
 * Loads a Word document, draws a vertical line shape beside each supported tracked revision, and
 * saves the result. InsertRevisionLines filters the document's revisions, turns each revision's
 * parent node into a RevisionLineInfo carrying its layout region from the extractor, merges
 * overlapping regions page by page, then builds one shape per merged entry and inserts it at that
 * entry's node through the shared builder. Nodes in headers, footers or structured document tags
 * get no region and receive a default-sized shape instead. SaveDocument is meant to follow
 * InsertRevisionLines, since it has the extractor remove its revision bookmarks before writing the
 * file.
 */
using Aspose.Words;
using Aspose.Words.Drawing;
using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Utilities.NetStandard.Files;
using CompatibilityModeReading;
using DocumentExtensions;
using JetBrains.Annotations;
using RegionMapping;
using ShapeDrawing;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Diagnostics = Lornetec.Utilities.NetStandard.Diagnostics;

namespace RevisionLines
{
   internal sealed class RevisionLineDrawer2
   {
      private readonly Document _document;
      private readonly RevisionLineExtractor _regionExtractor;
      private readonly DocumentBuilder _builder;
      private readonly RedlineRevisedLineStyle _style;
      private readonly RevisionShapeFactory _lineShapeFactory;
      private readonly RevisionShapeFactory _paragraphShapeFactory;
      /// <summary>
      /// A revision with any ancestor of one of these types is rejected by IsRevisionSupported.
      /// </summary>
      private static readonly NodeType[] ExcludedAncestorTypes = new NodeType[2]
      {
         NodeType.Shape,
         NodeType.OfficeMath
      };

      public RevisionLineDrawer2([NotNull] FilePath path, RedlineRevisedLineStyle style)
      {
         _document = new Document((string)path);
         _regionExtractor = new(_document);
         _builder = new DocumentBuilder(_document);

         //Note that Legal markups are only used for facility reasons. The actual revised lines will never show this kind of line.
         //(WordMarkupRevisedLineMark has no Legal member here: None, Left and Right only.)
         _style = style;
         // Both factories get the same compatibility mode and differ only in vertical anchor: Line
         // for runs, Paragraph for paragraphs.
         int word = CompatibilityModeReader.ReadCompatibilityMode(path);
         _lineShapeFactory = new(_document, style, RelativeVerticalPosition.Line, word);
         _paragraphShapeFactory = new(_document, style, RelativeVerticalPosition.Paragraph, word);
      }

      public void InsertRevisionLines()
      {
         // With mark None nothing is inserted, and SaveDocument still writes the document
         // unchanged apart from bookmark removal.
         if (_style.Mark == WordMarkupRevisedLineMark.None)
            return;

         //if revisions span multiple runs, Aspose creates multiple EditedLineInfo before consolidating them.
         //It's too late to consolidate the EditedLineInfo at this point so we do it manually by aggregating them per page.
         foreach (var info in AggregateRevisionLines(_document.Revisions.Where(IsRevisionSupported).Select(static rev => rev.ParentNode).Select(CreateRevisionLineInfo)))
         {
            Shape shape = CreateShape(info);
            // The builder is moved to the node each time, so the shape lands at that node's
            // position; for a merged entry this is the node of the topmost revision.
            _builder.MoveTo(info.Node);
            _builder.InsertNode(shape);
         }
      }

      public void SaveDocument(FilePath path)
      {
         // Runs before Save so the removal of the extractor's revision bookmarks is reflected in
         // the written file.
         _regionExtractor.RemoveRevisionBookmarks();
         _document.Save((string)path);
      }

      private static bool IsRevisionSupported(Revision revision)
      {
         if (revision.RevisionType == RevisionType.StyleDefinitionChange)
            return false;

         //Drawings and OfficeMath nodes need to have their Region computed differently.
         if (revision.ParentNode is not (Run or Paragraph))
            return false;

         // Collects the node types of every ancestor, so a revision nested at any depth inside a
         // shape or equation is skipped.
         if (revision.EnumerateParents().Select(static (Node a) => a.NodeType).ToHashSet().Intersect(ExcludedAncestorTypes).Any())
            return false;

         // Only header/footer revisions inside table cells are dropped; other header/footer
         // revisions pass and later get the default shape.
         if (revision.ParentNode.HasAncestorOfType(NodeType.HeaderFooter)
             && revision.ParentNode.HasAncestorOfType(NodeType.Cell))
            return false;

         // All is true on an empty paragraph too, so an empty paragraph is skipped like one
         // holding only bookmark starts and ends.
         if ((revision.ParentNode is Paragraph par && par.All(static node => node.NodeType.IsAnyOf(NodeType.BookmarkStart, NodeType.BookmarkEnd)))
             || revision.Group is { Text: "\r" })
            return false;

         if (IsIgnoredFormatChange(revision))
            return false;

         return true;
      }

      /// <summary>
      /// Format changes are kept only when their group text mentions "numbering"; a format change
      /// without a group is always ignored.
      /// </summary>
      private static bool IsIgnoredFormatChange(Revision revision) =>
         revision.RevisionType == RevisionType.FormatChange
         && (revision.Group is null || !revision.Group.Text.Contains("numbering"));

      private RevisionLineInfo CreateRevisionLineInfo(Node node)
      {
         // A null region sends the entry into the null-page group, which is not merged and is
         // drawn with CreateDefaultShape.
         if (node.IsDescendantOfAny(NodeType.HeaderFooter, NodeType.StructuredDocumentTag))
            return new(node, null);

         RevisionLineExtractor.LayoutRegion region = _regionExtractor.GetRegion(node);
         return new(node, region);
      }

      private Shape CreateShape(RevisionLineInfo info)
      {
         // GetShapeFactory would throw for other node types, but IsRevisionSupported only admits
         // Run and Paragraph parents.
         RevisionShapeFactory factory = GetShapeFactory(info.Node);
         // Nodes inside cells are positioned from the full region bounds; all other nodes use only
         // the region height and sit in the page margin.
         if (info.Region is not null)
            return info.Node.HasAncestorOfType(NodeType.Cell)
               ? factory.CreateShapeAtRegion(info.Region.GetBounds())
               : factory.CreateShapeForBounds(info.Region.GetBounds());

         Diagnostics::Assert.That(info.Node.IsDescendantOfAny(NodeType.HeaderFooter, NodeType.StructuredDocumentTag), "info.Node.IsDescendantOfAny(NodeType.HeaderFooter, NodeType.StructuredDocumentTag)");
         return factory.CreateDefaultShape();
      }

      [MustUseReturnValue]
      private RevisionShapeFactory GetShapeFactory(Node node) =>
         node switch
         {
            Run => _lineShapeFactory,
            Paragraph => _paragraphShapeFactory,
            _ => throw new ArgumentOutOfRangeException(nameof(node))
         };
      
      /// <summary>
      /// Entries without a region share the null key and pass through one by one; every page index
      /// is merged separately.
      /// </summary>
      private static IEnumerable<RevisionLineInfo> AggregateRevisionLines(IEnumerable<RevisionLineInfo> infos) =>
         infos.GroupBy(static info => info.Region?.GetPageIndex()).SelectMany(g => g.Key is null ? g.ToList() : AggregatePerPage(g));

      private static List<RevisionLineInfo> AggregatePerPage(IEnumerable<RevisionLineInfo> revisionLineInfos)
      {
         // Sorting by top lets a single pass merge each entry into the running one while they
         // overlap.
         var revisionLines = revisionLineInfos.OrderBy(static a => a.Region.AssertNotNull().GetBounds().Top).ToList();

         var result = new List<RevisionLineInfo>();
         if (!revisionLines.Any())
            return result;

         var current = revisionLines[0];
         foreach (var rev in revisionLines.Skip(1))
         {
            float currentBottom = current.Region!.GetBounds().Bottom;
            float nextTop = rev.Region!.GetBounds().Top;

            // Strict comparison means touching regions merge. Example: current 100 to 120 and next
            // top 118, bottom 140 gives 100 to 140; a following top of 141 starts a new entry.
            if (currentBottom < nextTop)
            {
               result.Add(current);
               current = rev;
            }
            else
            {
               // The merged entry keeps the first entry's node, left, width and top; only the
               // bottom grows.
               current = current.WithRegionBottom(Math.Max(currentBottom, rev.Region.GetBounds().Bottom));
            }
         }

         result.Add(current);
         return result;
      }

      private sealed record RevisionLineInfo(Node Node, RevisionLineExtractor.LayoutRegion? Region)
      {
         public RevisionLineInfo WithRegionBottom(float bottom)
         {
            //we keep the same left, width and top, only the bottom changes
            var region = Region.AssertNotNull();
            var rect = region.GetBounds();
            var newRect = RectangleF.FromLTRB(rect.Left, rect.Top, rect.Right, bottom);
            // The new bounds go onto a clone, so the region held by the existing record is not
            // modified.
            var region2 = region.Clone();
            region2.SetBounds(newRect);

            return this with { Region = region2 };
         }
      }
   }
}
