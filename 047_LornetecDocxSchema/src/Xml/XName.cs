/*
 * Represents an expanded name that is created only through a namespace's interning table, so each
 * namespace and local-name pair maps to one object. Equality and the == operators therefore
 * compare references, while ordering and text use the expanded "{namespace}local" form.
 */
namespace Lornetec.Xml;

/// <summary>
/// An expanded XML name (namespace plus local name). Names are interned per namespace, so equal
/// names are the same object.
/// </summary>
public sealed class XName : IEquatable<XName>, IComparable<XName>
{
    internal XName(XNamespace ns, string localName)
    {
        Namespace = ns;
        LocalName = localName;
    }

    public string LocalName { get; }

    public XNamespace Namespace { get; }

    public string NamespaceName => Namespace.NamespaceName;

    /// <summary>
    /// Accepts "local" or the expanded form "{namespace}local".
    /// </summary>
    public static XName Get(string expandedName)
    {
        if (expandedName == null) throw new ArgumentNullException(nameof(expandedName));
        // For "{urn:a}b" the last '}' is at index 6, giving namespace "urn:a" and local name "b".
        // A missing '}' (end -1), an empty namespace as in "{}b" (end 1) and a '}' with nothing
        // after it are all rejected.
        if (expandedName.Length > 0 && expandedName[0] == '{')
        {
            var end = expandedName.LastIndexOf('}');
            if (end <= 1 || end == expandedName.Length - 1)
                throw new ArgumentException($"'{expandedName}' is not a valid expanded name", nameof(expandedName));
            return XNamespace.Get(expandedName.Substring(1, end - 1)).GetName(expandedName.Substring(end + 1));
        }
        // Text that does not start with '{' is a local name in the empty namespace.
        return XNamespace.None.GetName(expandedName);
    }

    public static XName Get(string localName, string namespaceName) => XNamespace.Get(namespaceName).GetName(localName);

    /// <summary>
    /// A null string converts to a null name instead of throwing.
    /// </summary>
    public static implicit operator XName(string expandedName) => expandedName == null ? null! : Get(expandedName);

    public static bool operator ==(XName? left, XName? right) => ReferenceEquals(left, right);

    public static bool operator !=(XName? left, XName? right) => !ReferenceEquals(left, right);

    public bool Equals(XName? other) => ReferenceEquals(this, other);

    public override bool Equals(object? obj) => ReferenceEquals(this, obj);

    /// <summary>
    /// Equal names are one object, so combining namespace and local name always gives them equal
    /// hashes.
    /// </summary>
    public override int GetHashCode() => HashCode.Combine(Namespace, LocalName);

    /// <summary>
    /// Ordinal comparison of the expanded text; a null name sorts before any name.
    /// </summary>
    public int CompareTo(XName? other) =>
        other == null ? 1 : string.CompareOrdinal(ToString(), other.ToString());

    public override string ToString() =>
        Namespace.NamespaceName.Length == 0 ? LocalName : "{" + Namespace.NamespaceName + "}" + LocalName;
}
