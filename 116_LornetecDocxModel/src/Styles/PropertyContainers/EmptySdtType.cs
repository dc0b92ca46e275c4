using System;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Styles.PropertyContainers;

/// <summary>A abstract type that simply holds an XName.</summary>
public abstract record EmptySdtType(XName XName) : ISdtType
{
    /// <summary>
    /// Every call builds a fresh element with no attributes or children, so anything the source
    /// element carried is not written back.
    /// </summary>
    public XElement ToXElement() => new(XName);
}

/// <summary>A SDT Type corresponding to the <c>&lt;w:equation /&gt;</c> element.</summary>
public sealed record SdtEquation() : EmptySdtType(XNames.W.equation)
{
    /// <summary>
    /// The element's attributes and children are ignored; any two parsed instances are equal
    /// because the record has no state of its own.
    /// </summary>
    public static SdtEquation From(IReadOnlyXElement element) => new();
}

/// <summary>A SDT Type corresponding to the <c>&lt;w:picture /&gt;</c> element.</summary>
public sealed record SdtPicture() : EmptySdtType(XNames.W.picture)
{
    public static SdtPicture From(IReadOnlyXElement element) => new();
}

/// <summary>A SDT Type corresponding to the <c>&lt;w:richText /&gt;</c> element.</summary>
public sealed record SdtRichText() : EmptySdtType(XNames.W.richText)
{
    public static SdtRichText From(IReadOnlyXElement element) => new();
}

/// <summary>A SDT Type corresponding to the <c>&lt;w:text /&gt;</c> element.</summary>
public sealed record SdtText() : EmptySdtType(XNames.W.text)
{
    public static SdtText From(IReadOnlyXElement element) => new();
}

/// <summary>A SDT Type corresponding to the <c>&lt;w:citation /&gt;</c> element.</summary>
public sealed record SdtCitation() : EmptySdtType(XNames.W.citation)
{
    public static SdtCitation From(IReadOnlyXElement element) => new();
}

/// <summary>A SDT Type corresponding to the <c>&lt;w:group /&gt;</c> element.</summary>
public sealed record SdtGroup() : EmptySdtType(XNames.W.group)
{
    public static SdtGroup From(IReadOnlyXElement element) => new();
}

/// <summary>A SDT Type corresponding to the <c>&lt;w:bibliography /&gt;</c> element.</summary>
public sealed record SdtBibliography() : EmptySdtType(XNames.W.bibliography)
{
    public static SdtBibliography From(IReadOnlyXElement element) => new();
}
