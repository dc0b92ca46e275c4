/*
 * Holds a processing instruction as a target and data pair, both checked for null on construction.
 * It writes itself back through an XmlWriter and compares and hashes by those two strings, so
 * clones are deep-equal to their source.
 */
using System.Xml;

namespace Lornetec.Xml;

public class XProcessingInstruction : XNode
{
    public XProcessingInstruction(string target, string data)
    {
        Target = target ?? throw new ArgumentNullException(nameof(target));
        Data = data ?? throw new ArgumentNullException(nameof(data));
    }

    /// <summary>
    /// Copies both strings through the main constructor, so its null checks run again.
    /// </summary>
    public XProcessingInstruction(XProcessingInstruction other) : this(other.Target, other.Data)
    {
    }

    public string Target { get; set; }

    public string Data { get; set; }

    public override XmlNodeType NodeType => XmlNodeType.ProcessingInstruction;

    public override void WriteTo(XmlWriter writer) => writer.WriteProcessingInstruction(Target, Data);

    internal override XNode CloneNode() => new XProcessingInstruction(this);

    internal override bool DeepEqualsCore(XNode other) =>
        other is XProcessingInstruction p && p.Target == Target && p.Data == Data;

    internal override int DeepHashCore() => HashCode.Combine(Target, Data);
}
