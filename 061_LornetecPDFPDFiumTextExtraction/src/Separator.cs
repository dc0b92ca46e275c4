/*
 * Separator elements come in two kinds. One wraps a single page text character and takes its
 * highlight region from that character. The other holds text with no position, so its highlight
 * region is null. Phantom separators are built through FromPhantomText, which reuses instances by
 * text from a shared static dictionary.
 */
using System;
using System.Collections.Generic;
using Lornetec.PDF.PDFium;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Highlights;
using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.PDF.PDFiumTextExtraction;

public abstract class Separator : TextElement
{
    // This is a cache-type thing, just so we don't store a new string on each paragraph separator.
    private static readonly Dictionary<string, Separator> _phantomSeparators = new(32);

    public static Separator FromKnownSeparatorCharacter(PDFiumDocument.TextCharacter textCharacter)
    {
        Assert.That(textCharacter.IsSeparator(), "textCharacter.IsSeparator()");
        return new SeparatorFromCharacter(textCharacter);
    }

    /// <summary>
    /// Separators are shared per text string. Once the cache holds 512 entries, each call with an
    /// unseen text returns a fresh, uncached separator.
    /// </summary>
    public static Separator FromPhantomText(string text)
    {
        if (!_phantomSeparators.TryGetValue(text, out var separator))
        {
            separator = new SeparatorFromPhantomText(text);
            if (_phantomSeparators.Count < 512)
            {
                _phantomSeparators.Add(text, separator);
            }
        }
        return separator;
    }
}

public sealed class SeparatorFromCharacter : Separator
{
    public readonly PDFiumDocument.TextCharacter TextCharacter;

    public SeparatorFromCharacter(PDFiumDocument.TextCharacter textCharacter)
    {
        TextCharacter = textCharacter;
    }

    public override int Length => 1;

    /// <summary>
    /// Characters not flagged as Unicode show as the replacement character, so Text is always one
    /// char, matching Length 1.
    /// </summary>
    public override string Text => (TextCharacter.IsUnicode ? TextCharacter.Character : '�').ToString();

    public override HighlightRegion HighlightRegion => new CharacterHighlightRegion(TextCharacter);

    /// <summary>
    /// With Length 1, SubElement's checks leave only start 0 and length 1, which it answers with
    /// this itself.
    /// </summary>
    protected override TextElement SubElementInternal(int start, int length)
    {
        Assert.That(start == 0 && length == 1, "Invalid parameters made it through to SubElementInternal.");
        return this;
    }
}

public sealed class SeparatorFromPhantomText : Separator
{
    public override string Text { get; }

    public override HighlightRegion HighlightRegion => null;

    public SeparatorFromPhantomText(string text)
    {
        Text = text;
    }

    public override int Length => Text.Length;

    /// <summary>
    /// Slices go back through FromPhantomText, so SubElement(1, 2) on "\r\n " yields the shared
    /// separator for "\n ".
    /// </summary>
    protected override TextElement SubElementInternal(int start, int length)
    {
        return Separator.FromPhantomText(Text.Substring(start, length));
    }
}
