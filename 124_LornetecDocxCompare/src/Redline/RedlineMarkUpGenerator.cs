using Lornetec.Docx.Common.Settings;
using Lornetec.Docx.Schema;
using Lornetec.Xml;
using XElement = Lornetec.Xml.XElement;

namespace Lornetec.Docx.Compare.Redline;

internal sealed class RedlineMarkUpGenerator
{
    private readonly DelInsFormatter _delInsFormatter;

    public RedlineMarkUpGenerator(RedlineSettings redlineSettings)
    {
        _delInsFormatter = new DelInsFormatter(redlineSettings);
    }

    public XElement ConvertToRedline(IReadOnlyXElement element)
    {
        // Works on a clone so the source element is left unchanged.
        XElement redlineElement = element.Clone();
        // Deletions are handled before insertions, and each pass collects its elements before
        // changing the tree.
        _delInsFormatter.FormatDeletes(redlineElement);
        _delInsFormatter.FormatInserts(redlineElement);

        // The elements that represent Word style revisions are irrelevant to the markup.
        // This is not immediately obvious because they don't look like anything
        // but whitespace in most viewers, because they store the style change
        // in a separate xml file.
        redlineElement.Descendants(MarkupClass.StyleRevisionsElements).Remove();

        return redlineElement;
    }
}
