using Lornetec.PDF.PDFium;
using static Lornetec.PDF.PDFium.PDFiumDocument;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.PDF.PDFiumTextExtraction;

public static class OrderedTextCharsToParagraphBuilder
{
    /// <summary>
    /// This method converts TextCharacter IEnumerables into a Paragraph. Because the methods is generic
    /// it will work equally as well for Lines.
    /// </summary>
    /// <param name="textCharacters">Ordered Chars of characters to be converted to a paragraph</param>
    /// <param name="tops">The very top of each line</param>
    /// <param name="bottoms">The very Bottom of each line</param>
    /// <param name="index">Which paragraph in the document is this</param>
    public static Paragraph Run(
        IEnumerable<IEnumerable<TextCharacter>> textCharacters,
        IEnumerable<float> tops,
        IEnumerable<float> bottoms,
        int index)
    {
        // Materialises each input once, reusing arrays as-is, so the length asserts and the zip
        // never enumerate a lazy sequence twice.
        var textCharactersArray = textCharacters as IEnumerable<TextCharacter>[] ?? textCharacters.ToArray();
        var topArray = tops as float[] ?? tops.ToArray();
        var bottomArray = bottoms as float[] ?? bottoms.ToArray();
        // Line i takes its top and bottom from index i of each array, so all three must have the
        // same count.
        Assert.That(textCharactersArray.Length == topArray.Length, $"{nameof(textCharactersArray)}.Length == {nameof(topArray)}.Length");
        Assert.That(textCharactersArray.Length == bottomArray.Length,$"{nameof(textCharactersArray)}.Length == {nameof(bottomArray)}.Length");
        
        var lines = textCharactersArray.ZipThree(topArray, bottomArray)
            .Select((lineData, i) =>
            {
                var (chars, top, bottom) = lineData;
                var textElements = textElementsGenerator(chars).ToArray();
                
                return new Line(
                    i,
                    textElements,
                    top,
                    bottom
                );
            }).ToArray();
        
        return new Paragraph(
            lines,
            index
        );
    }

    // Could probably be done in the return above, but this'll be cleaner
    private static IEnumerable<TextElement> textElementsGenerator(IEnumerable<TextCharacter> textCharacters)
    {
        // Reused buffer for the current word; a word ends at each separator and at the end of the
        // input.
        var stWord = new List<TextCharacter>();

        foreach (var textCharacter in textCharacters)
        {
            if (textCharacter.IsSeparator())
            {
                // Runs of separators, or a leading separator, emit no empty words.
                if (stWord.Any())
                {
                    yield return Word.FromCharacters(stWord);
                    // Cleared only after Word.FromCharacters returns, so it must not hold onto the
                    // list.
                    stWord.Clear();
                }
                yield return Separator.FromKnownSeparatorCharacter(textCharacter);
                
            }
            else
            {
                stWord.Add(textCharacter);
            }
        }
        
        // Flushes a trailing word when the line does not end with a separator; an empty line
        // yields nothing.
        if (stWord.Any())
        {
            yield return Word.FromCharacters(stWord);
            stWord.Clear();
        }
    }
}
