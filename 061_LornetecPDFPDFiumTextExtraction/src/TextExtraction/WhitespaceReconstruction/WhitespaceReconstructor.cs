using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using static Lornetec.PDF.PDFium.PDFiumDocument;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction.TextExtraction.WhitespaceReconstruction
{
    /// <summary>
    /// Turns a page's block fragments into ordered paragraphs of characters with tabs and trailing
    /// spaces rebuilt. Each optional event fires only when its config flag is set.
    /// </summary>
    public class WhitespaceReconstructor
    {
        public event EventHandler<LineBucketsPreparedEventArgs> LineBucketsPrepared;
        public event EventHandler<WordsXPreparedEventArgs> WordsXPrepared;
        public event EventHandler<ParagraphBucketsPreparedEventArgs> ParagraphBucketsPrepared;
        public event EventHandler<ParagraphsPreparedEventArgs> ParagraphsPrepared;
        public event EventHandler<FinalCharsPreparedEventArgs> FinalCharsPrepared;

        private readonly BlockFragmentsToLineBucketsConverter _blockFragmentsToLineBucketsConverter;
        private readonly LineFragmentToCharsExtractorBuilder _lineFragmentToCharsExtractorBuilder;
        private readonly TextExtractionConfig _textExtractionConfig;
        private readonly LineBucketsRewriter _lineBucketsRewriter;

        [ThreadStatic]
        private static char _previousChar;

        public WhitespaceReconstructor(BlockFragmentsToLineBucketsConverter blockFragmentsToLineBucketsConverter, LineFragmentToCharsExtractorBuilder lineFragmentToCharsExtractorBuilder, 
            TextExtractionConfig textExtractionConfig, LineBucketsRewriter lineBucketsRewriter)
        {
            _blockFragmentsToLineBucketsConverter = blockFragmentsToLineBucketsConverter;
            _lineFragmentToCharsExtractorBuilder = lineFragmentToCharsExtractorBuilder;
            _textExtractionConfig = textExtractionConfig;
            _lineBucketsRewriter = lineBucketsRewriter;
        }

        /// <summary>
        /// Prepare final paragraphs using fragments as input.
        /// </summary>
        /// <param name="pageData"></param>
        /// <returns>Paragraphs</returns>
        public Paragraph[] Run(WhitespaceReconstructorInputPageData pageData)
        {
            // The lines defined by the xmin, xmax, ymin, and ymax values of the lineFragments within each LineBucket may be longer than what is occupied by
            // required charFragments. Any additional charFragments created within the definitive lines will be trimSpaces or cut-off charFragments
            // (charFragments with "extra" whitespace that can either be trimmed (trimSpaces) or where the extra whitespace exceeds the maximum whitespace
            // allowance for the line).
            IEnumerable<LineBucket> lineBuckets = _blockFragmentsToLineBucketsConverter.Run(pageData.BlockFragments);

            // Rewrite the list of line buckets so that LineFragments in two different LineBuckets do not overlap. If LineFragments within separate LineBuckets
            // overlap, one or both of the LineBuckets may be serialized outside of their respective paragraphs in the final character document output. Characters
            // within serialized LineBuckets are inserted into the document in the same order in which the LineBuckets are serialized. The output should have a
            // XML structure of <paragraph lines="0-n"> where "0-n" represents a list of lines ordered as the are in the PDF document. Adjusting the
            // LineBuckets to ensure there are no LineFragment overlaps and they they are ordered from top to bottom ensures that the final output will
            // mirror the structure of the source PDF document.
            List<LineBucket> lineBucketsList = _lineBucketsRewriter.Rewrite(lineBuckets).ToList();

            if (_textExtractionConfig.IncludeLineBuckets)
            {
                LineBucketsPrepared?.Invoke(this, new LineBucketsPreparedEventArgs(lineBucketsList));
            }

            // Line buckets are split at vertical obstacles before the gap analysis, so gaps are
            // never measured across an obstacle.
            List<LineBucket> splitLineBuckets = LineBucketSplitter.SplitLineBuckets(lineBucketsList, pageData.HorizontalAndVerticalObstacles.VerticalObstacles).ToList();
            CharacterGapAnalyser characterGapAnalyser = new CharacterGapAnalyser();
            characterGapAnalyser.AnalyzeCharacterGaps(splitLineBuckets);
            List<ExtendedLineBucket> extendedLineBuckets = ExtendedLineBucketConverter.Run(splitLineBuckets, characterGapAnalyser).ToList();

            if (_textExtractionConfig.IncludeWordsX)
            {
                // Words are computed only when the diagnostics flag is set, and the sequence stays
                // deferred, so handlers trigger the sentence analysis when they enumerate it.
                IEnumerable<ParagraphBuckets.Word> allWords = extendedLineBuckets.SelectMany(lineBucket => SentenceAnalyser.Run(lineBucket.Words.ToList()));

                WordsXPrepared?.Invoke(this, new WordsXPreparedEventArgs(allWords));
            }

            // Construct a list of parent paragraph blocks using organized LineBuckets. Each paragraph block will contain LineBuckets associated with the paragraph block.
            ParagraphBucket[] paragraphBuckets = ParagraphBuilder.BuildParagraphBuckets(extendedLineBuckets, pageData.HorizontalAndVerticalObstacles.HorizontalObstacles).ToArray();

            // Line heights are stretched to fill vertical gaps inside each paragraph after the
            // buckets are built, and the diagnostics event receives the adjusted buckets.
            ParagraphBucket[] finalParagraphBuckets = paragraphBuckets.ToArray().Select(HighlightingUtils.AdjustLineHeightsToFillingVerticalGaps).ToArray();

            if (_textExtractionConfig.IncludeParagraphBuckets)
            {
                ParagraphBucketsPrepared?.Invoke(this, new ParagraphBucketsPreparedEventArgs(finalParagraphBuckets));
            }

            // The paragraph's position in the page order is passed on as its index.
            Paragraph[] paragraphs = finalParagraphBuckets.Select((bucket, index) => BuildParagraph(pageData, bucket, index)).ToArray();

            if (_textExtractionConfig.IncludeParagraphs)
            {
                ParagraphsPrepared?.Invoke(this, new ParagraphsPreparedEventArgs(paragraphs));
            }

            return paragraphs;
        }

        private Paragraph BuildParagraph(WhitespaceReconstructorInputPageData pageData, ParagraphBucket bucket, int index)
        {
            // Materialising the lines here means the FinalCharsPrepared handlers and the paragraph
            // builder enumerate the same sequence objects; each line still runs lazily on whatever
            // enumerates it first.
            List<System.Collections.Generic.IEnumerable<TextCharacter>> paragraphTextChars = ParagraphBucketToOrderedTextChars(pageData, bucket).ToList();
            if (_textExtractionConfig.IncludeFinalChars)
            {
                FinalCharsPrepared?.Invoke(this, new FinalCharsPreparedEventArgs(pageData.PageIndex, paragraphTextChars));
            }

            return OrderedTextCharsToParagraphBuilder.Run(paragraphTextChars, bucket.Tops, bucket.Bottoms, index);
        }

        public IEnumerable<IEnumerable<TextCharacter>> ParagraphBucketToOrderedTextChars(WhitespaceReconstructorInputPageData pageData, ParagraphBucket paragraphBucket)
        {
            int lineBucketsCount = paragraphBucket.LineBuckets.Count;

            for (int j = 0; j < lineBucketsCount; j++)
            {
                // Every line but the last one of a paragraph block may get a trailing space.
                bool isLastLine = j == (lineBucketsCount - 1);

                LineBucket lineBucket = paragraphBucket.LineBuckets[j];

                // The returned sequence is lazy and writes the shared static _previousChar, so
                // each line has to be enumerated fully before the next one starts.
                IEnumerable<TextCharacter> orderedTextChars = ToCharsInGenes(pageData, lineBucket, isLastLine);

                yield return orderedTextChars;
            }
        }
        
        private IEnumerable<TextCharacter> ToCharsInGenes(WhitespaceReconstructorInputPageData pageData, LineBucket lineBucket, bool isLastLine)
        {
            // The static field carries the last emitted character from one fragment to the next
            // and into BuildAppendedSpace; resetting it to a space here keeps one line's ending
            // from leaking into the next. Because it is thread-static, every instance on a thread
            // shares it, so two lines enumerated interleaved on one thread would overwrite each other's value.
            _previousChar = ' ';

            Fragment previousChars = null;

            // One LineBucket holds one, two, or more LineFragments.
            IReadOnlyList<Fragment> lineBucketLineFragments = lineBucket.LineFragments;

            for (int i = 0; i < lineBucketLineFragments.Count; i++)
            {
                Fragment lineFragment = lineBucketLineFragments[i];

                var prependedChar = BuildPrependedTab(previousChars, lineFragment);
                if (prependedChar != null)
                {
                    yield return prependedChar;
                    _previousChar = '\t'; // to represent that last one was tab
                }

                // The following fragment, or null for the last one, is passed to the converter,
                // presumably so it can judge the gap to its right.
                Fragment nextChars = i < lineBucketLineFragments.Count - 1
                    ? lineBucketLineFragments[i + 1]
                    : null;

                var lineFragmentConverter = _lineFragmentToCharsExtractorBuilder.Build(lineFragment, nextChars, pageData);

                IEnumerable<TextCharacter> textChars = lineFragmentConverter.Run();

                foreach (TextCharacter textChar in textChars)
                    yield return textChar;

                // The converter reports its own last character, so the trailing-space check sees
                // what the line really ended with, including a tab that was just emitted.
                _previousChar = lineFragmentConverter.PreviousChar;

                previousChars = lineFragment;
            }

            var appendedChar = BuildAppendedSpace(isLastLine, previousChars);
            if (appendedChar != null)
            {
                yield return appendedChar;
            }
        }

        private static TextCharacter BuildAppendedSpace(bool isLastLine, Fragment previousChars)
        {
            // A trailing space is added only on a non-final line that produced at least one
            // fragment, and only when the line does not already end in a trailing separator or a
            // dash; a hyphen at the line end keeps the word joined to the next line.
            if (!isLastLine && previousChars != null &&
                !WhitespaceReconstructionUtils.IsATrailingSeparator(_previousChar) &&
                char.GetUnicodeCategory(_previousChar) != UnicodeCategory.DashPunctuation)
            {
                return WhitespaceReconstructionUtils.BuildTrailingSpace(previousChars);
            }

            return null;
        }

        private static TextCharacter BuildPrependedTab(Fragment fragment, Fragment lineFragment)
        {
            // As we know line has been tabbed, we use whitespace between fragments to insert more realistic looking space.

            if (fragment == null)
                return null;

            const float minimumInsertionLength = 4;
            // A tab goes in only where a horizontal gap separates the two fragments and the
            // earlier one does not already end in a space, so no whitespace is doubled.
            if (fragment.Rectangle.Right < lineFragment.Rectangle.Left && fragment.TextCharacters.LastItem().Character != ' ')
            {
                // The tab takes its bounds from the gap between the fragments, with 4 passed as
                // the minimum insertion length, and its font settings from the last character
                // before the gap.
                Rectangle betweenRectangle = WhitespaceReconstructionUtils.WhitespaceRectangleBetween(fragment, lineFragment, minimumInsertionLength);
                Point leftCorner = fragment.Rectangle.BottomLeftCorner;
                TextCharacter wordStartSpace = new TextCharacter('\t',
                    fragment.TextCharacters.LastItem().FontSettings, leftCorner, betweenRectangle,
                    AffineTransform.Identity, 0, -1, (ushort)TextCharacter.MetaFlag.IsAddedTab);

                return wordStartSpace;
            }

            return null;
        }
    }
}
