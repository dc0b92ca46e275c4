/*
 * Bundles one diff operation with the left and right text elements it covers, held as read-only
 * collections, plus an optional move id.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Lornetec.Collections;
using Lornetec.PDF.PDFiumTextExtraction;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.Compare
{
    public class OperationWithTextElements
    {
        public readonly Op Op;
        public readonly ReadOnlyCollection<LabeledTextElement> LeftTextElements;
        public readonly ReadOnlyCollection<LabeledTextElement> RightTextElements;
        public readonly int MoveId;

        /// <summary>
        /// The element sequences are turned into read-only collections when the object is built.
        /// MoveId is -1 when the caller passes none.
        /// </summary>
        public OperationWithTextElements(Op op, IEnumerable<LabeledTextElement> leftTextElements, IEnumerable<LabeledTextElement> rightTextElements, int moveId = -1)
        {
            Op = op;
            LeftTextElements = leftTextElements.ToReadOnlyCollection();
            RightTextElements = rightTextElements.ToReadOnlyCollection();
            MoveId = moveId;
        }
    }
}
