/*
 * Styled run content kept as raw read-only XML with its element name.
 */
using Lornetec.Docx.Model.Content.Custom;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    public interface IReadOnlyUnhandledRunContent : IReadOnlyStyledRunContent
    {
        IReadOnlyXElement Xml { get; }
        XName Name { get; }
    }
}
