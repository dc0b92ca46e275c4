/*
 * Models an element as a name, an ordered list of attributes that point back through _parent, and
 * the child list inherited from XContainer. Attributes arriving as content or through
 * SetAttributeValue pass AddAttributeItem, which refuses a second attribute of the same name. The
 * _hasEmptyContent flag records an added empty string, so an element with no children can be told
 * apart as an empty tag pair. Namespace lookups climb from this element through Parent, reading
 * the namespace declaration attributes on each. Explicit casts parse Value with XmlConvert or
 * XmlValue.
 */
using System.Text;
using System.Xml;

namespace Lornetec.Xml;

/// <summary>
/// An XML element: a name, an ordered attribute list and child nodes.
/// </summary>
public class XElement : XContainer, IReadOnlyXElement
{
    private XName _name;
    /// <summary>
    /// Insertion order is kept and is significant for FirstAttribute, LastAttribute and deep
    /// equality.
    /// </summary>
    internal readonly List<XAttribute> _attributes = new();
    // Set when empty text was added: the element then writes as <a></a>, not <a/>.
    private bool _hasEmptyContent;

    /// <summary>
    /// Null is rejected here and in the Name setter, so _name is never null.
    /// </summary>
    public XElement(XName name)
    {
        _name = name ?? throw new ArgumentNullException(nameof(name));
    }

    public XElement(XName name, object? content) : this(name)
    {
        Add(content);
    }

    /// <summary>
    /// Casting the array to object sends it through Flatten as one sequence, so XElement(n, a, b)
    /// adds a and then b.
    /// </summary>
    public XElement(XName name, params object?[] content) : this(name, (object?)content)
    {
    }

    /// <summary>
    /// Deep copy: attributes and child nodes are copied, annotations are not.
    /// </summary>
    public XElement(XElement other)
    {
        // Attributes are copied with _parent set directly, which skips the duplicate check in
        // AddAttributeItem. Copying the empty-content flag keeps an empty tag pair as a tag pair.
        if (other == null) throw new ArgumentNullException(nameof(other));
        _name = other._name;
        _hasEmptyContent = other._hasEmptyContent;
        foreach (var a in other._attributes)
        {
            var copy = new XAttribute(a) { _parent = this };
            _attributes.Add(copy);
        }
        CloneNodesFrom(other);
    }

    /// <summary>
    /// A shared empty array, so callers get an empty sequence without a new allocation.
    /// </summary>
    public static IEnumerable<XElement> EmptySequence => Array.Empty<XElement>();

    public XName Name
    {
        get => _name;
        set => _name = value ?? throw new ArgumentNullException(nameof(value));
    }

    public override XmlNodeType NodeType => XmlNodeType.Element;

    public bool HasAttributes => _attributes.Count > 0;

    public bool HasElements
    {
        get
        {
            for (var n = _first; n != null; n = n._next)
                if (n is XElement) return true;
            return false;
        }
    }

    /// <summary>
    /// After Value = "" there are still no children, but IsEmpty is false because the flag is set.
    /// </summary>
    public bool IsEmpty => _first == null && !_hasEmptyContent;

    public XAttribute? FirstAttribute => _attributes.Count > 0 ? _attributes[0] : null;

    public XAttribute? LastAttribute => _attributes.Count > 0 ? _attributes[^1] : null;

    /// <summary>
    /// The concatenated text of all descendant text nodes. Setting replaces all child nodes with
    /// one text node.
    /// </summary>
    public string Value
    {
        get
        {
            // With no children the result is empty, and a lone text child is returned without a
            // StringBuilder. Otherwise every text node below is joined in document order, so a
            // with text x, child b holding y, then text z gives xyz.
            if (_first == null) return string.Empty;
            if (_first == _last && _first is XText only) return only.Value;
            var sb = new StringBuilder();
            foreach (var n in DescendantNodes())
                if (n is XText t) sb.Append(t.Value);
            return sb.ToString();
        }
        // RemoveNodes clears the empty-content flag and Add puts the string back. For "" there is
        // no earlier text to merge into, so OnEmptyStringAdded sets the flag again.
        set
        {
            if (value == null) throw new ArgumentNullException(nameof(value));
            RemoveNodes();
            Add(value);
        }
    }

    public XAttribute? Attribute(XName name)
    {
        foreach (var a in _attributes)
            if (a.Name == name) return a;
        return null;
    }

    public IEnumerable<XAttribute> Attributes() => Attributes(null);

    /// <summary>
    /// The parent check skips attributes already detached by the time the enumerator reaches them.
    /// </summary>
    public IEnumerable<XAttribute> Attributes(XName? name)
    {
        // Iterate over a snapshot so callers can remove attributes while enumerating.
        foreach (var a in _attributes.ToArray())
            if (a._parent == this && (name == null || a.Name == name)) yield return a;
    }

    public IEnumerable<XElement> AncestorsAndSelf() => AncestorsAndSelf(null);

    /// <summary>
    /// Yields this element first, then each ancestor outward, keeping only matches when a name is
    /// given.
    /// </summary>
    public IEnumerable<XElement> AncestorsAndSelf(XName? name)
    {
        for (XElement? e = this; e != null; e = e.Parent)
            if (name == null || e.Name == name) yield return e;
    }

    public IEnumerable<XElement> DescendantsAndSelf() => DescendantsAndSelf(null);

    public IEnumerable<XElement> DescendantsAndSelf(XName? name) =>
        DescendantNodesCore(true).OfType<XElement>().Where(e => name == null || e.Name == name);

    public IEnumerable<XNode> DescendantNodesAndSelf() => DescendantNodesCore(true);

    /// <summary>
    /// Sets, adds or (for a null value) removes the attribute.
    /// </summary>
    public void SetAttributeValue(XName name, object? value)
    {
        // A null value removes any existing attribute. An existing attribute keeps its place and
        // only its value changes, through XmlValue.ToXmlString; a new one is appended through
        // AddAttributeItem.
        var a = Attribute(name);
        if (value == null)
        {
            a?.Remove();
            return;
        }
        if (a != null)
            a.Value = XmlValue.ToXmlString(value);
        else
            AddAttributeItem(new XAttribute(name, value));
    }

    /// <summary>
    /// Sets the value of the first child element with this name, adding it at the end when
    /// missing; a null value removes that child.
    /// </summary>
    public void SetElementValue(XName name, object? value)
    {
        // Only the first direct child with this name is used. A new child goes after the last
        // node, and setting Value on an existing one replaces all of its children, nested elements
        // included.
        var e = Element(name);
        if (value == null)
        {
            e?.Remove();
            return;
        }
        if (e != null)
            e.Value = XmlValue.ToXmlString(value);
        else
            Add(new XElement(name, XmlValue.ToXmlString(value)));
    }

    public void SetValue(object value)
    {
        if (value == null) throw new ArgumentNullException(nameof(value));
        // Goes through the Value setter, so every child node is replaced.
        Value = XmlValue.ToXmlString(value);
    }

    public void RemoveAttributes()
    {
        // Each attribute is detached before the list is cleared, so it can be added elsewhere
        // later without being copied.
        foreach (var a in _attributes) a._parent = null;
        _attributes.Clear();
    }

    public void RemoveAll()
    {
        RemoveAttributes();
        RemoveNodes();
    }

    /// <summary>
    /// The snapshot evaluates a lazy sequence while the old attributes and children are still
    /// attached. RemoveAll then detaches them, so Flatten links any of them back in directly
    /// instead of cloning them.
    /// </summary>
    public void ReplaceAll(object? content)
    {
        var snapshot = Snapshot(content);
        RemoveAll();
        Add(snapshot);
    }

    public void ReplaceAll(params object?[] content) => ReplaceAll((object?)content);

    /// <summary>
    /// Only attributes are removed. The snapshot then goes through the normal content path, so
    /// non-attribute items are appended after the existing children.
    /// </summary>
    public void ReplaceAttributes(object? content)
    {
        var snapshot = Snapshot(content);
        RemoveAttributes();
        Add(snapshot);
    }

    public void ReplaceAttributes(params object?[] content) => ReplaceAttributes((object?)content);

    /// <summary>
    /// A string is also IEnumerable, so it is excluded here to stay one text item rather than a
    /// list of characters.
    /// </summary>
    private static object? Snapshot(object? content) =>
        content is System.Collections.IEnumerable seq and not string
            ? seq.Cast<object?>().ToList()
            : content;

    /// <summary>
    /// A deep, detached copy of this element.
    /// </summary>
    public XElement Clone() => new(this);

    /// <summary>
    /// An unbound default namespace gives XNamespace.None instead of null.
    /// </summary>
    public XNamespace GetDefaultNamespace() => GetNamespaceOfPrefixCore(string.Empty) ?? XNamespace.None;

    public XNamespace? GetNamespaceOfPrefix(string prefix)
    {
        // The reserved xml and xmlns prefixes are answered without looking at any declaration; an
        // empty prefix is refused here and is served by GetDefaultNamespace.
        if (prefix == null) throw new ArgumentNullException(nameof(prefix));
        if (prefix.Length == 0) throw new ArgumentException("The prefix must not be empty.", nameof(prefix));
        if (prefix == "xml") return XNamespace.Xml;
        if (prefix == "xmlns") return XNamespace.Xmlns;
        return GetNamespaceOfPrefixCore(prefix);
    }

    /// <summary>
    /// Returns the first match walking outward, so the nearest declaration wins. A declaration
    /// attribute in no namespace binds the empty prefix, and otherwise its local name is the
    /// prefix, so xmlns:w="u" answers w with u.
    /// </summary>
    private XNamespace? GetNamespaceOfPrefixCore(string prefix)
    {
        for (XElement? e = this; e != null; e = e.Parent)
        {
            foreach (var a in e._attributes)
            {
                if (!a.IsNamespaceDeclaration) continue;
                var declared = a.Name.Namespace == XNamespace.None ? string.Empty : a.Name.LocalName;
                if (declared == prefix) return XNamespace.Get(a.Value);
            }
        }
        return null;
    }

    /// <summary>
    /// The nearest in-scope prefix bound to the namespace (not shadowed by a closer declaration of
    /// the same prefix), or null; "xml" for the XML namespace.
    /// </summary>
    public string? GetPrefixOfNamespace(XNamespace ns)
    {
        if (ns == null) throw new ArgumentNullException(nameof(ns));
        return GetPrefixOfNamespaceCore(ns, allowDefault: false);
    }

    /// <summary>
    /// The seen set records each prefix at its nearest declaration, so outer declarations of that
    /// prefix are ignored. If the child has xmlns:a="u2" and the parent xmlns:a="u1", asking for u1
    /// marks a at the child, skips the parent's a and returns null. The empty prefix is returned
    /// only with allowDefault, but it is marked as seen either way.
    /// </summary>
    internal string? GetPrefixOfNamespaceCore(XNamespace ns, bool allowDefault)
    {
        if (ns == XNamespace.Xml) return "xml";
        if (ns == XNamespace.Xmlns) return "xmlns";
        var seen = new HashSet<string>();
        for (XElement? e = this; e != null; e = e.Parent)
        {
            foreach (var a in e._attributes)
            {
                if (!a.IsNamespaceDeclaration) continue;
                var prefix = a.Name.Namespace == XNamespace.None ? string.Empty : a.Name.LocalName;
                if (!seen.Add(prefix)) continue;
                if (a.Value == ns.NamespaceName && (allowDefault || prefix.Length > 0)) return prefix;
            }
        }
        return null;
    }

    private protected override void AddAttributeItem(XAttribute attribute)
    {
        // The name is checked before the parent link is set, so a rejected attribute is left
        // unchanged.
        if (Attribute(attribute.Name) != null)
            throw new InvalidOperationException($"Duplicate attribute {attribute.Name}.");
        attribute._parent = this;
        _attributes.Add(attribute);
    }

    /// <summary>
    /// List.Remove leaves the list unchanged when the attribute is not in it, but _parent is
    /// cleared either way.
    /// </summary>
    internal void RemoveAttribute(XAttribute attribute)
    {
        _attributes.Remove(attribute);
        attribute._parent = null;
    }

    /// <summary>
    /// These XContainer hooks keep _hasEmptyContent in step: adding empty text with no text before
    /// it sets the flag, and RemoveNodes clears it.
    /// </summary>
    private protected override void OnEmptyStringAdded() => _hasEmptyContent = true;

    private protected override void OnNodesRemoved() => _hasEmptyContent = false;

    /// <summary>
    /// Lets other code in the assembly force the empty-pair form without adding text.
    /// </summary>
    internal void MarkNonEmpty() => _hasEmptyContent = true;

    internal override XNode CloneNode() => new XElement(this);

    internal override bool DeepEqualsCore(XNode other)
    {
        // The name, the attribute count, each attribute's name and value at the same position, and
        // the children pairwise must all match. Attribute order therefore matters, while
        // _hasEmptyContent is not compared.
        if (other is not XElement e || e._name != _name || e._attributes.Count != _attributes.Count) return false;
        for (var i = 0; i < _attributes.Count; i++)
            if (_attributes[i].Name != e._attributes[i].Name || _attributes[i].Value != e._attributes[i].Value) return false;
        XNode? a = _first, b = e._first;
        while (a != null && b != null)
        {
            if (!a.DeepEqualsCore(b)) return false;
            a = a._next;
            b = b._next;
        }
        return a == null && b == null;
    }

    /// <summary>
    /// Hashes the same parts DeepEqualsCore compares, in the same order, so equal elements hash
    /// equally.
    /// </summary>
    internal override int DeepHashCore()
    {
        var h = new HashCode();
        h.Add(_name);
        foreach (var a in _attributes)
        {
            h.Add(a.Name);
            h.Add(a.Value);
        }
        for (var n = _first; n != null; n = n._next) h.Add(n.DeepHashCore());
        return h.ToHashCode();
    }

    public override void WriteTo(XmlWriter writer) => XmlTreeWriter.WriteElement(writer, this);

    public static XElement Load(string uri) => Load(uri, LoadOptions.None);

    public static XElement Load(string uri, LoadOptions options)
    {
        using var r = XmlReader.Create(uri, XmlTreeReader.Settings(options));
        return Load(r, options);
    }

    public static XElement Load(Stream stream) => Load(stream, LoadOptions.None);

    public static XElement Load(Stream stream, LoadOptions options)
    {
        using var r = XmlReader.Create(stream, XmlTreeReader.Settings(options));
        return Load(r, options);
    }

    public static XElement Load(TextReader textReader) => Load(textReader, LoadOptions.None);

    public static XElement Load(TextReader textReader, LoadOptions options)
    {
        using var r = XmlReader.Create(textReader, XmlTreeReader.Settings(options));
        return Load(r, options);
    }

    public static XElement Load(XmlReader reader) => Load(reader, LoadOptions.None);

    public static XElement Load(XmlReader reader, LoadOptions options)
    {
        if (reader == null) throw new ArgumentNullException(nameof(reader));
        // MoveToContent skips leading whitespace, comments, processing instructions and the
        // declaration; anything other than an element start then throws.
        if (reader.MoveToContent() != XmlNodeType.Element)
            throw new InvalidOperationException($"The XmlReader should be on an element, not on {reader.NodeType}.");
        var e = XmlTreeReader.ReadElement(reader);
        // Leave the reader after the element, as a subtree read would.
        reader.MoveToContent();
        return e;
    }

    public static XElement Parse(string text) => Parse(text, LoadOptions.None);

    public static XElement Parse(string text, LoadOptions options)
    {
        using var sr = new StringReader(text);
        return Load(sr, options);
    }

    public void Save(string fileName) => Save(fileName, SaveOptions.None);

    public void Save(string fileName, SaveOptions options)
    {
        // File and stream saves always use UTF-8, while the TextWriter overload passes null and
        // lets the writer's own encoding apply.
        using var w = XmlWriter.Create(fileName, XmlTreeWriter.Settings(options, Encoding.UTF8));
        Save(w);
    }

    public void Save(Stream stream) => Save(stream, SaveOptions.None);

    public void Save(Stream stream, SaveOptions options)
    {
        using var w = XmlWriter.Create(stream, XmlTreeWriter.Settings(options, Encoding.UTF8));
        Save(w);
    }

    public void Save(TextWriter textWriter) => Save(textWriter, SaveOptions.None);

    public void Save(TextWriter textWriter, SaveOptions options)
    {
        using var w = XmlWriter.Create(textWriter, XmlTreeWriter.Settings(options, null));
        Save(w);
    }

    /// <summary>
    /// The element is wrapped in a document start and end, so it is written as a complete document.
    /// </summary>
    public void Save(XmlWriter writer)
    {
        writer.WriteStartDocument();
        WriteTo(writer);
        writer.WriteEndDocument();
    }

    public static explicit operator string?(XElement? element) => element?.Value;

    /// <summary>
    /// Lowercasing first lets "True" or "FALSE" parse, since XmlConvert.ToBoolean accepts only
    /// true, false, 1 and 0 in lower case.
    /// </summary>
    public static explicit operator bool(XElement element) => XmlConvert.ToBoolean(Required(element).Value.ToLowerInvariant());

    /// <summary>
    /// Each nullable cast maps a null element to null and otherwise defers to the matching plain
    /// cast; the plain casts throw ArgumentNullException through Required.
    /// </summary>
    public static explicit operator bool?(XElement? element) => element == null ? null : (bool)element;

    public static explicit operator int(XElement element) => XmlConvert.ToInt32(Required(element).Value);

    public static explicit operator int?(XElement? element) => element == null ? null : (int)element;

    public static explicit operator uint(XElement element) => XmlConvert.ToUInt32(Required(element).Value);

    public static explicit operator uint?(XElement? element) => element == null ? null : (uint)element;

    public static explicit operator long(XElement element) => XmlConvert.ToInt64(Required(element).Value);

    public static explicit operator long?(XElement? element) => element == null ? null : (long)element;

    public static explicit operator ulong(XElement element) => XmlConvert.ToUInt64(Required(element).Value);

    public static explicit operator ulong?(XElement? element) => element == null ? null : (ulong)element;

    public static explicit operator float(XElement element) => XmlConvert.ToSingle(Required(element).Value);

    public static explicit operator float?(XElement? element) => element == null ? null : (float)element;

    public static explicit operator double(XElement element) => XmlConvert.ToDouble(Required(element).Value);

    public static explicit operator double?(XElement? element) => element == null ? null : (double)element;

    public static explicit operator decimal(XElement element) => XmlConvert.ToDecimal(Required(element).Value);

    public static explicit operator decimal?(XElement? element) => element == null ? null : (decimal)element;

    public static explicit operator DateTime(XElement element) => XmlValue.ToDateTime(Required(element).Value);

    public static explicit operator DateTime?(XElement? element) => element == null ? null : (DateTime)element;

    public static explicit operator DateTimeOffset(XElement element) => XmlConvert.ToDateTimeOffset(Required(element).Value);

    public static explicit operator DateTimeOffset?(XElement? element) => element == null ? null : (DateTimeOffset)element;

    public static explicit operator TimeSpan(XElement element) => XmlConvert.ToTimeSpan(Required(element).Value);

    public static explicit operator TimeSpan?(XElement? element) => element == null ? null : (TimeSpan)element;

    public static explicit operator Guid(XElement element) => XmlConvert.ToGuid(Required(element).Value);

    public static explicit operator Guid?(XElement? element) => element == null ? null : (Guid)element;

    private static XElement Required(XElement element) => element ?? throw new ArgumentNullException(nameof(element));

    /// <summary>
    /// These forward the read-only interface to the public members, so both views behave the same.
    /// </summary>
    IReadOnlyXAttribute? IReadOnlyXElement.FirstAttribute => FirstAttribute;
    IReadOnlyXAttribute? IReadOnlyXElement.LastAttribute => LastAttribute;
    IReadOnlyXAttribute? IReadOnlyXElement.Attribute(XName name) => Attribute(name);
    IEnumerable<IReadOnlyXAttribute> IReadOnlyXElement.Attributes() => Attributes();
    IEnumerable<IReadOnlyXAttribute> IReadOnlyXElement.Attributes(XName? name) => Attributes(name);
    IEnumerable<IReadOnlyXElement> IReadOnlyXElement.AncestorsAndSelf() => AncestorsAndSelf();
    IEnumerable<IReadOnlyXElement> IReadOnlyXElement.AncestorsAndSelf(XName? name) => AncestorsAndSelf(name);
    IEnumerable<IReadOnlyXElement> IReadOnlyXElement.DescendantsAndSelf() => DescendantsAndSelf();
    IEnumerable<IReadOnlyXElement> IReadOnlyXElement.DescendantsAndSelf(XName? name) => DescendantsAndSelf(name);
    IEnumerable<IReadOnlyXNode> IReadOnlyXElement.DescendantNodesAndSelf() => DescendantNodesAndSelf();
}
