/*
 * Turns w:bookmarkStart and w:bookmarkEnd elements into model content. Parse checks the element
 * name and picks ParseStart or ParseEnd, which both read w:id through ParseId; a start also needs
 * w:name.
 */
using System.Collections.Generic;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers;

internal class BookmarkParser : IParser
{
    /// <inheritdoc />
    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        Assert.That(element.Name.IsAnyOf(XNames.W.bookmarkStart, XNames.W.bookmarkEnd), "element.Name.IsAnyOf(W.bookmarkStart, W.bookmarkEnd)");

        // Any name other than bookmarkStart goes to ParseEnd, so this choice depends on the assert
        // above.
        IDocxContent content = element.Name == XNames.W.bookmarkStart ? ParseStart(element) : ParseEnd(element);

        yield return content;
    }

    private static BookmarkStart ParseStart(IReadOnlyXElement element)
    {
        var id = ParseId(element);
        var name = element.Attribute(XNames.W.name).AssertNotNull().Value!;

        return new BookmarkStart(id, name);
    }

    private static BookmarkEnd ParseEnd(IReadOnlyXElement element) =>
        new (ParseId(element));

    /// <summary>
    /// The raw w:id string goes to BookmarkId; AssertNotNull guards against a missing attribute.
    /// </summary>
    private static BookmarkId ParseId(IReadOnlyXElement e) =>
        new (e.Attribute(XNames.W.id).AssertNotNull().Value!);
}
