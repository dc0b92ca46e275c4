/*
 * Rebuilds the character stream of one text line. It splits the line into word fragments and
 * inserts synthetic spaces between words whose gap is wide enough, measured against the line's own
 * space widths or letter sizes. It also rewrites a trailing separator at the end of the line as a
 * flagged character or a tab. Run is a lazy iterator, so word grouping, the word notification and
 * the metric calculation all happen on the first MoveNext. _wordFragments must be filled before
 * CalculateMetrics, and _lineCharsMetrics before any gap test. PreviousChar is updated as
 * characters are yielded, so callers can read it while enumerating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.Common.Primitives;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.Fragments;
using Lornetec.Utilities.NetStandard.Extensions;
using JetBrains.Annotations;

namespace Lornetec.PDF.PDFiumTextExtraction
{
    public class LineFragmentToCharsExtractor
    {
        [NotNull] private readonly TextExtractionConfig _config;
        [NotNull] private readonly TextExtractionEventsPubSub _pubsub;
        [NotNull] private readonly Fragment _currentLineFragment;
        [CanBeNull] private readonly Fragment _nextLineFrag;
        [NotNull] private readonly WhitespaceReconstructorInputPageData _pageData;
        /// <summary>
        /// Filled by PrepareWordFragments; null until Run is first enumerated.
        /// </summary>
        private Fragment[] _wordFragments;
        /// <summary>
        /// Set at the start of IterateCharsInWordFragments and read by
        /// IsDifferenceBigEnoughForSpaceChar, so gap tests depend on that order.
        /// </summary>
        private LineCharsMetrics _lineCharsMetrics;
        /// <summary>
        /// Holds the last original character consumed, not the rewritten or added one: after a
        /// trailing separator becomes a tab, this still holds the separator.
        /// </summary>
        public char PreviousChar { get; private set; }


        /// <summary>
        /// Only stores references; all work is deferred to Run.
        /// </summary>
        public LineFragmentToCharsExtractor(
            [NotNull] TextExtractionConfig textExtractionConfig,
            [NotNull] TextExtractionEventsPubSub textExtractionEventsPubSub,
            [NotNull] Fragment currentLineFragment,
            [CanBeNull] Fragment nextLineFrag,
            [NotNull] WhitespaceReconstructorInputPageData pageData)
        {
            _currentLineFragment = currentLineFragment;
            _nextLineFrag = nextLineFrag;
            _pageData = pageData;
            _config = textExtractionConfig;
            _pubsub = textExtractionEventsPubSub;
        }

        /// <summary>
        /// Because of yield, none of this body runs until enumeration starts, and a second
        /// enumeration regroups the words and notifies subscribers again.
        /// </summary>
        public IEnumerable<PDFiumDocument.TextCharacter> Run()
        {
            // Not optimal - this entire thing should be 1 big loop really, so we do not build big lists etc
            PrepareWordFragments();

            // Iterate word fragments to iterate chars in a line
            foreach (var textCharStepwise in IterateCharsInWordFragments()) yield return textCharStepwise;
        }

        private void PrepareWordFragments()
        {
            _wordFragments = _currentLineFragment
                .TextCharacters
                .GroupAdjacentCharactersIntoWordFragments(_pageData.PageSize)
                .ToArray();
            // Subscribers receive the whole word array for the page before any character of the
            // line is yielded.
            if (_config.IncludeWords) _pubsub.NotifyWithWords(_wordFragments, _pageData.PageIndex);
        }

        private IEnumerable<PDFiumDocument.TextCharacter> IterateCharsInWordFragments()
        {
            Fragment lastWordFragment = null;
            // A missing next fragment marks this as the page's last line, which decides whether a
            // trailing separator becomes a trailing-whitespace flag.
            bool atLastLine = _nextLineFrag == null;
            _lineCharsMetrics = CalculateMetrics();

            for (int wordIndex = 0; wordIndex < _wordFragments.Length; wordIndex++)
            {
                var wordFragment = _wordFragments[wordIndex];
                // Returns null for the first word, so a line never starts with an added space.
                var whitespaceChar = TryCreateWhitespaceBetweenWordFragments(lastWordFragment, _currentLineFragment, wordFragment);
                if (whitespaceChar != null)
                {
                    yield return whitespaceChar;
                }

                lastWordFragment = wordFragment;
                var wordText = new string(wordFragment.TextCharacters.Select(x => x.Character).ToArray());
                // Words made only of whitespace pass through unchanged and skip trailing-separator
                // handling; PreviousChar changes only for space or tab in them.
                if (string.IsNullOrWhiteSpace(wordText))
                {
                    foreach (var tch in wordFragment.TextCharacters)
                    {
                        yield return tch;
                        if (tch.Character == ' ' || tch.Character == '\t') PreviousChar = tch.Character;
                    }
                    continue;
                }

                foreach (var tch in IterateCharsInSingleWordFragment(wordFragment, wordIndex, atLastLine))
                    yield return tch;
            }
        }

        private IEnumerable<PDFiumDocument.TextCharacter> IterateCharsInSingleWordFragment(
            Fragment wordFragment,
            int wordIndex,
            bool isThisLastLineFragment)
        {
            for (int charIndex = 0; charIndex < wordFragment.TextCharacters.Count; charIndex++)
            {
                var tch = wordFragment.TextCharacters[charIndex];
                bool isThisLastWordFragment = wordIndex == _wordFragments.Length - 1;
                // True only for the final character of the final word, so at most one character
                // per line reaches GenerateTrailingSpaceIfChar.
                bool atEndOfLine = isThisLastWordFragment && charIndex == wordFragment.TextCharacters.Count - 1;
                bool isLastCharacterInALineAndIsATrailingSeparator = atEndOfLine
                                                                     && WhitespaceReconstructionUtils
                                                                         .IsATrailingSeparator(tch.Character);
                if (isLastCharacterInALineAndIsATrailingSeparator)
                {
                    var modifiedChar = GenerateTrailingSpaceIfChar(wordIndex, isThisLastLineFragment, tch, isThisLastWordFragment);
                    yield return modifiedChar;
                }
                else
                {
                    yield return tch;
                }

                PreviousChar = tch.Character;
            }
        }

        private PDFiumDocument.TextCharacter GenerateTrailingSpaceIfChar(
            int wordIndex,
            bool isThisLastLineFragment,
            PDFiumDocument.TextCharacter tch,
            bool isThisLastWordFragment)
        {
            // Hyphen variants are checked first, so an end-of-line hyphen is flagged as isolated
            // even on the last line, and no tab is added after it.
            if (CharComparisonChecks.Is(tch.Character, CharComparisonChecks.HyphenVariants))
            {
                return tch.RewriteWithFlag(PDFiumDocument.TextCharacter.MetaFlag.IsIsolatedHyphen);
            }

            if (isThisLastLineFragment && isThisLastWordFragment)
            {
                return tch.RewriteWithFlag(PDFiumDocument.TextCharacter.MetaFlag.IsTrailingWhitespace);
            }

            Fragment wordFragment = !isThisLastWordFragment
                ? _wordFragments[wordIndex + 1]
                : _nextLineFrag;
            var betweenRightOfThisAndLeftOfNext = Rectangle.FromEdges(
                tch.Rectangle.Left,
                wordFragment.Rectangle.Left,
                tch.Rectangle.Top,
                tch.Rectangle.Bottom);
            // The next fragment starting left of this character means the text wraps to a new line
            // rather than continuing to the right, so the separator is only flagged.
            if (wordFragment.Rectangle.Left < tch.Rectangle.Left)
            {
                return tch.RewriteWithFlag(PDFiumDocument.TextCharacter.MetaFlag.IsTrailingWhitespace);
            }
            // The added tab keeps the separator's font, rotation group and index, is placed at its
            // bottom-right corner and replaces it in the output.
            var type = (int)PDFiumDocument.TextCharacter.MetaFlag.IsAddedTab;
            var tabChar = '\t';
            return new PDFiumDocument.TextCharacter(
                tabChar,
                tch.FontSettings,
                new Point(tch.Rectangle.BottomRightCorner.X, tch.Rectangle.BottomRightCorner.Y),
                betweenRightOfThisAndLeftOfNext,
                AffineTransform.Identity,
                tch.RotationGroup,
                tch.Index,
                (ushort)type);
            
        }

        private LineCharsMetrics CalculateMetrics()
        {
            // This is a lazy query over the word fragments and is enumerated again by each query
            // below.
            var lineTextChars = _wordFragments
                .SelectMany(x => x.TextCharacters);
            float[] spaceWidths = lineTextChars
                .Where(tch => tch.Character == ' ')
                .Select(x => x.Rectangle.Width)
                .ToArray();
            Rectangle[] firstCharRectanglesInLineArray = Array.Empty<Rectangle>();
            // Letter sizes are only sampled when the line has no space characters; otherwise the
            // letter-based threshold stays 0.
            if (spaceWidths.Length == 0)
            {
                firstCharRectanglesInLineArray = lineTextChars
                    .Where(IsCharUpperCaseOrDigit)
                    .Take(30) // max 30 chars just for perf
                    .Select(x => x.Rectangle)
                    .ToArray();
            }
            double firstCharWidthAverage = firstCharRectanglesInLineArray.Any()
                ? firstCharRectanglesInLineArray.Average(x => x.Width)
                : 0;

            double firstCharHeightAverage = firstCharRectanglesInLineArray.Any()
                ? firstCharRectanglesInLineArray.Average(x => x.Height)
                : 0;


            // For example, an average height of 10 and width of 6 give 4.0 and 3.6, so the
            // threshold is 4.0.
            double method1 = 0.4 * firstCharHeightAverage;
            double method2 = 0.6 * firstCharWidthAverage;
            double spaceInsertThresholdFromLetters = method1 > method2 ? method1 : method2;
            double averageSpaceWidth = spaceWidths.Any() ? spaceWidths.Average(x => x) : 0;
            return new LineCharsMetrics(averageSpaceWidth, spaceInsertThresholdFromLetters);
        }

        /// <summary>
        /// Accepts ASCII digits and both ASCII letter cases; other characters are not sampled.
        /// </summary>
        private bool IsCharUpperCaseOrDigit(PDFiumDocument.TextCharacter a)
        {
            return (a.Character >= '0' && a.Character <= '9')
                   || (a.Character >= 'A' && a.Character <= 'Z')
                   || (a.Character >= 'a' && a.Character <= 'z') ;
        }

        private PDFiumDocument.TextCharacter TryCreateWhitespaceBetweenWordFragments(
            Fragment lastWordFragment,
            Fragment a,
            Fragment b)
        {
            if (lastWordFragment == null) return null; // Beginning of the line
            // If either the previous word ends with a separator or the next begins with one, no
            // space is added, since a separator is already present.
            bool noSpacesAround = lastWordFragment.TextCharacters.LastItem().IsSeparator() == false
                                  && b.TextCharacters[0].IsSeparator() == false;
            if (noSpacesAround)
            {
                bool wordsHaveWhitespace = lastWordFragment.Rectangle.Right < b.Rectangle.Left;
                // For example, a previous word with top 100 and height 10 treats the next word as
                // on a new line when it starts further left and its top is at least 109.
                bool wordOnNextLine = b.Rectangle.Left < lastWordFragment.Rectangle.Left
                                      && b.Rectangle.Top >= lastWordFragment.Rectangle.Top
                                      + 0.9 * lastWordFragment.Rectangle.Height;
                // The trailing space is built from the whole line fragment, not from either word.
                if (wordOnNextLine) return WhitespaceReconstructionUtils.BuildTrailingSpace(a);

                if (wordsHaveWhitespace
                    && IsDifferenceBigEnoughForSpaceChar(lastWordFragment, b))
                {
                    Rectangle whitespaceRect = WhitespaceReconstructionUtils
                        .WhitespaceRectangleBetween(lastWordFragment, b, WhitespaceReconstructionUtils.BaseSpaceSize);
                    // The added space uses the previous word's last font, sits at that word's
                    // bottom-right corner, and has rotation group 0 and index -1, so it maps to no
                    // source character.
                    return new PDFiumDocument.TextCharacter(
                        ' ',
                        lastWordFragment.TextCharacters.LastItem().FontSettings,
                        lastWordFragment.Rectangle.BottomRightCorner,
                        whitespaceRect,
                        AffineTransform.Identity,
                        0,
                        -1,
                        (ushort)PDFiumDocument.TextCharacter.MetaFlag.IsAddedWhitespace);
                }
            }

            return null;
        }

        private bool IsDifferenceBigEnoughForSpaceChar(Fragment a, Fragment b)
        {
            var rotationMatrix = a.TextCharacters.LastItem().Transform;
            var rotated = rotationMatrix.Rotation != 0;
            // For example, an average space width of 5 gives 4.25 unrotated or 3.5 rotated; a gap
            // of 4.5 passes only the rotated test.
            var potential = 0.85 * _lineCharsMetrics.AverageSpaceWidth;
            if (rotated)
            {
                potential = 0.7 * _lineCharsMetrics.AverageSpaceWidth;
            }
            // With no spaces on the line the average is 0, so the letter-based threshold from
            // CalculateMetrics is used instead.
            var threshold = potential > 0 ? potential : _lineCharsMetrics.SpaceInsertThresholdFromLetters;
            // Rotated text measures the gap rectangle after applying the last character's
            // transform; unrotated text compares horizontal edge distance directly.
            bool isBigEnough = rotated
                ? (rotationMatrix * WhitespaceReconstructionUtils.WhitespaceRectangleBetween(a, b, WhitespaceReconstructionUtils.BaseSpaceSize)).Width > threshold
                : b.Rectangle.Left - a.Rectangle.Right > threshold;
            return isBigEnough;
        }
    }
}
