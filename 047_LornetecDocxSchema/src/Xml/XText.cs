/*
 * Holds a text node's string, which the constructor and setter both reject as null. The node
 * writes as whitespace when it sits directly under a document and as escaped content otherwise.
 * XCData reuses the value, equality and hashing, but writes a CDATA section.
 */
using System.Xml;

namespace Lornetec.Xml;

/// <summary>
/// A text node.
/// </summary>
public class XText : XNode
{
    private string _value;

    public XText(string value)
    {
        _value = value ?? throw new ArgumentNullException(nameof(value));
    }

    public XText(XText other) : this(other.Value)
    {
    }

    public override XmlNodeType NodeType => XmlNodeType.Text;

    public string Value
    {
        get => _value;
        set => _value = value ?? throw new ArgumentNullException(nameof(value));
    }

    public override void WriteTo(XmlWriter writer)
    {
        // Text directly under a document can only be whitespace.
        if (_parent is XDocument)
            writer.WriteWhitespace(_value);
        else
            writer.WriteString(_value);
    }

    internal override XNode CloneNode() => new XText(this);

    /// <summary>
    /// Matching exact runtime types keeps an XText and an XCData with the same value unequal. The
    /// hash mixes in the type so it agrees with that.
    /// </summary>
    internal override bool DeepEqualsCore(XNode other) =>
        other.GetType() == GetType() && ((XText)other)._value == _value;

    internal override int DeepHashCore() => HashCode.Combine(GetType(), _value);
}

/// <summary>
/// A CDATA section; never merged with neighbouring text.
/// </summary>
public class XCData : XText
{
    public XCData(string value) : base(value)
    {
    }

    public XCData(XCData other) : base(other)
    {
    }

    public override XmlNodeType NodeType => XmlNodeType.CDATA;

    public override void WriteTo(XmlWriter writer) => writer.WriteCData(Value);

    internal override XNode CloneNode() => new XCData(this);
}
