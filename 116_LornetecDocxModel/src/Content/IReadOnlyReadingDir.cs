/*
 * Read-only paragraph content container carrying an element name and a direction string.
 */
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Content
{
    public interface IReadOnlyReadingDir : IReadOnlyDocxContentContainer, IReadOnlyParagraphContent
    {
        XName Name { get; }
        string Direction { get; }
    }
}
