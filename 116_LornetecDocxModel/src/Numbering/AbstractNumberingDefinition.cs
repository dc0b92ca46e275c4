/*
 * Models a WordprocessingML abstract numbering definition as an immutable record and writes it
 * back as a w:abstractNum element. The restart flag keeps its nullable parsed value, and
 * ToXElement passes that raw value on. The public property reads the flag as a plain bool. WithId
 * makes renumbered copies, and EqualUpToAbstractNumId compares two definitions while ignoring
 * their ids.
 */
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Numbering;

/// <summary>
/// ¤17.9.1 abstractNum (Abstract Numbering Definition)
/// </summary>
public sealed record AbstractNumberingDefinition(
    AbstractNumId AbstractNumId,
    string? Nsid,
    MultiLevelType MultiLevelType,
    string? Template,
    string? Name,
    string? StyleLink,
    string? NumStyleLink,
    bool? _restartNumberingAfterBreak,
    NumberingLevels Levels
)
{
    public bool RestartNumberingAfterBreak
    {
        // Null and false both read as false.
        get => _restartNumberingAfterBreak == true;
        init => _restartNumberingAfterBreak = value;
    }

    public AbstractNumberingDefinition WithId(AbstractNumId abstractNumId, string? nsid = null)
    {
        var result = this with { AbstractNumId = abstractNumId };
        // Nsid is replaced only when one is given; a null argument keeps the existing Nsid.
        return nsid is { } newNsid ?
            result with { Nsid = newNsid } :
            result;
    }

    public XElement ToXElement() => new(
        XNames.W.abstractNum,
        new XAttribute(XNames.W.abstractNumId, AbstractNumId),
        Conversions.ToStOnOff(XNames.W15.restartNumberingAfterBreak, _restartNumberingAfterBreak),
        Conversions.ToValElementIfNotNull(XNames.W.nsid, Nsid),
        Conversions.ToValElementIfNotNull(XNames.W.multiLevelType, MultiLevelType.ToString().ToCamelCase()),
        Conversions.ToValElementIfNotNull(XNames.W.tmpl, Template),
        Conversions.ToValElementIfNotNull(XNames.W.name, Name),
        Conversions.ToValElementIfNotNull(XNames.W.styleLink, StyleLink),
        Conversions.ToValElementIfNotNull(XNames.W.numStyleLink, NumStyleLink),
        Levels.Select(lvl => lvl.ToXElement()).ToArray<object>()
    );

    /// <summary>
    /// Only the restart flag, StyleLink and Levels are compared, so definitions differing in Nsid,
    /// MultiLevelType, Template, Name or NumStyleLink still match. A null flag equals false here.
    /// </summary>
    public static bool EqualUpToAbstractNumId(
        AbstractNumberingDefinition left,
        AbstractNumberingDefinition right) =>
        left.RestartNumberingAfterBreak == right.RestartNumberingAfterBreak &&
        left.StyleLink == right.StyleLink &&
        Equals(left.Levels, right.Levels);
}
