using System.Collections.Generic;
using System.Linq;
using Lornetec.CDiff;
using Lornetec.Html.Compare.Comparison.RunContent;
using Lornetec.Html.Compare.Utils;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.Paragraphs
{
    /// <summary>
    /// Diffs a group of paragraphs as one text, each paragraph opened by a paragraph marker, and
    /// hands back every right paragraph with the diff atoms of its own text, so the left paragraph
    /// it is closest to can be read from the atoms' left sides.
    /// </summary>
    internal static class Comparer
    {
        /// <summary>
        /// One entry per right paragraph, in order. Marker atoms are left out of the atoms, except
        /// that a paragraph with no atom matched or deleted on the left starts with its own marker
        /// and no left side: it has no counterpart.
        /// </summary>
        public static IEnumerable<(IReadOnlyList<DiffAtom> DiffAtoms, HtmlParagraph Item)> EnumerateCloseTextElements(
            IReadOnlyList<HtmlParagraph> left,
            IReadOnlyList<HtmlParagraph> right)
        {
            var characterManager = UniqueCharacterManager.FromCharactersInUse(
                left.Concat(right).Select(paragraph => paragraph.GetInnerText()).ToArray());
            characterManager.AddInUseCharacters(["\n"]);
            var atomConverter = new AtomConverter(characterManager);

            var leftAtoms = WithParagraphMarkers(left, atomConverter).ToArray();
            var rightAtoms = WithParagraphMarkers(right, atomConverter).ToArray();

            var operations = SuffixAutomaton.BasicDiffExtended(
                leftAtoms.ToComparisonString(),
                rightAtoms.ToComparisonString(),
                null,
                characterManager.GetAllSpecialCharacters());
            var diffAtoms = new OperationToDiffAtomConverter(operations, leftAtoms, rightAtoms).ToDifferenceAtoms();

            var paragraphIndex = -1;
            DiffAtom marker = null;
            var atoms = new List<DiffAtom>();
            foreach (var diffAtom in diffAtoms)
            {
                if (diffAtom.Right is PgMarkerAtom)
                {
                    if (paragraphIndex >= 0)
                    {
                        yield return (Group(marker, atoms), right[paragraphIndex]);
                    }

                    paragraphIndex++;
                    marker = diffAtom;
                    atoms = new List<DiffAtom>();
                    continue;
                }

                // Left paragraph markers carry no element, and atoms before the first right
                // marker belong to no right paragraph.
                if (diffAtom.Left is PgMarkerAtom || paragraphIndex < 0)
                {
                    continue;
                }

                atoms.Add(diffAtom);
            }

            if (paragraphIndex >= 0)
            {
                yield return (Group(marker, atoms), right[paragraphIndex]);
            }
        }

        private static IReadOnlyList<DiffAtom> Group(DiffAtom marker, List<DiffAtom> atoms)
        {
            if (atoms.Any(atom => atom.Left != null))
            {
                return atoms;
            }

            return new[] { new DiffAtom(null, marker.Right) }.Concat(atoms).ToList();
        }

        private static IEnumerable<IAtom> WithParagraphMarkers(IEnumerable<HtmlParagraph> paragraphs, AtomConverter atomConverter) =>
            paragraphs.SelectMany(paragraph => new IAtom[] { new PgMarkerAtom() }.Concat(atomConverter.ToAtoms(paragraph)));
    }
}
