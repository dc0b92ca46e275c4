using Lornetec.PDF.PDFium;
using Lornetec.PDF.Common.Primitives;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using TextCharacter = Lornetec.PDF.PDFium.PDFiumDocument.TextCharacter;

namespace Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets;

// Applies post-processing rules to the input line to make sure that the output line is solid.
// This mostly relates to sentences with particularly bad, or noteworthy, word spacing.
public static class SentenceAnalyser
{
    public static IEnumerable<Word> Run(IList<Word> line)
    {
        // An empty line gives zero words and zero characters, so it skips the condition below and
        // comes back unchanged.
        var wordCount = line.Count;
        var textCharCount = line.Sum(word => word.Text.Length);

        // Fewer than two characters per word on average means the words are suspiciously short; a
        // line of a single character is never reworked.
        if (1 < textCharCount && textCharCount < 2 * wordCount)
            return AccountForWordSpacing(line).ToList();

        return line;
    }

    // If the provided sentence has bad word spacing, this method will make sure that words have
    // sufficient space between them.
    public static IEnumerable<Word> AccountForWordSpacing(IList<Word> words)
    {
        // First, check for a decrease in font size around the middle of the sentence,
        // as superscript letters can mess things up.
        var textChars = words.SelectMany(word => word.TextCharacters).ToList();
        // More than two font changes across the line suggests superscripts, for example "x2 y2"
        // changes font four times.
        if (textChars.SelectPairwise().Count(pair => pair.Item1.FontSettings != pair.Item2.FontSettings) > 2) {
            var fontSettings = textChars.Select(tc => tc.FontSettings).ToHashSet().ToList();
            if (fontSettings.Count == 2) {
                // The larger of the two font sizes is taken as the body text; ties pick the second
                // entry.
                var mainFont = fontSettings[0].FontSize > fontSettings[1].FontSize ? fontSettings[0] : fontSettings[1];
                // Skip(1) gives one flag per character after the first, which matches the required
                // count of boundaries.
                var fontBoundaries = textChars.Skip(1).Select(tc => tc.FontSettings == mainFont);
                foreach (var word in AccountForWordSpacing(textChars, fontBoundaries.ToList()))
                    yield return word;
                yield break;
            }
        }
        
        // Analyse the gaps using a kernel function. If we find a gap that is particularly large
        // relative to the average of other gaps, we'll assume that this is a deliberate spacing
        // used by the author. This can lead to really bad line-VGap detection further down in the
        // process, so let that process deal with the line instead. 
        var gaps = textChars.SelectWithPrevious((prevTc, tc) => tc.Rectangle.Left - prevTc.Rectangle.Right).ToList();
        var minGap = gaps.Min();
        // When every gap is positive and the smallest is over half the largest, e.g. 2 and 3.5,
        // spacing is even and the line is kept as one word.
        if (minGap > 0 && minGap * 2 > gaps.Max())
        {
            yield return Word.FromTextCharacters(textChars);
            yield break;
        }

        // The bandwidth scales with the mean gap, so the estimate is independent of the units of
        // the page.
        var magicValue = CharacterGapAnalyser.GetKdeEstimate(gaps.Select(gap => (double)gap).ToList(), 1.5 * gaps.Average());
        if (magicValue == null)
        {
            yield return Word.FromTextCharacters(textChars);
            yield break;
        }
        
        // gaps[0] == A gap between the first item and the second one.
        var wordBoundaries = gaps.Select(gap => gap > magicValue).ToList();
        
        // This runs only when the superscript split above did not apply, so each character is
        // yielded once.
        foreach (var word in AccountForWordSpacing(textChars, wordBoundaries))
            yield return word;
    }
    
    // Recursive function that accounts for significant gaps inside the words. This might rip apart
    // long words that overlap quite a bit, but it will probably work well enough for most sentences.
    private static IEnumerable<Word> AccountForWordSpacing(ICollection<TextCharacter> textCharacters, ICollection<bool> wordBoundaries)
    {
        // There is exactly one boundary flag per gap, i.e. between each neighbouring pair of
        // characters.
        Assert.That(textCharacters.Count == wordBoundaries.Count + 1, $"{nameof(textCharacters)}.Count == {nameof(wordBoundaries)}.Count + 1");

        // The first word will always starts with the first character, regardless of how far away it
        // is from the left edge.
        var currentWord = new List<TextCharacter> { textCharacters.First() };
        var zipped = EnumerableExtensions.Zip(textCharacters.Skip(1), wordBoundaries);
        
        foreach (var (tc, isWordBoundary) in zipped)
        {
            // Keep going if it's not a word boundary, or if we don't have enough characters to constitute
            // a valid word. Note that it's not possible to have two consecutive spaces with the current
            // method of working: a minimum of one character will always be added to the Word, regardless
            // of its position.
            if (!isWordBoundary || !currentWord.Any())
                currentWord.Add(tc);
            else
            {
                // The list is cleared right after it is handed to the word, which relies on the
                // word keeping its own copy of the characters.
                yield return Word.FromTextCharacters(currentWord);
                currentWord.Clear();
                currentWord.Add(tc);
            }
        }
        
        // And return the last word.
        if (currentWord.Any())
            yield return Word.FromTextCharacters(currentWord);
    }
}
