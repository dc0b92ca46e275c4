/*
 * Turns two arrays of document atoms into a list of difference atoms by diffing them as character
 * strings. BasicDiff puts both strings through a chain of reversible transforms: it strips
 * zero-weight characters, encodes runs of empty paragraphs and inflates the text. It then runs
 * SuffixAutomaton.BasicDiffExtended and undoes the transforms on the edit script in reverse order,
 * before a del/ins pass and conversion back to atoms. InsertAtoms and DeleteAtoms skip the diff
 * and wrap one whole side in a single operation.
 */
using System;
using Lornetec.Docx.Compare.Diff.Atom;
using System.Collections.Generic;
using System.Linq;
using Lornetec.CDiff;
using Lornetec.Compare.Common;
using Lornetec.Collections;
using Lornetec.Docx.Compare.Diff.LocalCleanup;
using Lornetec.Docx.Compare.State;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.Diff
{
    static class AtomDiffer
    {
        /// <summary>
        /// The stripper, adjustment and inflater objects that transform the strings are the same
        /// objects later asked to undo that work on the edit script, so each must stay alive
        /// through the whole method and the undo steps must run in reverse order of the transforms.
        /// </summary>
        public static IReadOnlyList<IDifferenceAtom> BasicDiff(Atom.Atom[] left, Atom.Atom[] right, ComparisonState state)
        {
            // Convert the atoms to strings of characters
            var leftStr = StringOf(left, state.Config.CaseSensitivity);
            var rightStr = StringOf(right, state.Config.CaseSensitivity);

            // Both sides take the same zero-weight set from CodecClassifier (bookmarks, comment
            // references, soft hyphens); separate left and right adjusters strip those characters
            // so they cannot affect matching.
            var leftZeroWeight = CodecClassifier.GetZeroWeightCharacters(state).ToArray();
            var leftStripper = new LeftZeroWeightCharacterAdjuster(leftZeroWeight);
            var leftStr_ = leftStripper.Strip(leftStr);

            var rightZeroWeight = CodecClassifier.GetZeroWeightCharacters(state).ToArray();
            var rightStripper = new RightZeroWeightCharacterAdjuster(rightZeroWeight);
            var rightStr_ = rightStripper.Strip(rightStr);

            var whitespaceAdjustment = new EmptyParagraphAdjustment(state);
            // Empty-paragraph runs are encoded after stripping, so the encoder sees strings
            // already free of zero-weight characters.
            var leftStrInflatedAdjusted = whitespaceAdjustment.EncodeRunsOfEmptyParagraphs(leftStr_);
            var rightStrInflatedAdjusted = whitespaceAdjustment.EncodeRunsOfEmptyParagraphs(rightStr_);

            // One inflater serves both sides; its output is what the suffix automaton compares,
            // and its immovable characters are later handed to DelInsTransformer.
            var inflator = new StringInflater(state);
            leftStrInflatedAdjusted = inflator.Inflate(leftStrInflatedAdjusted);
            rightStrInflatedAdjusted = inflator.Inflate(rightStrInflatedAdjusted);

            var options = CharacterOptionBuilder.FromState(state);

            var editScript = SuffixAutomaton.BasicDiffExtended(
                leftStrInflatedAdjusted,
                rightStrInflatedAdjusted,
                options.Sentinels,
                options.AdditionalWordBoundaries,
                options.LocalCleanupStrategy,
                blockMarkers: options.BlockMarkers
            );
            
            // Alignment is enforced while the script still refers to inflated text, before Deflate
            // maps it back to the stripped, encoded strings.
            inflator.EnsureAlignmentOnInflated(editScript, options);

            editScript = inflator.Deflate(editScript);
            
            // Decoding works on editScript in place; its result is not reassigned.
            whitespaceAdjustment.DecodeRunsOfEmptyParagraphs(editScript);
            
            // Stripped characters go back in two passes, left first and then right, the right pass
            // consuming the left pass's operations.
            var leftOperationsInserted = leftStripper.InsertLeft(editScript.Values).ToArray();
            var rightOperationsInserted = rightStripper.InsertRight(leftOperationsInserted).ToArray();
            editScript = new EditScript(rightOperationsInserted, true);
            
            // leftStr and rightStr are the case-folded strings from before stripping, which is the
            // text the script describes once the stripped characters are back.
            var delInsOperationsInserted = DelInsTransformer.TransformDelIns(editScript.Values, leftStr, rightStr, left, right, state, options, inflator.GetImmovableChars())
                                                            .ToArray();

            return new OperationToDiffAtomConverter(new EditScript(delInsOperationsInserted, false), left, right, state)
                   .ToDifferenceAtoms()
                   .ToList();
        }

        /// <summary>
        /// Computes a set of difference atoms representing text that has been entirely inserted.
        /// </summary>
        /// <param name="right">A sequence of atoms representing the text.</param>
        /// <param name="state">The current comparison state.</param>
        /// <returns>A sequence of difference atoms that indicate text that was inserted.</returns>
        public static IEnumerable<IDifferenceAtom> InsertAtoms(Atom.Atom[] right, ComparisonState state)
        {
            // Case folding is forced off, so the inserted text keeps its original letters whatever
            // the config says; the single operation has no left text, matching the empty left atom
            // array.
            var stringValue = StringOf(right, Config.CaseSensitivity.CaseSensitive);
            var editScript = new EditScript();
            editScript.AppendDelIns(null, stringValue, default(DelInsLabel));
            return new OperationToDiffAtomConverter(editScript, Array.Empty<Atom.Atom>(), right, state)
                   .ToDifferenceAtoms()
                   .ToList();
        }

        /// <summary>
        /// Computes a set of difference atoms representing text that has been entirely deleted.
        /// </summary>
        /// <param name="left">A sequence of atoms representing the text.</param>
        /// <param name="state">The current comparison state.</param>
        /// <returns>A sequence of difference atoms that indicate text that was deleted.</returns>
        public static IEnumerable<IDifferenceAtom> DeleteAtoms(Atom.Atom[] left, ComparisonState state)
        {
            // Mirror of InsertAtoms: one delete operation of the whole case-preserved text, with
            // an empty right atom array.
            var stringValue = StringOf(left, Config.CaseSensitivity.CaseSensitive);
            var editScript = new EditScript();
            editScript.AppendDelIns(stringValue, null, default(DelInsLabel));
            return new OperationToDiffAtomConverter(editScript, left, Array.Empty<Atom.Atom>(), state)
                   .ToDifferenceAtoms()
                   .ToList();
        }

        /// <summary>
        /// Under IgnoreCase only ASCII values are upper-cased: 'a' (97) becomes 'A', while 'é'
        /// (233) passes through unchanged; with any other setting every value is kept as is.
        /// </summary>
        static string StringOf(IEnumerable<Atom.Atom> atoms, Config.CaseSensitivity caseSensitivity) => atoms.Select(atom => caseSensitivity == Config.CaseSensitivity.IgnoreCase && atom.Value < 128
                                                                                                           ? char.ToUpperInvariant(atom.Value)
                                                                                                           : atom.Value)
                                                                                        .StringConcat();
    }
}
