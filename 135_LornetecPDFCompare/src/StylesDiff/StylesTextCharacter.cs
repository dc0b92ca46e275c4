/*
 * Pairs one character with its font settings. IsWhitespace lets the change converter detect ranges
 * that contain only whitespace.
 */
using Lornetec.PDF.PDFium;

namespace Lornetec.PDF.Compare.StylesDiff
{
    public readonly struct StylesTextCharacter
    {
        public StylesTextCharacter(char character, FontSettings fontSettings)
        {
            Character = character;
            FontSettings = fontSettings;
        }

        public char Character { get; }

        public FontSettings FontSettings { get; }

        public bool IsWhitespace()
        {
            return char.IsWhiteSpace(Character);
        }
    }
}
