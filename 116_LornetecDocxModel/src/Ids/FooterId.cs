using Lornetec.Xml;
using Lornetec.Docx.Model.Runners;
using Lornetec.Docx.Schema;
#nullable enable
namespace Lornetec.Docx.Model.Ids;

public sealed record FooterId(string Id)
{
    public string Id { get; init; } = Id;
    public static FooterId From(string id) => new (id);
    public override string ToString() => Id;

    /// <summary>
    /// Emits w:footerReference with the runner type as w:type and this id as the r:id attribute.
    /// </summary>
    public XElement AsFooterReference(RunnerType type)
        => new (XNames.W.footerReference,
            new XAttribute(XNames.W.type, type),
            new XAttribute(XNames.R.id, Id)
        );
}
