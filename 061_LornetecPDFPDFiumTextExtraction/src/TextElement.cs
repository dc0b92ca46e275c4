using System;
using Lornetec.PDF.PDFiumTextExtraction.TextExtraction.Highlights;
using Newtonsoft.Json;

namespace Lornetec.PDF.PDFiumTextExtraction;

/// <summary>
/// Abstraction for either of the following elements:
/// 
/// A word (a <see cref="Word"/>).
/// 
/// A separator (a <see cref="Separator"/>), like a space or a null character.
/// 
/// The element (for now at least) only exists for text fragmentation purposes,
/// so you can see it as a building block in a <see cref="Line"/> in a <see cref="Paragraph"/>.
/// This means the element can be fragmented into subparts <see cref="SubElement"/>.
/// </summary>
public abstract class TextElement
{
    /// <summary>
    /// The length of the text element.
    /// </summary>
    public abstract int Length { get; }

    /// <summary>
    /// The actual text built form the characters of this text element.
    /// </summary>
    public abstract string Text { get; }

    /// <summary>
    /// The highlight region of the text element.
    /// 
    /// The highlight region is a shape that wraps text.
    /// </summary>
    public abstract HighlightRegion HighlightRegion { get; }
        
    /// <summary>
    /// Called only with a valid, strict sub-range; the full range is answered by SubElement itself.
    /// </summary>
    protected abstract TextElement SubElementInternal(int start, int length);
        
    [JsonIgnore] public Word AsWord => this as Word;
    [JsonIgnore] public Separator AsSeparator => this as Separator;

    /// <summary>
    /// Checks bounds before cutting: start must be at least 0, length at least 1, and start +
    /// length at most Length. For Length 5, (2, 3) is accepted while (3, 3) throws.
    /// </summary>
    public TextElement SubElement(int start, int length)
    {
        if (start < 0) throw new ArgumentOutOfRangeException(nameof(start), start, "`start` must be non-negative.");
        if (length <= 0) throw new ArgumentOutOfRangeException(nameof(length), length, "`length` must be positive.");
        if (start + length > Length) throw new ArgumentOutOfRangeException(nameof(length), length, "`start + length` cannot be greater than the length of the text element.");
        // Asking for the whole element returns the same instance rather than a copy.
        return start == 0 && length == Length ? this : SubElementInternal(start, length);
    }
}
