using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Compare.Comparison.RunContent;
using Lornetec.Html.Compare.Utils;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Html.Compare.Comparison.Paragraphs
{
    internal class ParagraphComparer
    {
        private readonly UniqueCharacterManager _characterManager;
        private readonly AtomConverter _atomConverter;
        private readonly RunContentContainerComparer _containerComparer;
        private readonly HtmlCompareOptions _options;

        public ParagraphComparer(UniqueCharacterManager characterManager, HtmlCompareOptions options = null)
        {
            _characterManager = characterManager;
            _options = options;

            _atomConverter = new AtomConverter(characterManager, options);
            _containerComparer = new RunContentContainerComparer(characterManager, options);
        }

        public HtmlContainer Compare(HtmlParagraph left, HtmlParagraph right)
        {
            return (left, right) switch
            {
                (null, null) => throw new InvalidCaseException("cannot both be null"),
                (null, not null) => right.AsInserted(),
                (not null, null) => left.AsDeleted(),
                (not null, not null) => CompareParagraphsSameSide(left, right),
            };
        }

        /// <summary>
        /// When one side is empty, every paragraph on the other side is marked wholly deleted or
        /// inserted, with no pairing.
        /// </summary>
        public IEnumerable<HtmlContainer> CompareGroup(IReadOnlyList<HtmlParagraph> left, IReadOnlyList<HtmlParagraph> right)
        {
            if (right.Count == 0)
            {
                return left.Select(p => p.AsDeleted());
            }

            if (left.Count == 0)
            {
                return right.Select(p => p.AsInserted());
            }

            return InnerCompareGroup(left, right);
        }

        /// <summary>
        /// The list marker and id are kept from both versions: the right values as current, the
        /// left values as previous.
        /// </summary>
        private HtmlParagraph CompareParagraphsSameSide(HtmlParagraph left, HtmlParagraph right)
        {
            var result = (HtmlParagraph)_containerComparer.Compare(left, right);
            result.ListMarker = right.ListMarker;
            result.PreviousListMarker = left.ListMarker;
            result.ListId = right.ListId;
            result.PreviousListId = left.ListId;
            return result;
        }

        /// <summary>
        /// The result is produced lazily, so the set of available left paragraphs is filled as the
        /// sequence is enumerated.
        /// </summary>
        private IEnumerable<HtmlContainer> InnerCompareGroup(IReadOnlyList<HtmlParagraph> left, IReadOnlyList<HtmlParagraph> right)
        {
            /*
                A hash set is used to lookup the left paragraphs that
                are still available to be compared.
            */
            var availableMarkers = new HashSet<HtmlParagraph>(left);

            /*
                We need to browse the right set and find the matching item from the left set.
            */

            foreach (var (diffAtoms, item) in Comparer.EnumerateCloseTextElements(left, right))
            {
                // A right paragraph whose first atom is a paragraph marker with no left side has
                // no counterpart and is marked as inserted.
                if (IsParagraphMarkerDiffAtom(diffAtoms[0]))
                {
                    yield return item.AsInserted();
                    continue;
                }

                // If no left paragraph is still available, the right paragraph is marked as inserted.
                yield return Compare(ListMarkerComparer.ReadLeftItemFromDiffAtoms(diffAtoms, availableMarkers), item);
            }
        }

        /// <summary>
        /// We don't want to consider pgMarkers during comparison since they are merely contained within
        /// TextElements but they don't act like text.
        /// </summary>
        private static bool IsParagraphMarkerDiffAtom(DiffAtom dAtom)
        {
            var wasPgMarker = dAtom.Right is PgMarkerAtom;
            if (wasPgMarker)
            {
                Assert.That(dAtom.Left == null, "dAtom.Left is null");
            }

            return wasPgMarker;
        }
    }
}
