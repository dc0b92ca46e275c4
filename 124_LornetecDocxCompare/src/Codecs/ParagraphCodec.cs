/*
 * Converts a paragraph element into a flat sequence of atoms and back. Encoding emits the atoms of
 * every child element and then one marker character that ends the paragraph. Decoding splits the
 * difference atoms after each marker, turns each group into one DiffParagraph, and flags whether a
 * left-side or right-side paragraph starts inside that group. The two marker characters are
 * claimed from the SpecialCharacterManager when the codec is constructed.
 */
using Lornetec.Docx.Compare.Diff.Atom;
using Lornetec.Docx.Compare.DiffElements;
using Lornetec.Docx.Compare.Utils;
using Lornetec.Docx.Format;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Algorithms;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Schema.XNames;
using SysL = System.Linq;

namespace Lornetec.Docx.Compare.Codecs
{
    internal class ParagraphCodec : IXElementCodec
    {
        private readonly char _newline;
        private readonly char _formFeed;

        public ParagraphCodec(SpecialCharacterManager characterManager)
        {
            // Encode writes the characters returned here as paragraph markers, not the literals
            // passed in.
            _newline = characterManager.TakeOwnershipOfSpecialCharacter<ParagraphCodec>('\n');
            _formFeed = characterManager.TakeOwnershipOfSpecialCharacter<ParagraphCodec>('\f');
        }

        public IEnumerable<Atom> Encode(XElementCodecCore codecCore, IReadOnlyXElement element, Stack<IReadOnlyXElement> ancestors,
            IReadOnlyDocxPart part)
        {
            Assert.That(element.Name == W.p, "element.Name == W.p");
            // The paragraph stays on the ancestor stack while its children and its marker atom are
            // encoded, so every atom records it among its ancestors.
            ancestors.Push(element);

            foreach (var child in element.Elements())
            {
                foreach (var atom in codecCore.Encode(child, ancestors, part))
                {
                    yield return atom;
                }
            }

            // The marker comes last, so Decode can close the paragraph's group right after it.
            var value = SelectParagraphMarker(element);

            yield return Atom.From(value, element, ancestors);
            ancestors.Pop();
        }

        public IEnumerable<IDiffElement> Decode(XElementCodecCore codecCore,
            IEnumerable<IDifferenceAtom> dAtoms, int depth)
        {
            // The atoms are materialised once because they are enumerated several times: by the
            // assertion, by both location scans and by the grouping.
            var differenceAtoms = dAtoms as IReadOnlyList<IDifferenceAtom> ?? dAtoms.ToArray();
            Assert.That(differenceAtoms.All(atom => atom.GetAncestorType(depth) == W.p),
                "differenceAtoms.All(atom => atom.GetAncestorType(depth) == W.p)");

            // Indices where each left-side paragraph starts; atoms that have no left atom are
            // skipped.
            var floatingShapesLeft = ElementLocation(differenceAtoms.Select(
                d => d.LeftAtom?.Ancestors[depth]));
            var floatingShapesRight = ElementLocation(differenceAtoms.Select(
                d => d.RightAtom?.Ancestors[depth]));

            // Each group runs up to and including a marker atom. Any atoms after the last marker
            // form a final group. The projection is lazy, so the groups are decoded only when the
            // result is enumerated.
            var result = differenceAtoms.SelectWithIndex()
                .SplitAfter(t => IsParagraphMarker(t.value.Value))
                .Select(group =>
                {
                    var minIndex = group[0].index;
                    var maxIndex = group[group.Count - 1].index;

                    var side = SelectSide(floatingShapesLeft, floatingShapesRight, minIndex, maxIndex);

                    var atoms = group.Select(p => p.value).ToList();
                    return DiffParagraph.From(codecCore.Decode(atoms, depth + 1),atoms, side, depth
                        );
                });

            return result;
        }

        private static List<int> ElementLocation<T>(IEnumerable<T> elements)
        {
            // For each run of adjacent equal non-null values, keeps the index of the run's first
            // item, measured in the full sequence. For example, [A, A, null, B] gives [0, 3].
            return elements.SelectWithIndex().Where(p => p.value != null).GroupAdjacentBy(p => p.value).Select(group => group.First().index).ToList();
        }

        private static ParagraphSide SelectSide(List<int> floatingShapesLeft, List<int> floatingShapesRight, int minIndex, int maxIndex)
        {
            var side = ParagraphSide.None;

            // Finds the paragraph starts that fall between minIndex and maxIndex; the exclusive
            // upper bound maxIndex + 1 keeps maxIndex itself in range.
            var leftSpan = floatingShapesLeft.BinarySearchForRange(minIndex, maxIndex + 1);
                var rightSpan = floatingShapesRight.BinarySearchForRange(minIndex, maxIndex + 1);
            // A group may contain at most one paragraph start on each side.
            Lornetec.Utilities.NetStandard.Diagnostics.Assert.That(leftSpan.Count <= 1 && rightSpan.Count <= 1, "leftSpan.Count <= 1 && rightSpan.Count <= 1");

                if (leftSpan.Count > 0)
                {
                    side |= ParagraphSide.Left;
                }

                if (rightSpan.Count > 0)
                {
                    side |= ParagraphSide.Right;
                }
            return side;
        }

        public static bool IsParagraphMarker(char character)
        {
            return character.IsAnyOf('\n', '\f');
        }

        private char SelectParagraphMarker(IReadOnlyXElement a)
        {
            var pPr = a.Element(W.pPr);
            // A paragraph whose properties hold a section break gets the form-feed marker; a
            // missing pPr gives the newline marker.
            var hasSectPr = pPr?.Element(W.sectPr) != null;
            return hasSectPr ? _formFeed : _newline;
        }
    }
}
