using Lornetec.Docx.Model.Parsers;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// Id of the style this style inherits from (w:basedOn).
/// </summary>
public sealed record BasedOn(string Value) : StringReplacementProperty(XNames.W.basedOn, Value)
{
    public static new BasedOn From(IReadOnlyXElement element) => new(element.FromCtString());
}

/// <summary>
/// Id of the style applied to the paragraph that follows (w:next).
/// </summary>
public sealed record Next(string Value) : StringReplacementProperty(XNames.W.next, Value)
{
    public static new Next From(IReadOnlyXElement element) => new(element.FromCtString());
}

/// <summary>
/// Id of the linked paragraph or character style (w:link).
/// </summary>
public sealed record Link(string Value) : StringReplacementProperty(XNames.W.link, Value)
{
    public static new Link From(IReadOnlyXElement element) => new(element.FromCtString());
}

/// <summary>
/// Whether direct formatting updates the style automatically (w:autoRedefine).
/// </summary>
public sealed record AutoRedefine(bool Value) : OnOffReplacementProperty(XNames.W.autoRedefine, Value)
{
    public static AutoRedefine From(IReadOnlyXElement element) => new(element.CtOnOffToBool()!.Value);
}

/// <summary>
/// Whether the style, or the table row, is hidden (w:hidden).
/// </summary>
public sealed record Hidden(bool Value) : OnOffReplacementProperty(XNames.W.hidden, Value)
{
    public static Hidden From(IReadOnlyXElement element) => new(element.CtOnOffToBool()!.Value);
}

/// <summary>
/// Whether the style is hidden from the main user interface (w:semiHidden).
/// </summary>
public sealed record SemiHidden(bool Value) : OnOffReplacementProperty(XNames.W.semiHidden, Value)
{
    public static SemiHidden From(IReadOnlyXElement element) => new(element.CtOnOffToBool()!.Value);
}

/// <summary>
/// Whether a semi-hidden style is shown once it is used (w:unhideWhenUsed).
/// </summary>
public sealed record UnhideWhenUsed(bool Value) : OnOffReplacementProperty(XNames.W.unhideWhenUsed, Value)
{
    public static UnhideWhenUsed From(IReadOnlyXElement element) => new(element.CtOnOffToBool()!.Value);
}

/// <summary>
/// Whether the style is a primary (quick) style (w:qFormat).
/// </summary>
public sealed record QFormat(bool Value) : OnOffReplacementProperty(XNames.W.qFormat, Value)
{
    public static QFormat From(IReadOnlyXElement element) => new(element.CtOnOffToBool()!.Value);
}

/// <summary>
/// Whether the style cannot be applied (w:locked).
/// </summary>
public sealed record Locked(bool Value) : OnOffReplacementProperty(XNames.W.locked, Value)
{
    public static Locked From(IReadOnlyXElement element) => new(element.CtOnOffToBool()!.Value);
}

/// <summary>
/// Whether the style belongs to an e-mail message (w:personal).
/// </summary>
public sealed record Personal(bool Value) : OnOffReplacementProperty(XNames.W.personal, Value)
{
    public static Personal From(IReadOnlyXElement element) => new(element.CtOnOffToBool()!.Value);
}

/// <summary>
/// Whether the style is the e-mail compose style (w:personalCompose).
/// </summary>
public sealed record PersonalCompose(bool Value) : OnOffReplacementProperty(XNames.W.personalCompose, Value)
{
    public static PersonalCompose From(IReadOnlyXElement element) => new(element.CtOnOffToBool()!.Value);
}

/// <summary>
/// Whether the style is the e-mail reply style (w:personalReply).
/// </summary>
public sealed record PersonalReply(bool Value) : OnOffReplacementProperty(XNames.W.personalReply, Value)
{
    public static PersonalReply From(IReadOnlyXElement element) => new(element.CtOnOffToBool()!.Value);
}

/// <summary>
/// Sort order of the style in the user interface (w:uiPriority).
/// </summary>
public sealed record UiPriority(int Value) : DecimalReplacementProperty(XNames.W.uiPriority, Value)
{
    public static UiPriority From(IReadOnlyXElement element) => new(element.FromCtDecimal()!.Value);
}
