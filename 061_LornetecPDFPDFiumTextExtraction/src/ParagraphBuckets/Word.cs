using Lornetec.PDF.PDFium;
using Lornetec.PDF.Common.Primitives;
using TextCharacter = Lornetec.PDF.PDFium.PDFiumDocument.TextCharacter;

namespace Lornetec.PDF.PDFiumTextExtraction.ParagraphBuckets;

// A Word that contains the actual word and the bounds (for gap detection).
public class Word 
{
    public IList<TextCharacter> TextCharacters { get; }
    public string Text { get; }
    public Rectangle Bounds { get; }

    private Word(IEnumerable<TextCharacter> textCharacters, string text, Rectangle bounds)
    {
        // The characters are copied into a new list, so clearing or reusing the caller's list
        // leaves this word unchanged.
        TextCharacters = textCharacters.ToList();
        Text = text;
        Bounds = bounds;
    }

    // THIS METHOD IS NOT HEURISTIC! It returns a Word entity based on existing characters.
    public static Word FromTextCharacters(ICollection<TextCharacter> textCharacters)
    {
        // The text is the characters in the given order, one per TextCharacter, so Text.Length
        // equals the number of characters.
        var text = new string(textCharacters.Select(tc => tc.Character).ToArray());
        var bounds = Rectangle.BoundingRectangle(textCharacters.Select(tc => tc.Rectangle));
        return new Word(textCharacters, text, bounds);
    }

    public override string ToString()
    {
        return $"Word <{Text}>";
    }
}
