/*
 * Represents the line-numbering section property as a replacement property bound to
 * XNames.W.lnNumType, carrying four optional settings. From parses them from an element's
 * attributes and ToXElement writes them back under the base XName, so the attribute names on both
 * sides must stay in step. The remaining members extend the base record's printing, equality,
 * hashing and copying with these four values, always after the base part.
 */
namespace Lornetec.Docx.Model.Styles.Properties;

using System;
using System.Collections.Generic;
using System.Text;
using Lornetec.Docx.Model.Numbering.Ordinals;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Xml;

public sealed partial record LnNumType : ReplacementProperty
{
    /// <summary>
    /// Builds the property for XNames.W.lnNumType.
    /// </summary>
    public LnNumType(int? CountBy, int? Start, int? Distance, LineNumberRestart? Restart)
        : base(XNames.W.lnNumType)
    {
        this.CountBy = CountBy;
        this.Start = Start;
        this.Distance = Distance;
        this.Restart = Restart;
    }

    public int? CountBy { get; init; }
    public int? Start { get; init; }
    public int? Distance { get; init; }
    public LineNumberRestart? Restart { get; init; }

    public static LnNumType From(IReadOnlyXElement element)
    {
        // CountBy and Start are parsed as plain integers, Distance as twips and Restart as a
        // LineNumberRestart value, each through its own OrNull parser.
        return new LnNumType(element.Attribute(XNames.W.countBy).ParseIntOrNull(), element.Attribute(XNames.W.start).ParseIntOrNull(), element.Attribute(XNames.W.distance).ParseTwipsOrNull(), element.Attribute(XNames.W.restart).ParseEnumOrNull<LineNumberRestart>());
    }

    public override XElement ToXElement()
    {
        // Attributes are added in the order countBy, start, distance, restart, each handed to
        // ToAttributeIfNotNull with its nullable value.
        return new XElement(XName, XNames.W.countBy.ToAttributeIfNotNull(CountBy), XNames.W.start.ToAttributeIfNotNull(Start), XNames.W.distance.ToAttributeIfNotNull(Distance), XNames.W.restart.ToAttributeIfNotNull(Restart));
    }

    public override string ToString()
    {
        var sb = new StringBuilder();
        sb.Append("LnNumType");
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
        // The comma goes in only when the base printed something, giving output like "LnNumType {
        // <base members>, CountBy = 5, ... }".
        if (base.PrintMembers(builder))
        {
            builder.Append(", ");
        }
        builder.Append("CountBy = ");
        builder.Append(CountBy);
        builder.Append(", Start = ");
        builder.Append(Start);
        builder.Append(", Distance = ");
        builder.Append(Distance);
        builder.Append(", Restart = ");
        builder.Append(Restart);
        return true;
    }

    public override int GetHashCode()
    {
        return ((((base.GetHashCode() * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(CountBy)) * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(Start)) * -1521134295 + EqualityComparer<int?>.Default.GetHashCode(Distance)) * -1521134295 + EqualityComparer<LineNumberRestart?>.Default.GetHashCode(Restart));
    }

    public bool Equals(LnNumType? other)
    {
        // Member comparisons run only after base.Equals succeeds, so the base's checks come first
        // and a differing base part ends the test.
        return (object)this == other || (base.Equals(other) && EqualityComparer<int?>.Default.Equals(CountBy, other.CountBy) && EqualityComparer<int?>.Default.Equals(Start, other.Start) && EqualityComparer<int?>.Default.Equals(Distance, other.Distance) && EqualityComparer<LineNumberRestart?>.Default.Equals(Restart, other.Restart));
    }

    protected override Type EqualityContract => typeof(LnNumType);

    /// <summary>
    /// Serves as the record's copy constructor; it runs the base copy step first, then copies the
    /// four values.
    /// </summary>
    private LnNumType(LnNumType original) : base(original)
    {
        CountBy = original.CountBy;
        Start = original.Start;
        Distance = original.Distance;
        Restart = original.Restart;
    }

    public void Deconstruct(out int? CountBy, out int? Start, out int? Distance, out LineNumberRestart? Restart)
    {
        CountBy = this.CountBy;
        Start = this.Start;
        Distance = this.Distance;
        Restart = this.Restart;
    }
}
