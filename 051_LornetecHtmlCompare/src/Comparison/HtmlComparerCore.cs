/*
 * Routes a pair of HTML containers to the comparer for their kind. The constructor builds
 * paragraph, table, block-container and indivisible-run comparers plus a move detector on one
 * character manager. The table and block-container comparers receive this instance, so nested
 * content is compared by calling back into Compare.
 */
using Lornetec.Html.Compare.Utils;
using Lornetec.Html.Compare.Comparison.Moves;
using Lornetec.Html.Compare.Comparison.RunContent;
using Lornetec.Html.Compare.Comparison.Paragraphs;
using Lornetec.Html.Compare.Comparison.Tables;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Compare.Comparison
{
    internal class HtmlComparerCore
    {
        private readonly UniqueCharacterManager _characterManager;
        private readonly ParagraphComparer _paragraphComparer;
        private readonly TableComparer _tableComparer;
        private readonly BlockContentContainerComparer _containerComparer;
        private readonly IndivisibleRunContentComparer _indivisibleElementsComparer;
        private readonly MoveDetector _moveDetector;

        public HtmlComparerCore(UniqueCharacterManager characterManager, HtmlCompareOptions options)
        {
            _characterManager = characterManager;

            _paragraphComparer = new ParagraphComparer(characterManager, options);
            _tableComparer = new TableComparer(this, options);
            _containerComparer =
                new BlockContentContainerComparer(this, _paragraphComparer, _tableComparer, characterManager);
            _indivisibleElementsComparer = new IndivisibleRunContentComparer(characterManager, options);
            _moveDetector = new MoveDetector(characterManager);
        }


        public T Compare<T>(T left, T right) where T : HtmlContainer
        {
            // Cases are tried top to bottom, so paragraph and table pairs are caught before the
            // general container case. Pairs of mixed kinds fall through to later patterns or to
            // the default, which throws. Each result is cast back to T, so a comparer returning a
            // different container type fails at that cast.
            switch (left, right)
            {
                case (HtmlParagraph leftParagraph, HtmlParagraph rightParagraph):
                    return (T)_paragraphComparer.Compare(leftParagraph, rightParagraph);

                case (HtmlTable leftTable, HtmlTable rightTable):
                    return (T)_tableComparer.Compare(leftTable, rightTable);

                case (IBlockContentContainer leftContainer, IBlockContentContainer rightContainer):
                    return (T)_containerComparer.Compare(leftContainer, rightContainer);

                case (IIndivisibleRunContent leftElements, IIndivisibleRunContent rightElements):
                    return (T)(HtmlContainer)_indivisibleElementsComparer.Compare(leftElements, rightElements);

                default:
                    throw new InvalidCaseException((left, right));
            }
        }

        public void DetectMoves(HtmlElement root)
        {
            _moveDetector.DetectMoves(root);
        }

        /// <summary>
        /// Builds a fresh core, with new comparers for the given options, while reusing this
        /// instance's character manager, so both cores draw special characters from one manager.
        /// </summary>
        internal HtmlComparerCore CreateWithOptions(HtmlCompareOptions options)
        {
            return new HtmlComparerCore(_characterManager, options);
        }
    }
}
