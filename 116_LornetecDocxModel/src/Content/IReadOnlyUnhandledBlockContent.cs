/*
 * Block content kept as raw read-only XML plus its element name.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    public interface IReadOnlyUnhandledBlockContent : IReadOnlyBlockContent
    {
        IReadOnlyXElement Xml { get; }
        XName Name { get; }
    }
}
