/*
 * Base type for one style property element: it stores the element name, its attributes keyed by
 * name and its child elements, and can rebuild them as an XElement. Attributes in the class's own
 * namespace are dropped on construction and skipped again when children are compared or hashed, so
 * they never affect equality. Equality needs the same runtime type, the same attribute name and
 * value pairs, and children whose remaining attributes match by position. GetHashCode mixes the
 * same parts, and subclasses supply Merge for combining two properties.
 */
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Styles;

public abstract class StyleProperty : IEquatable<StyleProperty?>
{
    /// <summary>
    /// Attributes in this namespace are excluded from the stored attributes, from child comparison
    /// and from the hash.
    /// </summary>
    private static readonly XNamespace LornetecXmlNameSpace =
        (XNamespace)"https://vendor.example/2022/docx";

    protected readonly IDictionary<XName, IReadOnlyXAttribute> _attributes;

    protected IEnumerable<IReadOnlyXElement> Children { get; }

    public XName XName { get; }

    public IEnumerable<IReadOnlyXAttribute> Attributes => _attributes.Values;

    protected StyleProperty(
        XName name,
        IEnumerable<IReadOnlyXAttribute>? attributes = null,
        IEnumerable<IReadOnlyXElement>? children = null)
    {
        XName = name;
        // Filtering runs before ToDictionary, so only a repeated name among the kept attributes
        // makes it throw; null input gives an empty dictionary.
        _attributes =
            attributes?
                .Where(
                    a =>
                        !LornetecXmlNameSpace.Equals(a.Name.Namespace))
                .ToDictionary(
                    a => a.Name,
                    a => a)
            ?? new Dictionary<XName, IReadOnlyXAttribute>();
        Children = children ?? new List<IReadOnlyXElement>();
    }

    public virtual IReadOnlyXAttribute? Attribute(XName name)
        => _attributes.ValueOrDefault(name);

    /// <summary>
    /// Built from the filtered dictionary, so dropped namespace attributes are not written back,
    /// while children are emitted as passed in.
    /// </summary>
    public virtual XElement ToXElement()
        => new XElement(XName, _attributes.Values.ToArray(), Children.ToArray());

    internal abstract StyleProperty Merge(StyleProperty other);

    public virtual bool Equals(StyleProperty? other)
    {
        if (other == null)
        {
            return false;
        }

        if (ReferenceEquals(this, other))
        {
            return true;
        }

        // The runtime type must match exactly, so a subclass instance never equals a base instance
        // with identical XML.
        return GetType() == other.GetType()
            // Check for equality of the attributes
            && IsEqualAttributes(other)
            // Check for equality of the children
            && IsEqualChildren(other);
    }

    public override bool Equals(object? obj) => Equals(obj as StyleProperty);

    public override int GetHashCode()
    {
        var typeHash = GetType().GetHashCode();

        // Sorting by local name keeps the hash independent of dictionary order; each attribute
        // contributes its local name hash XOR its value hash.
        var stylePropertyHash = _attributes.Keys
            .OrderBy(n => n.LocalName)
            .Select(n => _attributes[n])
            .Select(
                a => a.Name.LocalName.GetHashCode() ^ a.Value.GetHashCode());

        // Only the children's attributes feed the hash, matching what CompareXmlWithoutChildren
        // checks.
        var specialPropertyAttributesHash = Children
            .SelectMany(child => child.Attributes())
            .Where(a => a.Name.Namespace != LornetecXmlNameSpace)
            .Select(
                a => a.Name.LocalName.GetHashCode() ^ a.Value.GetHashCode());

        var hash = Enumerable.Empty<int>()
            .Concat(new[] { typeHash })
            .Concat(stylePropertyHash)
            .Concat(specialPropertyAttributesHash) // Ignore other irrelevant stuff.
            .CombineHashes();
        return hash;
    }

    /// <summary>
    /// The static object.Equals settles the cases where either side is null, then calls the virtual
    /// Equals.
    /// </summary>
    public static bool operator ==(StyleProperty? lhs, StyleProperty? rhs)
        => Equals(lhs, rhs);

    public static bool operator !=(StyleProperty? lhs, StyleProperty? rhs)
        => !Equals(lhs, rhs);

    private bool IsEqualAttributes(StyleProperty a)
    {
        // Exactly one side empty means unequal, and both empty means equal.
        if (_attributes.IsNullOrEmpty() ^ a._attributes.IsNullOrEmpty())
        {
            return false;
        }

        if (_attributes.IsNullOrEmpty() && a._attributes.IsNullOrEmpty())
        {
            return true;
        }

        var keys = _attributes.Keys.ToList();
        var keys2 = a._attributes.Keys.ToList();
        // Equal counts plus every key found with the same value proves the sets match; for example
        // {val=1} against {val=1, x=2} fails here on count.
        if (keys.Count != keys2.Count)
        {
            return false;
        }

        foreach (var attrName in keys)
        {
            if (!a._attributes.TryGetValue(attrName, out var attr))
            {
                return false;
            }

            if (attr.Value != _attributes[attrName].Value)
            {
                return false;
            }
        }

        return true;
    }

    private bool IsEqualChildren(StyleProperty a)
    {
        if (Children.IsNullOrEmpty() ^ a.Children.IsNullOrEmpty())
        {
            return false;
        }

        if (Children.IsNullOrEmpty() && a.Children.IsNullOrEmpty())
        {
            return true;
        }

        // Children pair up by position after the count check, so neither side of a pair is null
        // here, and reordered children make two properties unequal.
        return (Children.Count() == a.Children.Count()
            && Children.ZipLongest(a.Children).All(pair =>
                pair is { Item1: not null, Item2: not null }
                && CompareXmlWithoutChildren(pair.Item1, pair.Item2)));
    }

    /// <summary>
    /// Only the attributes are compared, sorted by local name so their order is ignored; element
    /// names and nested elements are not checked.
    /// </summary>
    private static bool CompareXmlWithoutChildren(
        IReadOnlyXElement a,
        IReadOnlyXElement b)
    {
        var from =
            a.Attributes()
                .Where(a => a.Name.Namespace != LornetecXmlNameSpace)
                .OrderBy(n => n.Name.LocalName).ToList();
        var to =
            b.Attributes()
                .Where(a => a.Name.Namespace != LornetecXmlNameSpace)
                .OrderBy(n => n.Name.LocalName).ToList();

        if (from.Count != to.Count)
        {
            return false;
        }

        return EnumerableExtensions.Zip(from, to)
            .All(
                pair => pair.Item1.Name == pair.Item2.Name
                    && pair.Item1.Value == pair.Item2.Value);
    }
}
