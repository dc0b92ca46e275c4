using Lornetec.Xml;
using System.Collections.Generic;

namespace Lornetec.Docx.Compare.LayoutAgnostic.Runners
{
    /// <summary>
    /// One section of a document: the ordered content that runs up to and
    /// including its closing <c>sectPr</c>. The body's final section, which
    /// carries the document's own <c>sectPr</c>, has <see cref="SectPr"/> null.
    /// </summary>
    internal sealed record Section(XElement? SectPr, IReadOnlyList<XElement> Paragraphs);
}
