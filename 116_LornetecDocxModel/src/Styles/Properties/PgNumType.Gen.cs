/*
 * Represents the page-numbering section property as a replacement property bound to
 * XNames.W.pgNumType, carrying an optional number format, starting number, chapter style and
 * chapter separator. From reads them from the element's attributes and ToXElement writes them back
 * under the same attribute names in the same order. Printing, equality, hashing and copying extend
 * the base record with these four values, handling the base part first.
 */
namespace Lornetec.Docx.Model.Styles.Properties;

using System;
using System.Collections.Generic;
using System.Text;
using Lornetec.Docx.Model.Numbering;
using Lornetec.Docx.Model.Numbering.Ordinals;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

public sealed partial record PgNumType : ReplacementProperty
{
    /// <summary>
    /// Builds the property for XNames.W.pgNumType.
    /// </summary>
    public PgNumType(OrdinalFormat? Fmt, int? Start, int? ChapStyle, ChapterSep? ChapSep)
        : base(XNames.W.pgNumType)
    {
        this.Fmt = Fmt;
        this.Start = Start;
        this.ChapStyle = ChapStyle;
        this.ChapSep = ChapSep;
    }

    public OrdinalFormat? Fmt { get; init; }
    public int? Start { get; init; }
    public int? ChapStyle { get; init; }
    public ChapterSep? ChapSep { get; init; }

    public static PgNumType From(IReadOnlyXElement element)
    {
        // Fmt and ChapSep go through the enum parser for OrdinalFormat and ChapterSep, while Start
        // and ChapStyle are read as plain integers, so ChapStyle is kept as a number.
        return new PgNumType(element.Attribute(XNames.W.fmt).ParseEnumOrNull<OrdinalFormat>(), element.Attribute(XNames.W.start).ParseIntOrNull(), element.Attribute(XNames.W.chapStyle).ParseIntOrNull(), element.Attribute(XNames.W.chapSep).ParseEnumOrNull<ChapterSep>());
    }

    public override XElement ToXElement()
    {
        return new XElement(XName, XNames.W.fmt.ToAttributeIfNotNull(Fmt), XNames.W.start.ToAttributeIfNotNull(Start), XNames.W.chapStyle.ToAttributeIfNotNull(ChapStyle), XNames.W.chapSep.ToAttributeIfNotNull(ChapSep));
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append("PgNumType");
        sb.Append(" { ");
        if (PrintMembers(sb))
        {
            sb.Append(' ');
        }
        sb.Append('}');
        return sb.ToString();
    }

    protected override bool PrintMembers(StringBuilder builder)
    {
        // With a base part printed, output reads like "PgNumType { <base members>, Fmt = ...,
        // Start = 1, ... }"; otherwise there is no leading comma.
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("Fmt = ");
        builder.Append(Fmt);
        builder.Append(", Start = ");
        builder.Append(Start);
        builder.Append(", ChapStyle = ");
        builder.Append(ChapStyle);
        builder.Append(", ChapSep = ");
        builder.Append(ChapSep);
        return true;
    }

    public override int GetHashCode()
    {
        // Multiply-and-add over the base hash, then Fmt, Start, ChapStyle and ChapSep; equal
        // instances must agree here, so a new member needs adding both to this and to Equals.
        return ((((base.GetHashCode() * -1521134295 + EqualityComparer<OrdinalFormat?>.Default.GetHashCode(Fmt)) * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(Start)) * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(ChapStyle)) * -1521134295 + EqualityComparer<ChapterSep?>.Default.GetHashCode(ChapSep));
    }

    public bool Equals(PgNumType? other)
    {
        return (object)this == other || (base.Equals(other) && EqualityComparer<OrdinalFormat?>.Default.Equals(Fmt, other.Fmt) && EqualityComparer<int?>.Default.Equals(Start, other.Start) && EqualityComparer<int?>.Default.Equals(ChapStyle, other.ChapStyle) && EqualityComparer<ChapterSep?>.Default.Equals(ChapSep, other.ChapSep));
    }

    protected override Type EqualityContract => typeof(PgNumType);

    /// <summary>
    /// Copy constructor used by with-expressions; it runs the base copy step, then copies the four
    /// values.
    /// </summary>
    private PgNumType(PgNumType original) : base(original)
    {
        Fmt = original.Fmt;
        Start = original.Start;
        ChapStyle = original.ChapStyle;
        ChapSep = original.ChapSep;
    }

    public void Deconstruct(out OrdinalFormat? Fmt, out int? Start, out int? ChapStyle, out ChapterSep? ChapSep)
    {
        Fmt = this.Fmt;
        Start = this.Start;
        ChapStyle = this.ChapStyle;
        ChapSep = this.ChapSep;
    }
}
