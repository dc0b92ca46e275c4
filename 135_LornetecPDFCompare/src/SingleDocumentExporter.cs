/*
 * Annotates a copy of the right-hand PDF with comparison results and returns the saved bytes.
 * Changes with a right region are grouped by right page and drawn as thin underline rectangles,
 * while changes with a deletion mark are grouped by the mark's page and drawn as small triangles.
 * Only pages that appear in either group are loaded, annotated and flushed, and cancellation is
 * checked before each page. A move-linked change without inner edits gets move colors and a
 * page-to-page note built from the move map keyed by move id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Lornetec.PDF.Common;
using Lornetec.PDF.Compare.Changes;
using Lornetec.PDF.Compare.Highlights;
using Lornetec.PDF.Common.Exports;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;


namespace Lornetec.PDF.Compare
{
    public class SingleDocumentExporter
    {
        public byte[] Generate(ChangeSet changeSet, byte[] rightDocumentData, Colors customColors, CancellationToken? cancellationToken = null)
        {
            // Keeps only delete, insert or replace changes that have a right region, grouped by
            // right page so each page's changes come from a single dictionary lookup.
            var rightChanges = changeSet.Changes
                    .Where(ch => ch.IsDelete || ch.IsInsert || ch.IsReplace)
                    .Where(ch => ch.RightRegion != null)
                    .GroupBy(ch => ch.RightRegion.PageIndex)
                    .ToDictionary(g => g.Key, g => g);

            // This grouping is independent of the filter above, so one change can appear in both
            // dictionaries and get both an underline and a triangle.
            var leftChanges = changeSet.Changes
                .Where(ch => ch.DeletionMark != null)
                .GroupBy(ch => ch.DeletionMark.PageIndex)
                .ToDictionary(g => g.Key, g => g);

            // The union of both key sets means each page is opened once, even when it gets both
            // kinds of annotation.
            var pageIndexes = new HashSet<int>(rightChanges.Keys.Concat(leftChanges.Keys));
            
            var colorsProvider = new PdfExportColorsProvider(customColors);
            // A null Moves collection gives an empty map, and duplicate MoveIds would make
            // ToDictionary throw.
            var moves = changeSet.Moves?.ToDictionary(m => m.MoveId, m => m) ?? new Dictionary<int, SerializedMove>();

            using (var document = PDFiumDocument.Load(rightDocumentData))
            {
                foreach (var pageIndex in pageIndexes)
                {
                    // Cancellation is only checked between pages, and the using block disposes the
                    // document when the exception leaves it.
                    cancellationToken?.ThrowIfCancellationRequested();
                    
                    using (var page = document.Pages[pageIndex])
                    {
                        // Both passes run on the same page object before Flush, and each returns
                        // at once when its dictionary has no entry for this page.
                        AddDelInsAnnotation(rightChanges, page, colorsProvider, moves);
                        AddMarkAnnotation(leftChanges, page, colorsProvider, moves);
                
                        page.Flush();
                    }
                }

                return document.Save();
            }
        }

        /// <summary>
        /// Draws a triangle at each deletion mark on this page. A move-linked change without inner
        /// edits is labeled with its move text, and any other change is labeled with its left text,
        /// e.g. "DELETED: [old words]".
        /// </summary>
        private static void AddMarkAnnotation(Dictionary<int, IGrouping<int, Change>> changes, PDFiumDocument.Page page, PdfExportColorsProvider colorsProvider, Dictionary<int, SerializedMove> moves)
        {
            if (!changes.TryGetValue(page.PageIndex, out var pageChanges)) 
                return;

            foreach (var c in pageChanges)
            {
                var deletionMark = c.DeletionMark;
                var type = c.IsMoveLinkedDelIns && !MovesUtils.CheckIfMoveHasInnerEdits(c, moves)
                    ? MoveCapableEditType.Move
                    : MoveCapableEditType.Delete;
                var text = type == MoveCapableEditType.Delete ? $"DELETED: [{c.LeftText}]" : CreateMoveMarkText(c, moves);
                var color = colorsProvider.ResolveAnnotationsColor(type);
                
                page.AnnotateTriangle(new Point(deletionMark.Point[0], deletionMark.Point[1]), 6, 0, color, text);
            }
        }

        /// <summary>
        /// Underlines every rectangle of each change's right region. Move targets without inner
        /// edits use the move-target color. Every other change, including deletes and replaces,
        /// uses the insert color and gets no text.
        /// </summary>
        private void AddDelInsAnnotation(Dictionary<int, IGrouping<int, Change>> changes, PDFiumDocument.Page page, PdfExportColorsProvider colorsProvider, Dictionary<int, SerializedMove> moves)
        {
            if (!changes.TryGetValue(page.PageIndex, out var pageChanges)) 
                return;
            
            foreach (var c in pageChanges)
            {
                // Each rectangle shrinks to a strip one unit tall ending at its bottom edge, e.g.
                // Bottom 100 gives 99 to 100, so the mark reads as an underline instead of
                // covering the text.
                var rectangles = c.RightRegion.Rectangles.Select(r => new RectangleInformation(r.Left, r.Bottom - 1, r.Right, r.Bottom)); // only one line from the bottom

                var type = c.IsMoveLinkedDelIns && !MovesUtils.CheckIfMoveHasInnerEdits(c, moves) 
                    ? MoveCapableEditType.MoveTarget 
                    : MoveCapableEditType.Insert;
                var color = colorsProvider.ResolveAnnotationsColor(type);

                var addedText = false;
                foreach (var r in rectangles)
                {
                    var rectangle = new Rectangle(r.Left, r.Right, r.Top, r.Bottom);
                    // The move note goes only on the first rectangle: a move spanning three lines
                    // gets text on line one and null on the other two.
                    var text = addedText || type != MoveCapableEditType.MoveTarget ? null : CreateMoveMarkText(c, moves);
                    
                    if (text != null) addedText = true;
                    
                    page.AnnotateRectangle(rectangle, color, text);
                }
            }
        }
        /// <summary>
        /// Looks up the main move for the change's MoveId and reports 1-based pages of its first
        /// left and first right regions, e.g. indices 0 and 2 give "Moved from page 1 to page 3".
        /// It throws if that id is absent from the map.
        /// </summary>
        private static string CreateMoveMarkText(Change c, Dictionary<int, SerializedMove> moves)
        {
            var move = moves[new MoveId(c.MoveId).MainMoveId];

            var fromPage = move.LeftRegions[0].PageIndex + 1;
            var toPage = move.RightRegions[0].PageIndex + 1;

            return $"Moved from page {fromPage} to page {toPage}: [{move.LeftText}]";
        }
    }
}
