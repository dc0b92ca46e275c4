/*
 * Diffs the body text and the page-specific text of two extraction results separately, using a
 * move-aware or a basic suffix-automaton diff as the context's configuration selects. Both
 * operation lists are joined body first, the same order used to join each side's body and
 * page-specific elements. The joined operations are returned alongside those element arrays.
 * Progress is tracked after each step, and cancellation is checked after each diff.
 */
using System.Linq;
using Lornetec.CDiff;
using Lornetec.Collections;
using Lornetec.PDF.Common;
using Lornetec.PDF.Common.Logging;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare
{
    public class TextElementsAligner
    {
        private readonly ComparisonStepsTracker _comparisonTracker;
        private readonly ComparisonAlgoConfig _comparisonAlgoConfig;
        /// <summary>
        /// Supplies the EnableMoves switch, cancellation checks and event reporting.
        /// </summary>
        private readonly ComparisonContext _currentComparisonContext;

        public TextElementsAligner(ComparisonStepsTracker comparisonTracker, ComparisonAlgoConfig comparisonAlgoConfig, ComparisonContext comparisonContext)
        {
            _comparisonTracker = comparisonTracker;
            _comparisonAlgoConfig = comparisonAlgoConfig;
            _currentComparisonContext = comparisonContext;
        }
        
        public TextAlignmentResult AlignTextElements(TextExtractionResult leftText, TextExtractionResult rightText)
        {
            var bodyOperations = RunDiff(leftText.BodyText, rightText.BodyText);
            _comparisonTracker.Track("DiffBodyText");
            // Checking here lets a cancelled comparison stop before the second diff starts.
            _currentComparisonContext.CheckForCancellation();
            
            var pageSpecificOperations = RunDiff(leftText.PageSpecificText, rightText.PageSpecificText);
            _comparisonTracker.Track("DiffPageSpecificText");
            _currentComparisonContext.CheckForCancellation();

            // Convert the document and page-specific text elements into two consolidated arrays
            var left  = leftText.Document.LabeledBodyTextElements.Concat(leftText.PageSpecificTextElements).ToArray();
            
            var right = rightText.Document.LabeledBodyTextElements.Concat(rightText.PageSpecificTextElements).ToArray();
            var edits = bodyOperations.Concat(pageSpecificOperations).ToArray();
            
            var result = new TextAlignmentResult(left, right, edits);
            _comparisonTracker.Track("OperationsGrouping");
            return result;
        }

        private Operation[] RunDiff(string leftText, string rightText)
        {
            // The switch is read from the context's AlgoConfig, while the threshold comes from the
            // injected ComparisonAlgoConfig, so the two values come from different config objects.
            var enableMoves = _currentComparisonContext.AlgoConfig.EnableMoves;
            var scriptResult = (enableMoves
                ? SuffixAutomaton.DiffWithAdvancedMoves(leftText, rightText, _comparisonAlgoConfig.movesThreshold)
                : SuffixAutomaton.BasicDiff(leftText, rightText)).AssertNotNull();

            // Materialized once so the move check and the returned array use the same single
            // enumeration.
            var scriptResultValues = scriptResult.Values.ToList();
            
            CheckForMoves(enableMoves, scriptResultValues);

            return scriptResultValues.ToArray();
        }

        /// <summary>
        /// Reports at most one event per diff call, and only when moves are enabled and some
        /// operation is a move.
        /// </summary>
        private void CheckForMoves(bool enableMoves, System.Collections.Generic.List<Operation> scriptResultValues)
        {
            if (enableMoves)
            {
                if (scriptResultValues.Any(op => op.Op == Op.Move))
                {
                    _currentComparisonContext.ReportEvent("DiffContainsMoves_WITH_EDITS_v3");
                }
            }
        }
    }
}
