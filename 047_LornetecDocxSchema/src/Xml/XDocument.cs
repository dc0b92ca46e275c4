/*
 * Models a whole XML document: a container whose children may hold at most one element, exposed as
 * Root, plus whitespace-only text and other non-CDATA nodes. The declaration is kept beside the
 * children rather than among them. Loading goes through an XmlReader, captures any declaration and
 * hands the rest to XmlTreeReader. Saving builds an XmlWriter from XmlTreeWriter settings, using
 * the declared encoding when it resolves, and writes the document start, each child in order and
 * the end. Copying and deep comparison walk the child links directly.
 */
using System.Text;
using System.Xml;

namespace Lornetec.Xml;

/// <summary>
/// A document: an optional declaration and at most one root element among its nodes.
/// </summary>
public class XDocument : XContainer
{
    public XDocument()
    {
    }

    /// <summary>
    /// The params array reaches Add as one object, so it is flattened like any sequence and each
    /// node passes ValidateChild.
    /// </summary>
    public XDocument(params object?[] content)
    {
        Add(content);
    }

    /// <summary>
    /// Content is added first through the params constructor, and the declaration is attached
    /// afterwards; it never goes through child validation.
    /// </summary>
    public XDocument(XDeclaration? declaration, params object?[] content) : this(content)
    {
        Declaration = declaration;
    }

    /// <summary>
    /// The declaration is copied into a new XDeclaration, so editing one document's declaration
    /// does not change the other's, and the children are cloned in order.
    /// </summary>
    public XDocument(XDocument other)
    {
        if (other == null) throw new ArgumentNullException(nameof(other));
        if (other.Declaration != null) Declaration = new XDeclaration(other.Declaration);
        CloneNodesFrom(other);
    }

    public XDeclaration? Declaration { get; set; }

    public override XmlNodeType NodeType => XmlNodeType.Document;

    /// <summary>
    /// Scans the top-level children on every call and returns the first element, or null when there
    /// is none.
    /// </summary>
    public XElement? Root
    {
        get
        {
            for (var n = _first; n != null; n = n._next)
                if (n is XElement e) return e;
            return null;
        }
    }

    /// <summary>
    /// Runs before a node is linked. A second element throws InvalidOperationException, and CDATA
    /// or text containing non-whitespace throws ArgumentException; other nodes pass.
    /// </summary>
    private protected override void ValidateChild(XNode node)
    {
        switch (node)
        {
            case XElement when Root != null:
                throw new InvalidOperationException("This operation would create an incorrectly structured document.");
            case XCData:
                throw new ArgumentException("Non-whitespace characters cannot be added to content.");
            case XText t when !string.IsNullOrWhiteSpace(t.Value):
                throw new ArgumentException("Non-whitespace characters cannot be added to content.");
        }
    }

    internal override XNode CloneNode() => new XDocument(this);

    /// <summary>
    /// Children are compared pairwise in order, and both lists must end together; the Declaration
    /// takes no part.
    /// </summary>
    internal override bool DeepEqualsCore(XNode other)
    {
        if (other is not XDocument d) return false;
        XNode? a = _first, b = d._first;
        while (a != null && b != null)
        {
            if (!a.DeepEqualsCore(b)) return false;
            a = a._next;
            b = b._next;
        }
        return a == null && b == null;
    }

    /// <summary>
    /// Hashes the children in order from the same per-node hashes that DeepEqualsCore compares, so
    /// equal documents hash equally.
    /// </summary>
    internal override int DeepHashCore()
    {
        var h = new HashCode();
        for (var n = _first; n != null; n = n._next) h.Add(n.DeepHashCore());
        return h.ToHashCode();
    }

    public override void WriteTo(XmlWriter writer)
    {
        // Only the exact strings "yes" and "no" produce a standalone flag; any other value, or no
        // declaration, writes the start without one. Version and Encoding are not passed to the
        // writer here.
        if (Declaration?.Standalone == "yes")
            writer.WriteStartDocument(true);
        else if (Declaration?.Standalone == "no")
            writer.WriteStartDocument(false);
        else
            writer.WriteStartDocument();
        WriteContentTo(writer);
        writer.WriteEndDocument();
    }

    /// <summary>
    /// Writes only the children, with no document start or end around them.
    /// </summary>
    internal void WriteContentTo(XmlWriter writer)
    {
        for (var n = _first; n != null; n = n._next) n.WriteTo(writer);
    }

    public static XDocument Load(string uri) => Load(uri, LoadOptions.None);

    public static XDocument Load(string uri, LoadOptions options)
    {
        using var r = XmlReader.Create(uri, XmlTreeReader.Settings(options));
        return Load(r, options);
    }

    public static XDocument Load(Stream stream) => Load(stream, LoadOptions.None);

    public static XDocument Load(Stream stream, LoadOptions options)
    {
        using var r = XmlReader.Create(stream, XmlTreeReader.Settings(options));
        return Load(r, options);
    }

    public static XDocument Load(TextReader textReader) => Load(textReader, LoadOptions.None);

    public static XDocument Load(TextReader textReader, LoadOptions options)
    {
        using var r = XmlReader.Create(textReader, XmlTreeReader.Settings(options));
        return Load(r, options);
    }

    public static XDocument Load(XmlReader reader) => Load(reader, LoadOptions.None);

    public static XDocument Load(XmlReader reader, LoadOptions options)
    {
        if (reader == null) throw new ArgumentNullException(nameof(reader));
        // A reader that has not moved yet is advanced once, so a leading declaration can be seen.
        if (reader.ReadState == ReadState.Initial) reader.Read();
        var document = new XDocument();
        // Pseudo-attributes are read by name, and any absent one stays null in the XDeclaration.
        if (reader.NodeType == XmlNodeType.XmlDeclaration)
        {
            document.Declaration = new XDeclaration(
                reader.GetAttribute("version"), reader.GetAttribute("encoding"), reader.GetAttribute("standalone"));
            reader.Read();
        }
        XmlTreeReader.ReadDocumentContent(reader, document);
        // A document without an element is rejected after reading, so a successful Load always has
        // a Root.
        if (document.Root == null)
            throw new InvalidOperationException("The XmlReader state should be EndOfFile after this operation.");
        return document;
    }

    public static XDocument Parse(string text) => Parse(text, LoadOptions.None);

    public static XDocument Parse(string text, LoadOptions options)
    {
        using var sr = new StringReader(text);
        return Load(sr, options);
    }

    public void Save(string fileName) => Save(fileName, SaveOptions.None);

    public void Save(string fileName, SaveOptions options)
    {
        // File and stream saves take their encoding from the declaration through DeclaredEncoding.
        using var w = XmlWriter.Create(fileName, XmlTreeWriter.Settings(options, DeclaredEncoding()));
        Save(w);
    }

    public void Save(Stream stream) => Save(stream, SaveOptions.None);

    public void Save(Stream stream, SaveOptions options)
    {
        using var w = XmlWriter.Create(stream, XmlTreeWriter.Settings(options, DeclaredEncoding()));
        Save(w);
    }

    public void Save(TextWriter textWriter) => Save(textWriter, SaveOptions.None);

    public void Save(TextWriter textWriter, SaveOptions options)
    {
        // A TextWriter already fixes its own encoding, so no encoding is passed.
        using var w = XmlWriter.Create(textWriter, XmlTreeWriter.Settings(options, null));
        Save(w);
    }

    public void Save(XmlWriter writer) => WriteTo(writer);

    /// <summary>
    /// Looks up Declaration.Encoding with Encoding.GetEncoding and catches the ArgumentException
    /// raised for an unknown name. A missing, empty or unknown name all fall back to UTF-8 without
    /// a byte order mark.
    /// </summary>
    private Encoding DeclaredEncoding()
    {
        if (Declaration?.Encoding is { Length: > 0 } name)
        {
            try
            {
                return Encoding.GetEncoding(name);
            }
            catch (ArgumentException)
            {
            }
        }
        return new UTF8Encoding(false);
    }
}
