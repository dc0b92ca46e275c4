using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Highlights;
using Lornetec.Utilities.NetStandard.Chars;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using log4net;

namespace Lornetec.PDF.PDFiumTextExtraction;


/// <summary>
/// Used to resolve paragraphs from the the raw text returned by PDFium,
/// plus the page text characters as <see cref="PDFiumDocument.TextCharacter"/> objects.
/// </summary>
public class RawTextParagraphsResolver
{
    /// <summary>
    /// Given text characters per page and the raw text from PDFium,
    /// yields text paragraphs/lines on a per-page basis, return an enumerable of those arrays.
    /// </summary>
    public IEnumerable<Paragraph[]> Resolve(PDFiumDocument.TextCharacter[][] textCharacters, string rawText)
    {
        _log.Debug("Using RawTextParagraphsResolver to resolve paragraphs");

        // One index into rawText runs across all pages, so each page resumes where the previous
        // page's characters stopped matching.
        var rawTextCharacterIndex = 0;
        for (var i = 0; i < textCharacters.Length; i++)
        {
            var characters = textCharacters[i];
            // Buffers are rebuilt per page so no word, line or paragraph leaks across a page
            // boundary.
            _paragraphsOnPage = new List<Paragraph>();
            _tcBuffer = new List<PDFiumDocument.TextCharacter>();

            _wordAndSeparatorsBuffer = new List<TextElement>();
            _internalBuffer = new List<Line>();

            var characterIdx = 0;

            while (characterIdx < characters.Length)
            {
                var tc = characters[characterIdx];
                var character = tc.Character;
                // No bounds check here: rawText must hold at least as many characters as are
                // consumed by every page's characters, or this throws.
                _currentRawChar = rawText[rawTextCharacterIndex];

                // Both sides are tested for dashes so that two different dash characters still
                // count as a match.
                var previousLineCharIsDash = _dashes.Contains(character.ToString());
                var currentLineCharIsDash = _dashes.Contains(_currentRawChar.ToString());
                var singleCharCommonToBothLinesIsADash = previousLineCharIsDash && currentLineCharIsDash;
                // Space and tab are treated as equal on either side.
                var bothCharsAreSpaces = (character is ' ' or '\t') && (_currentRawChar is ' ' or '\t');
                var bothCharsMatch = singleCharCommonToBothLinesIsADash || bothCharsAreSpaces || character == _currentRawChar;

                // Whitespace in the raw text ends the current word; the page character is consumed
                // only when it matches, so raw text can hold whitespace with no positioned
                // character behind it.
                if (IsWhitespaceCharacter(_currentRawChar))
                {
                    if (IsParagraphSeparator())
                    {
                        // A "\r\n" pair is read as one separator: the '\n' is skipped here and the
                        // next pass sees the following raw character against the same page
                        // character. A lone '\r' at the end of rawText is read as a single
                        // separator.
                        if (_currentRawChar is '\r' && rawTextCharacterIndex + 1 < rawText.Length && rawText[rawTextCharacterIndex + 1] is '\n')
                        {
                            rawTextCharacterIndex++; // Skip '\n'
                
                            if (!bothCharsMatch)
                            {
                                // The page character has no counterpart in the raw pair, so it is
                                // kept for comparison with the next raw character.
                                continue;
                            }
                
                            characterIdx++; // Skip '\r'
                            continue;
                        }
                
                        // It's a paragraph separator-in-character (perhaps '\r' (0x0D), '\n' (0x0A), or '\u2029' (0x2029)).
                        AppendParagraphSeparator(tc);
                        FinishCurrentParagraph();
                    }
                    else
                    {
                        // It's a (presumbaly soft) separator-in-character, like a space (' ', 0x20) or soft-hyphen ('\u00AD').
                        AppendParagraphSeparator(tc);
                    }

                    rawTextCharacterIndex++;
                    // Only a matching page character is consumed; otherwise it waits for the next
                    // raw character.
                    if (bothCharsMatch)
                    {
                        characterIdx++;
                    }
                    continue;
                }

                // When the raw text holds an extra dash, such as a hyphen inserted at a line
                // break, and the next raw character equals the page character, the dash is skipped
                // without consuming a page character.
                if (!bothCharsMatch && currentLineCharIsDash)
                {
                    if (rawTextCharacterIndex + 1 < rawText.Length && rawText[rawTextCharacterIndex + 1] == character)
                    {
                        rawTextCharacterIndex++;
                        continue;
                    }
                }

                // From here page and raw text must agree; any other mismatch breaks the character
                // alignment.
                Assert.That(bothCharsMatch, "bothCharsMatch");
                _tcBuffer.Add(tc);

                rawTextCharacterIndex++;
                if (bothCharsMatch)
                {
                    characterIdx++;
                }
            }

            // Flush whatever remains at the end of the page: pending characters become a word,
            // then the open lines become a paragraph.
            if (_tcBuffer.Any() || _wordAndSeparatorsBuffer.Any() || _internalBuffer.Any())
            {
                if (_tcBuffer.Any())
                {
                    AppendWord(ToWord());
                }

                FinishCurrentParagraph();
            }

            yield return _paragraphsOnPage.ToArray();
            // The array was already copied, so clearing does not affect the yielded result.
            _paragraphsOnPage.Clear();
        }
    }

    /// <summary>
    /// The zero-width space is not whitespace for char.IsWhiteSpace but is still treated as a word
    /// break here.
    /// </summary>
    private static bool IsWhitespaceCharacter(char a) => char.IsWhiteSpace(a) || a is '\u200B';
    private bool IsParagraphSeparator() => CharCode.ParagraphSeparators.Contains(_currentRawChar);

    /// <summary>
    /// Finishes the current paragraph, if any.
    /// </summary>
    /// <remarks>
    /// A paragraph is a sequence of one or more lines.
    /// </remarks>
    private void FinishCurrentParagraph()
    {
        // Pending words and separators must become a line first, or the last line of the paragraph
        // would be lost.
        FlushWordsAndSeparatorsToLine();

        if (_internalBuffer.Count == 0)
        {
            // Paragraph wasn't started
            return;
        }

        var indiciesAndTopsAndBottoms = _internalBuffer
            .Select(l => (l.Top, l.Bottom))
            .ToArray();

        var gapValues = HighlightingUtils.ResolveGaps(indiciesAndTopsAndBottoms);
        var adjusted = HighlightingUtils
            .AdjustTopsAndBottoms(indiciesAndTopsAndBottoms, gapValues)
            .ToArray();

        // Fill in all <see cref="Line.Top"/> and <see cref="Line.Bottom"/> properties for each line.

        var lineElements = _internalBuffer
            .Select(l =>
            {
                // Indexing by ParagraphLineIndex relies on each line's index equalling its
                // position in _internalBuffer, which FlushWordsAndSeparatorsToLine ensures.
                var (top, bottom) = adjusted[l.ParagraphLineIndex];
                return new Line(
                    paragraphLineIndex: l.ParagraphLineIndex,
                    textElements: l.TextElements.ToArray(),
                    top: top,
                    bottom: bottom);
            })
            .ToArray();

        // The paragraph index is its position on the current page, starting at 0.
        var paragraph = new Paragraph(lines: lineElements, index: _paragraphsOnPage.Count);

        _paragraphsOnPage.Add(paragraph);

        _internalBuffer.Clear();
    }

    /// <summary>
    /// Appends any text characters into as a <see cref="Word"/> and flush
    /// the <see cref="_wordAndSeparatorsBuffer"/> to a <see cref="Line"/> if need be.
    /// </summary>
    private void AppendParagraphSeparator(PDFiumDocument.TextCharacter tc)
    {
        // With no pending characters nothing is appended, so leading or repeated whitespace
        // produces no separator.
        if (_tcBuffer.Count == 0)
        {
            return;
        }

        var word = ToWord();
        AppendWord(word);
        AppendNonWordTextCharacterAsParagraphSeparator(tc, word);
    }

    /// <summary>
    /// Appends a line to the internal buffer if the word is lower than the last line.
    /// </summary>
    private void AppendWord(Word word)
    {
        // A word whose top lies below the bottom of the last element starts a new line.
        if (IsNewLine(_wordAndSeparatorsBuffer, word))
        {
            FlushWordsAndSeparatorsToLine();
        }

        _wordAndSeparatorsBuffer.Add(word);
    }

    private static bool IsNewLine(List<TextElement> elements, Word word) =>
        elements.Any() && word.HighlightRegion.Region.Bounds.Top > elements[^1].HighlightRegion.Region.Bounds.Bottom;

    /// <summary>
    /// Flushes the <see cref="_wordAndSeparatorsBuffer"/> to a <see cref="Line"/>,
    /// and clears the buffer.
    /// </summary>
    private void FlushWordsAndSeparatorsToLine()
    {
        if (_wordAndSeparatorsBuffer.Count == 0)
        {
            return;
        }

        // The line index is its position within the current paragraph.
        var lineIndex = _internalBuffer.Count;
        var elements = _wordAndSeparatorsBuffer.ToArray();

        // Top and bottom span every character in the line; phantom-text separators have no
        // character and add nothing.
        var top = (float)elements.SelectMany(GetTextCharacters)
            .Select(tc => tc.Rectangle.Top)
            .Min();

        var bottom = (float)elements.SelectMany(GetTextCharacters)
            .Select(tc => tc.Rectangle.Bottom)
            .Max();

        _internalBuffer.Add(new Line(lineIndex, _wordAndSeparatorsBuffer.ToArray(), top: top, bottom: bottom));
        _wordAndSeparatorsBuffer.Clear();
    }

    private static IEnumerable<PDFiumDocument.TextCharacter> GetTextCharacters(TextElement textElement)
    {
        switch (textElement)
        {
            case Word word:
                foreach (var tc in word.Characters)
                {
                    yield return tc;
                }
                break;
            case SeparatorFromCharacter separator:
                yield return separator.TextCharacter;
                break;
            case SeparatorFromPhantomText:
                break;
            default:
                Assert.That(false, "Unhandled TextElement");
                break;
        }
    }

    private Word ToWord()
    {
        var wordResult = Word.FromCharacters(_tcBuffer);
        _tcBuffer.Clear();
        return wordResult;
    }

    /// <summary>
    /// From PDFium we get to know which characters are paragraphs.
    /// In other words the text characters has a converted text that doesn't come from the
    /// actual text characters, like `\r` or `\n` which are white spaces, but the white space
    /// converted value is a paragraph separator, like `\u2029`, which currently has a
    /// width/height of 0 and therefor segments the paragraphs.
    ///
    /// This method is used to take the current paragraph separator, which is a white space
    /// character and convert that into a single head/tail character, like a dash (depending
    /// on the <see cref="_currentRawChar"/>.
    /// </summary>
    private void AppendNonWordTextCharacterAsParagraphSeparator(PDFiumDocument.TextCharacter tc, Word word)
    {
        // When the page character equals the raw character it is used as is; otherwise a phantom
        // character stands for the raw separator after the word.
        var separator =  new SeparatorFromCharacter(
            textCharacter: tc.Character == _currentRawChar ? tc : CreatePhantomHeadOrTail(word, _currentRawChar));

        _wordAndSeparatorsBuffer.Add(separator);
    }

    private static PDFiumDocument.TextCharacter CreatePhantomHeadOrTail(Word a, char paragraphSeparator)
    {
        var rectangle = a.HighlightRegion.UnrotatedRectangle;
        var lastCharacter = a.Characters.LastItem();
        // The phantom box lies to the right of the word, scaled by the last character's height:
        // with height 10 it covers from 0.2 to 3.6 units past the word's right edge.
        var f = 0.4f;
        var sep = Lornetec.PDF.Common.Primitives.Rectangle.FromEdges(
            left: rectangle.Right + 0.05 * f * lastCharacter.Rectangle.Height,
            right: rectangle.Right + 0.9 * f * lastCharacter.Rectangle.Height,
            top: lastCharacter.Rectangle.Top,
            bottom: lastCharacter.Rectangle.Bottom,
            ignoreSanityChecks: true);

        return new PDFiumDocument.TextCharacter(
            character: paragraphSeparator,
            fontSettings: a.Characters.LastItem().FontSettings,
            rawPoint: rectangle.BottomRightCorner,
            rectangle: sep,
            charAffineTransform: Lornetec.PDF.Common.Primitives.AffineTransform.Identity,
            index: 0,
            mapIndex: -1,
            renderMode: default);
    }

    /// <summary>
    /// U+0002 is matched as a dash alongside CharCode.Dashes.
    /// </summary>
    private readonly HashSet<string> _dashes = CharCode.Dashes.Concat(['\u0002'.ToString()]).ToHashSet();

    private List<TextElement> _wordAndSeparatorsBuffer;
    private List<PDFiumDocument.TextCharacter> _tcBuffer;
    private List<Line> _internalBuffer;
    private List<Paragraph> _paragraphsOnPage;
    private char _currentRawChar;

    private static readonly ILog _log = LogManager.GetLogger(typeof(RawTextParagraphsResolver));
}
