/*
 * Represents an XML comment whose text can never be null. Copying, deep comparison, hashing and
 * writing all work from the one stored string.
 */
using System.Xml;

namespace Lornetec.Xml;

public class XComment : XNode
{
    private string _value;

    public XComment(string value)
    {
        _value = value ?? throw new ArgumentNullException(nameof(value));
    }

    public XComment(XComment other) : this(other.Value)
    {
    }

    public override XmlNodeType NodeType => XmlNodeType.Comment;

    public string Value
    {
        get => _value;
        set => _value = value ?? throw new ArgumentNullException(nameof(value));
    }

    public override void WriteTo(XmlWriter writer) => writer.WriteComment(_value);

    internal override XNode CloneNode() => new XComment(this);

    internal override bool DeepEqualsCore(XNode other) => other is XComment c && c._value == _value;

    /// <summary>
    /// Mixing in the type keeps a comment's hash apart from other node kinds that hold the same
    /// string.
    /// </summary>
    internal override int DeepHashCore() => HashCode.Combine(typeof(XComment), _value);
}
