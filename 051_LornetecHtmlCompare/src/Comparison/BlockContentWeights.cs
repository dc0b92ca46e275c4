/*
 * Supplies the fixed marker strings that BlockContentContainerComparer uses as matching weights
 * for non-text block content and blank paragraphs. Each string repeats a special character
 * obtained from the character manager for a type key: five times for tables, once for start and
 * end markers, and three times for an empty paragraph.
 */
using Lornetec.Html.Compare.Utils;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;

namespace Lornetec.Html.Compare.Comparison
{
    internal class BlockContentWeights
    {
        public char NonEmptyParagraphChar => _nonEmptyParagraphChar;
        public string EmptyParagraphWeight => _emptyParagraphWeight;

        private readonly string _tableWeight;
        private readonly string _startContentWeight;
        private readonly string _endContentWeight;
        private readonly char _nonEmptyParagraphChar;
        private readonly string _emptyParagraphWeight;

        public BlockContentWeights(UniqueCharacterManager characterManager)
        {
            const int tableCharWeight = 5;
            _tableWeight = new string(characterManager.GetSpecialCharacterFor(typeof(HtmlTable)), tableCharWeight);

            const int startBlockCharWeight = 1;
            _startContentWeight =
                new string(characterManager.GetSpecialCharacterFor(typeof(HtmlBlockContainerStart)), startBlockCharWeight);

            const int endBlockCharWeight = 1;
            _endContentWeight =
                new string(characterManager.GetSpecialCharacterFor(typeof(HtmlBlockContainerEnd)), endBlockCharWeight);

            // Non-empty paragraphs get a single padding character rather than a fixed string; the
            // comparer repeats it as needed.
            _nonEmptyParagraphChar = characterManager.GetSpecialCharacterFor(typeof(HtmlParagraph));

            const int emptyParagraphWeight = 3;
            _emptyParagraphWeight = new string(
                characterManager.GetSpecialCharacterFor(typeof(EmptyParagraphMarker)),
                emptyParagraphWeight
            );
        }

        /// <summary>
        /// Only tables and start/end markers have a fixed weight; paragraphs and any other block
        /// type throw here, so callers must handle paragraphs first.
        /// </summary>
        public string GetWeight(IBlockContent container)
        {
            return container switch
            {
                HtmlTable => _tableWeight,
                HtmlBlockContainerStart => _startContentWeight,
                HtmlBlockContainerEnd => _endContentWeight,
                _ => throw new InvalidCaseException(container)
            };
        }

        /// <summary>
        /// Serves only as a type key, so the empty-paragraph character is requested for a type no
        /// code outside this class can name.
        /// </summary>
        private sealed class EmptyParagraphMarker
        {
        }

    }
}
