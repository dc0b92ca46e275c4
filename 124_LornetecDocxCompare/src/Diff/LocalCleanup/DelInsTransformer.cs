using Lornetec.Collections;
using IReadOnlyCharSet = Lornetec.Collections.IReadOnlyCharSet;
using Lornetec.Compare.Common;
using Lornetec.Compare.Common.LocalCleanup;
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Diff.LocalCleanup
{
    internal static class DelInsTransformer
    {
        public static IEnumerable<Operation> TransformDelIns(
            IEnumerable<Operation> operations,
            string leftText,
            string rightText,
            Atom.Atom[] leftAtoms,
            Atom.Atom[] rightAtoms,
            ComparisonState state, CharacterOptions characterOptions, IReadOnlyCharSet? immovableChars)
        {
            // Paragraph invalidation can leave operations out of order, which the sort below
            // repairs.
            operations = new ParagraphInvalidator(leftAtoms, rightAtoms, state)
                .InvalidateParagraphs(operations)
                .Values.ToArray();

            // After dropping empty paragraphs and block Insert/Delete checks
            // we are only left with otherblocks (without paragraph delims)
            // Strip out these delimiters and draw links where case found
            OtherBlockContentHandler otherBlockContentHandler = new OtherBlockContentHandler(state);
            // Other-block delimiters are taken out before sorting and paragraph mark shifting, and
            // put back afterwards, so those steps see no block delimiters.
            operations = otherBlockContentHandler.RemoveOtherBlockContentDelimiters(operations).ToArray();

            // Fix unordered intermediate diffs, caused by the Invalidation of the Paragraphs
            operations = DelInsSorter.Sort(operations, characterOptions);

            // Paragraph marks listed in immovableChars are passed in so the shifter can leave them
            // where they are.
            operations = PgMarkShifter.AdjustPgMarksAfterDeletedOrInsertedParagraphs(
                operations, characterOptions.ParagraphDelimiters, immovableChars).ToArray();

            // Re-insert block elements without the delimiters
            operations = otherBlockContentHandler.ReinsertOtherBlockContentDelimiters(operations).ToList();

            operations = new NumberingAlignmentTransform(state, characterOptions)
                .Align(operations.ToArray())
                .ToArray();

            // Sanity check operation changes
            Assert.That(operations.Select(op => op.LeftText).StringConcat() == leftText,
                "TransformDelIns changed the input string");
            Assert.That(operations.Select(op => op.RightText).StringConcat() == rightText,
                "TransformDelIns changed the input string");

            return operations;
        }
    }
}
