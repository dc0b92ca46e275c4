/*
 * Turns an XmlReader's node stream into tree nodes. ReadDocumentContent walks a document's
 * top-level nodes and hands each element to ReadElement, which builds it with NewElement and fills
 * it through ReadInto. ReadInto keeps the element being filled as a cursor instead of recursing:
 * it descends on each non-empty start tag and climbs on each end tag until the starting element
 * closes. Every step leaves the reader on the node after what it consumed.
 */
using System.Xml;

namespace Lornetec.Xml;

/// <summary>
/// Builds trees from an <see cref="XmlReader"/>.
/// </summary>
internal static class XmlTreeReader
{
    /// <summary>
    /// Whitespace-only nodes are dropped unless PreserveWhitespace is set, and a DTD is skipped
    /// rather than processed.
    /// </summary>
    public static XmlReaderSettings Settings(LoadOptions options) => new()
    {
        DtdProcessing = DtdProcessing.Ignore,
        IgnoreWhitespace = (options & LoadOptions.PreserveWhitespace) == 0,
    };

    /// <summary>
    /// Reads the element the reader is on, with its whole subtree, and leaves the reader on the
    /// node after it.
    /// </summary>
    public static XElement ReadElement(XmlReader reader)
    {
        var root = NewElement(reader);
        // An empty tag such as <a/> has no end tag to wait for, so the reader moves past it at
        // once.
        if (reader.IsEmptyElement)
        {
            reader.Read();
            return root;
        }
        var depth = reader.Depth;
        reader.Read();
        ReadInto(reader, root, depth);
        return root;
    }

    public static void ReadDocumentContent(XmlReader reader, XDocument document)
    {
        while (!reader.EOF)
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                    document.Add(ReadElement(reader));
                    // ReadElement has already moved the reader past the element, so the shared
                    // Read at the loop's end is skipped.
                    continue;
                case XmlNodeType.Comment:
                    document.Add(new XComment(reader.Value));
                    break;
                case XmlNodeType.ProcessingInstruction:
                    document.Add(new XProcessingInstruction(reader.Name, reader.Value));
                    break;
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace:
                    document.Add(reader.Value);
                    break;
            }
            reader.Read();
        }
    }

    private static void ReadInto(XmlReader reader, XElement root, int rootDepth)
    {
        XElement current = root;
        while (!reader.EOF)
        {
            switch (reader.NodeType)
            {
                case XmlNodeType.Element:
                {
                    var e = NewElement(reader);
                    current.Add(e);
                    // An empty child gets no end tag, so the cursor only descends into children
                    // that will close later.
                    if (!reader.IsEmptyElement) current = e;
                    break;
                }
                case XmlNodeType.EndElement:
                    // <a></a> keeps its open/close form.
                    if (current.FirstNode == null) current.MarkNonEmpty();
                    // The root's end tag finishes the subtree, and one more Read leaves the reader
                    // after it, as ReadElement promises.
                    if (current == root)
                    {
                        reader.Read();
                        return;
                    }
                    current = current.Parent!;
                    break;
                case XmlNodeType.Text:
                case XmlNodeType.Whitespace:
                case XmlNodeType.SignificantWhitespace:
                    current.Add(reader.Value);
                    break;
                case XmlNodeType.CDATA:
                    current.Add(new XCData(reader.Value));
                    break;
                case XmlNodeType.Comment:
                    current.Add(new XComment(reader.Value));
                    break;
                case XmlNodeType.ProcessingInstruction:
                    current.Add(new XProcessingInstruction(reader.Name, reader.Value));
                    break;
                case XmlNodeType.EntityReference:
                    // When the reader can expand the entity, its replacement nodes come next and
                    // are added like any other content.
                    if (reader.CanResolveEntity) reader.ResolveEntity();
                    break;
            }
            reader.Read();
        }
    }

    private static XElement NewElement(XmlReader reader)
    {
        var e = new XElement(XNamespace.Get(reader.NamespaceURI).GetName(reader.LocalName));
        if (reader.MoveToFirstAttribute())
        {
            do
            {
                // A default declaration (xmlns with no prefix) is stored under the plain name
                // xmlns in no namespace. A prefixed one such as xmlns:w keeps the xmlns namespace
                // with the prefix as its local name.
                XName name = reader.NamespaceURI == XNamespace.XmlnsUri && reader.Prefix.Length == 0
                    ? XNamespace.None.GetName("xmlns")
                    : XNamespace.Get(reader.NamespaceURI).GetName(reader.LocalName);
                e.Add(new XAttribute(name, reader.Value));
            } while (reader.MoveToNextAttribute());
            // Moving back from the attributes to the element keeps IsEmptyElement and Depth valid
            // for the caller.
            reader.MoveToElement();
        }
        return e;
    }
}
