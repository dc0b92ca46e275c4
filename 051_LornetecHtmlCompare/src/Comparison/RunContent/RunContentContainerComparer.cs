/*
 * Compares two containers by turning each into atoms, encoding those atoms as comparison strings,
 * diffing the strings and rebuilding one merged container from the result. Compare turns both
 * sides into atoms with AtomConverter, diffs their strings with SuffixAutomaton.BasicDiffExtended,
 * maps the diff operations back to DiffAtoms and has a new RunContentBuilder fill a childless
 * clone of the right container. The converter and each builder get the same character manager and
 * options.
 */
using Lornetec.BipartiteMatching;
using Lornetec.CDiff;
using Lornetec.Html.Compare.Utils;
using Lornetec.Utilities.NetStandard.Diagnostics;
using System;
using System.Linq;
using Lornetec.Html.Model.Elements;
namespace Lornetec.Html.Compare.Comparison.RunContent
{
    /// <summary>
    /// Takes care comparing <see cref="IRunContent"/> items and <see cref="IRunContent"/>
    /// items nested within other <see cref="HtmlContainer"/> items.
    /// </summary>
    internal class RunContentContainerComparer
    {
        private readonly UniqueCharacterManager _characterManager;
        private readonly AtomConverter _atomConverter;
        private readonly HtmlCompareOptions _options;

        public RunContentContainerComparer(UniqueCharacterManager characterManager, HtmlCompareOptions options = null)
        {
            _characterManager = characterManager;
            _options = options;
            _atomConverter = new AtomConverter(characterManager, options);
        }

        public HtmlContainer Compare(HtmlContainer left, HtmlContainer right)
        {
            Assert.That(left is IBlockContent or IRunContent, "left is IBlockContent or IRunContent");
            Assert.That(right is IBlockContent or IRunContent, "right is IBlockContent or IRunContent");

            var leftAtoms = _atomConverter
                .ToAtoms(left)
                .ToArray();

            var leftText = leftAtoms.ToComparisonString();

            var rightAtoms = _atomConverter
                .ToAtoms(right)
                .ToArray();

            var rightText = rightAtoms.ToComparisonString();

            // Prevent empty HTML output
            // -> containers without RunContent
            //       e.g. empty and insertion would ruin empty QF's
            if (leftAtoms.Length == 0 && rightAtoms.Length == 0)
            {
                // With no atoms on either side, a childless clone of the right container is
                // returned, so the result keeps the right side's type and attributes but has no
                // content.
                return right.CloneWithoutChildren();
            }

            var specialChars = _characterManager.GetAllSpecialCharacters();
            var operations = SuffixAutomaton.BasicDiffExtended(leftText, rightText, null, specialChars);

            var converter = new OperationToDiffAtomConverter(operations, leftAtoms, rightAtoms);
            var diffAtoms = converter.ToDifferenceAtoms().ToList();

            var cloneRight = right.CloneWithoutChildren();
            // A new builder is made for each call because RunContentBuilder keeps pending text in
            // its TextElementBuilder between atoms.
            var builder = new RunContentBuilder(_characterManager, _options);
            return builder.Build(diffAtoms, cloneRight);
        }
    }
}
