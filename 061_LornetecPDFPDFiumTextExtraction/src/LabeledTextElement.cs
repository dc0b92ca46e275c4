using Lornetec.Utilities.NetStandard.Diagnostics;

namespace Lornetec.PDF.PDFiumTextExtraction
{
/// <summary>
/// A text element together with the page, paragraph and line it belongs to.
/// </summary>
public class LabeledTextElement
{
    public readonly Page Page;

    public readonly Paragraph Paragraph;
    public readonly Line Line;

    public readonly TextElement TextElement;

    /// <summary>
    /// Extends base method, where we allow arbitrary amount of length to extract
    /// the rest of the fragment, with it's containers!
    /// </summary>
    /// <param name="start"></param>
    /// <param name="length"> Optional: if not provided, the rest of the fragment is returned.</param>
    /// <returns></returns>
    public LabeledTextElement LabeledSubElement(int start, int? length = null)
    {
        // If length is not provided,  take the rest of the fragment,
        // By clamping the length to  remaining space.
        if (length is null)
            length = this.TextElement.Length - start;

        // The same page, paragraph and line are reused, so the sub-element stays labelled with the
        // containers of the whole element.
        return new LabeledTextElement(this.Page, this.Paragraph, this.Line, this.TextElement.SubElement(start, (int)length));
    }

    public LabeledTextElement(Page page, Paragraph paragraph, Line line, TextElement textElement)
    {
        // Paragraph and line must be both null or both set, and the line must be the one the
        // paragraph stores at its index; the page is not checked.
        Assert.That(textElement != null, "textElement != null");
        Assert.That(paragraph == null && line == null
                    || paragraph != null && line != null && ReferenceEquals(paragraph.Lines[line.ParagraphLineIndex], line), "The labeled paragraph agree with the labeled line.");

        this.Page = page;
        this.Paragraph = paragraph;
        this.Line = line;
        this.TextElement = textElement;
    }
}
}
