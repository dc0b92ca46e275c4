/*
 * Compares a left document against a copy of the right one in which a selection has been located.
 * The copy is aligned with the selection document, and sentinels are inserted at the start and end
 * paragraphs found. Both bodies are then compared and moves detected, and the annotator puts the
 * comparison result in place of the copy's selection content. The copy is what gets returned.
 */
using Lornetec.Html.Compare.Comparison;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Html.Compare.Selection;
using Lornetec.Html.Compare.Utils;

namespace Lornetec.Html.Compare
{
    /// <summary>
    /// Compare HtmlDocuments, while comparing a single paragraph with a selection.
    /// </summary>
    internal static class HtmlSelectionComparer
    {
        public static HtmlDocument CompareSelection(HtmlDocument leftDocument, HtmlDocument rightDocument, HtmlDocument selectionDocument,
            SelectionAnnotator annotator, UniqueCharacterManager characterManager, HtmlCompareOptions? options = null)
        {
            characterManager.AddInUseCharacters(["\n"]);
            // Only the clone is aligned, annotated and returned, so the caller's right document is
            // not handed to these steps.
            var annotatedRightDocument = (HtmlDocument)rightDocument.Clone();
            var selectionAlignmentResult = HtmlSelectionAligner.Align(annotatedRightDocument, selectionDocument);
            // The paragraphs come from aligning the clone. The sentinels are inserted before
            // Compare, so they are part of the right body that gets compared.
            annotator.InsertSentinels(selectionAlignmentResult.StartParagraph, selectionAlignmentResult.EndParagraph);
            var htmlComparerCore = new HtmlComparerCore(characterManager, options);
            var selectedContent = htmlComparerCore.Compare(leftDocument.Body, annotatedRightDocument.Body);
            htmlComparerCore.DetectMoves(selectedContent);
            var resultDocument = new HtmlDocument(selectedContent);
            // This runs after move detection, so the annotator receives the finished result
            // document.
            annotator.ReplaceSelectionContent(annotatedRightDocument, resultDocument);
            return annotatedRightDocument;
        }
    }
}
