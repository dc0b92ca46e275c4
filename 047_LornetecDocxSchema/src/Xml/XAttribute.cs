/*
 * Models one name-value attribute of an element and keeps its value as an XML string. The
 * constructor and SetValue convert any object through XmlValue.ToXmlString, and the explicit casts
 * parse the string back with XmlConvert or XmlValue. The attribute reaches its element only
 * through the inherited _parent field. Sibling navigation, Remove and the prefix chosen by
 * ToString all read that element's state. So a detached attribute has no siblings, makes Remove
 * throw, and gets no prefix from an element when written.
 */
using System.Xml;

namespace Lornetec.Xml;

/// <summary>
/// An attribute of an element. Namespace declarations are attributes too: "xmlns" (default) or
/// any name in the xmlns namespace.
/// </summary>
public class XAttribute : XObject, IReadOnlyXAttribute
{
    /// <summary>
    /// Both constructors and the Value setter reject null input before anything is stored here.
    /// </summary>
    private string _value;

    /// <summary>
    /// Name is checked before value, so if both are null the exception names "name".
    /// </summary>
    public XAttribute(XName name, object value)
    {
        Name = name ?? throw new ArgumentNullException(nameof(name));
        if (value == null) throw new ArgumentNullException(nameof(value));
        _value = XmlValue.ToXmlString(value);
    }

    /// <summary>
    /// Copies only the name and the stored string and sets no parent. Clone relies on this to
    /// produce a detached attribute.
    /// </summary>
    public XAttribute(XAttribute other)
    {
        if (other == null) throw new ArgumentNullException(nameof(other));
        Name = other.Name;
        _value = other._value;
    }

    /// <summary>
    /// Array.Empty returns one cached instance, so repeated reads allocate nothing.
    /// </summary>
    public static IEnumerable<XAttribute> EmptySequence => Array.Empty<XAttribute>();

    public XName Name { get; }

    public override XmlNodeType NodeType => XmlNodeType.Attribute;

    public string Value
    {
        get => _value;
        // Stores the string as given, without the ToXmlString conversion that SetValue applies.
        set => _value = value ?? throw new ArgumentNullException(nameof(value));
    }

    /// <summary>
    /// Worked cases: xmlns:w14 is in the Xmlns namespace, so true. A bare "xmlns" in no namespace
    /// is the default declaration, so also true. A local name "xmlns" in any other namespace gives
    /// false.
    /// </summary>
    public bool IsNamespaceDeclaration =>
        Name.Namespace == XNamespace.Xmlns || (Name.Namespace == XNamespace.None && Name.LocalName == "xmlns");

    public XAttribute? NextAttribute => Sibling(+1);

    public XAttribute? PreviousAttribute => Sibling(-1);

    /// <summary>
    /// step is +1 or -1 and is applied to this attribute's position in the parent's list. Example
    /// with three attributes: the last is at index 2, and 2+1 is 3, which is out of range, so
    /// NextAttribute is null. The first attribute's PreviousAttribute works out to -1, which is
    /// also null.
    /// </summary>
    private XAttribute? Sibling(int step)
    {
        if (_parent is not XElement parent) return null;
        var i = parent._attributes.IndexOf(this) + step;
        return i >= 0 && i < parent._attributes.Count ? parent._attributes[i] : null;
    }

    /// <summary>
    /// Detaches the attribute from its element; throws when it has none.
    /// </summary>
    public void Remove()
    {
        if (_parent is not XElement parent) throw new InvalidOperationException("The parent is missing.");
        parent.RemoveAttribute(this);
    }

    public void SetValue(object value)
    {
        // Null is rejected before conversion. The converted string then passes through the Value
        // setter, so that setter's null check also covers the conversion result.
        if (value == null) throw new ArgumentNullException(nameof(value));
        Value = XmlValue.ToXmlString(value);
    }

    /// <summary>
    /// A detached copy of this attribute.
    /// </summary>
    public XAttribute Clone() => new(this);

    public override string ToString()
    {
        using var sw = new StringWriter(System.Globalization.CultureInfo.InvariantCulture);
        // ConformanceLevel.Fragment lets the writer emit a lone attribute with no enclosing
        // element. The inner using block closes the writer first, so its output reaches sw before
        // sw is read.
        using (var w = XmlWriter.Create(sw, new XmlWriterSettings { ConformanceLevel = ConformanceLevel.Fragment }))
        {
            // An empty namespace name is passed as null, so an attribute in no namespace is
            // written unqualified.
            w.WriteAttributeString(GetPrefix(), Name.LocalName, Name.NamespaceName.Length == 0 ? null : Name.NamespaceName, _value);
        }
        return sw.ToString().Trim();
    }

    private string? GetPrefix()
    {
        // No namespace gives no prefix, and the xmlns namespace always gives "xmlns". Any other
        // namespace takes the prefix the parent element reports, or null when the attribute is
        // detached.
        if (Name.Namespace == XNamespace.None) return null;
        if (Name.Namespace == XNamespace.Xmlns) return "xmlns";
        return (_parent as XElement)?.GetPrefixOfNamespace(Name.Namespace);
    }

    /// <summary>
    /// A missing attribute casts to null instead of throwing, which suits optional attributes.
    /// </summary>
    public static explicit operator string?(XAttribute? attribute) => attribute?._value;

    /// <summary>
    /// Lower-casing first lets "True" or "FALSE" parse. XmlConvert.ToBoolean on its own accepts
    /// only lower-case true and false, or 1 and 0.
    /// </summary>
    public static explicit operator bool(XAttribute attribute) => XmlConvert.ToBoolean(Required(attribute)._value.ToLowerInvariant());

    /// <summary>
    /// Each nullable cast maps a null attribute to null and otherwise defers to the non-nullable
    /// cast. The non-nullable form throws ArgumentNullException through Required on null and lets
    /// XmlConvert throw on bad text. Example: "12" gives 12, while "1.5" makes ToInt32 throw
    /// FormatException.
    /// </summary>
    public static explicit operator bool?(XAttribute? attribute) => attribute == null ? null : (bool)attribute;

    public static explicit operator int(XAttribute attribute) => XmlConvert.ToInt32(Required(attribute)._value);

    public static explicit operator int?(XAttribute? attribute) => attribute == null ? null : (int)attribute;

    public static explicit operator uint(XAttribute attribute) => XmlConvert.ToUInt32(Required(attribute)._value);

    public static explicit operator uint?(XAttribute? attribute) => attribute == null ? null : (uint)attribute;

    public static explicit operator long(XAttribute attribute) => XmlConvert.ToInt64(Required(attribute)._value);

    public static explicit operator long?(XAttribute? attribute) => attribute == null ? null : (long)attribute;

    public static explicit operator ulong(XAttribute attribute) => XmlConvert.ToUInt64(Required(attribute)._value);

    public static explicit operator ulong?(XAttribute? attribute) => attribute == null ? null : (ulong)attribute;

    public static explicit operator float(XAttribute attribute) => XmlConvert.ToSingle(Required(attribute)._value);

    public static explicit operator float?(XAttribute? attribute) => attribute == null ? null : (float)attribute;

    public static explicit operator double(XAttribute attribute) => XmlConvert.ToDouble(Required(attribute)._value);

    public static explicit operator double?(XAttribute? attribute) => attribute == null ? null : (double)attribute;

    public static explicit operator decimal(XAttribute attribute) => XmlConvert.ToDecimal(Required(attribute)._value);

    public static explicit operator decimal?(XAttribute? attribute) => attribute == null ? null : (decimal)attribute;

    /// <summary>
    /// Unlike the neighbouring casts, DateTime is parsed by XmlValue.ToDateTime rather than
    /// XmlConvert.
    /// </summary>
    public static explicit operator DateTime(XAttribute attribute) => XmlValue.ToDateTime(Required(attribute)._value);

    public static explicit operator DateTime?(XAttribute? attribute) => attribute == null ? null : (DateTime)attribute;

    public static explicit operator DateTimeOffset(XAttribute attribute) => XmlConvert.ToDateTimeOffset(Required(attribute)._value);

    public static explicit operator DateTimeOffset?(XAttribute? attribute) => attribute == null ? null : (DateTimeOffset)attribute;

    public static explicit operator TimeSpan(XAttribute attribute) => XmlConvert.ToTimeSpan(Required(attribute)._value);

    public static explicit operator TimeSpan?(XAttribute? attribute) => attribute == null ? null : (TimeSpan)attribute;

    public static explicit operator Guid(XAttribute attribute) => XmlConvert.ToGuid(Required(attribute)._value);

    public static explicit operator Guid?(XAttribute? attribute) => attribute == null ? null : (Guid)attribute;

    /// <summary>
    /// Because of nameof, the exception from any non-nullable cast names its operand "attribute".
    /// </summary>
    private static XAttribute Required(XAttribute attribute) => attribute ?? throw new ArgumentNullException(nameof(attribute));

    /// <summary>
    /// These explicit members give the read-only interface the writable parent and siblings, typed
    /// as their read-only views.
    /// </summary>
    IReadOnlyXElement? IReadOnlyXAttribute.Parent => Parent;
    IReadOnlyXAttribute? IReadOnlyXAttribute.NextAttribute => NextAttribute;
    IReadOnlyXAttribute? IReadOnlyXAttribute.PreviousAttribute => PreviousAttribute;
}
