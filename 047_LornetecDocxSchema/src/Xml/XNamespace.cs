/*
 * Interns namespaces in one process-wide concurrent table keyed by URI, and each namespace interns
 * its own names. Lookups of the same text from any thread therefore return the same object.
 * XName.Get and the + operator both go through GetName, which checks that the local name is a
 * valid NCName before caching it.
 */
using System.Collections.Concurrent;

namespace Lornetec.Xml;

/// <summary>
/// An XML namespace. Instances are interned, so two namespaces with the same URI are the same
/// object and compare equal by reference.
/// </summary>
public sealed class XNamespace : IEquatable<XNamespace>
{
    internal const string XmlUri = "http://www.w3.org/XML/1998/namespace";
    internal const string XmlnsUri = "http://www.w3.org/2000/xmlns/";

    /// <summary>
    /// Static initializers run in textual order, so this table must stay above None, Xml and Xmlns,
    /// whose initializers call Get.
    /// </summary>
    private static readonly ConcurrentDictionary<string, XNamespace> Namespaces = new(StringComparer.Ordinal);

    /// <summary>
    /// Per-namespace cache of names; keys are ordinal, so "A" and "a" are different names.
    /// </summary>
    private readonly ConcurrentDictionary<string, XName> _names = new(StringComparer.Ordinal);

    private XNamespace(string namespaceName)
    {
        NamespaceName = namespaceName;
    }

    public string NamespaceName { get; }

    public static XNamespace None { get; } = Get(string.Empty);

    public static XNamespace Xml { get; } = Get(XmlUri);

    public static XNamespace Xmlns { get; } = Get(XmlnsUri);

    public static XNamespace Get(string namespaceName)
    {
        if (namespaceName == null) throw new ArgumentNullException(nameof(namespaceName));
        // Under contention GetOrAdd may run the factory twice, but only one instance is stored and
        // handed to every caller, which keeps reference equality sound.
        return Namespaces.GetOrAdd(namespaceName, static n => new XNamespace(n));
    }

    public XName GetName(string localName)
    {
        if (localName == null) throw new ArgumentNullException(nameof(localName));
        // VerifyNCName throws for an empty local name or one that is not a valid NCName, such as
        // "a:b", so such names are never cached.
        return _names.GetOrAdd(localName, l => new XName(this, System.Xml.XmlConvert.VerifyNCName(l)));
    }

    public static implicit operator XNamespace(string namespaceName) =>
        namespaceName == null ? null! : Get(namespaceName);

    public static XName operator +(XNamespace ns, string localName)
    {
        if (ns == null) throw new ArgumentNullException(nameof(ns));
        return ns.GetName(localName);
    }

    public static bool operator ==(XNamespace? left, XNamespace? right) => ReferenceEquals(left, right);

    public static bool operator !=(XNamespace? left, XNamespace? right) => !ReferenceEquals(left, right);

    public bool Equals(XNamespace? other) => ReferenceEquals(this, other);

    public override bool Equals(object? obj) => ReferenceEquals(this, obj);

    /// <summary>
    /// Hashes the URI text; this agrees with reference equality because each URI has a single
    /// instance.
    /// </summary>
    public override int GetHashCode() => NamespaceName.GetHashCode();

    public override string ToString() => NamespaceName;
}
