/*
 * Defines immutable record types for WordprocessingML style properties and converts them between
 * XML elements and objects. Each property type reads its element in a static From method, writes
 * it back with ToXElement, and exposes its values through init-only properties and a Deconstruct
 * method. Tabs and NumPr combine two instances through Merge, and the argument's values take
 * precedence over the receiver's. The string, on/off, decimal and enum value bases throw from
 * Merge. TabStop is not a StyleProperty itself; it is a plain value held inside Tabs.
 */
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Collections;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Model.Styles.Properties;

/// <summary>
/// One tab stop made of a justification, an optional leader and a position. As a record it compares
/// by value, so two stops with equal fields are equal.
/// </summary>
public sealed record TabStop : IEquatable<TabStop>
{
    public TabStop(TabJustification Value, TabLeader? Leader, int Pos)
    {
        this.Value = Value;
        this.Leader = Leader;
        this.Pos = Pos;
    }

    public TabJustification Value { get; init; }
    public TabLeader? Leader { get; init; }
    public int Pos { get; init; }

    /// <summary>
    /// Reads a w:tab element. The pos attribute goes through AssertNotNull before ParseTwips, while
    /// the leader goes through ParseEnumOrNull and may end up null.
    /// </summary>
    public static TabStop From(IReadOnlyXElement element)
    {
        return new TabStop(
            element.Attribute(W.val).ParseEnum<TabJustification>(),
            element.Attribute(W.leader).ParseEnumOrNull<TabLeader>(),
            element.Attribute(W.pos).AssertNotNull().ParseTwips()
        );
    }

    /// <summary>
    /// Writes the three fields back as attributes of w:tab, in the order val, leader, pos.
    /// </summary>
    public XElement ToXElement()
    {
        return new XElement(
            W.tab,
            Conversions.ToAttributeIfNotNull(W.val, Value),
            Conversions.ToAttributeIfNotNull(W.leader, Leader),
            Conversions.ToAttributeIfNotNull(W.pos, Pos)
        );
    }

    public void Deconstruct(out TabJustification Value, out TabLeader? Leader, out int Pos)
    {
        Value = this.Value;
        Leader = this.Leader;
        Pos = this.Pos;
    }
}

public sealed record Tabs : StyleProperty
{
    public Tabs(ImmutableList<TabStop> Values) : base(W.tabs)
    {
        this.Values = Values;
    }

    public ImmutableList<TabStop> Values { get; init; }

    /// <summary>
    /// Selects only w:tab children, in document order, so other children are ignored and an element
    /// with none gives an empty list.
    /// </summary>
    public static Tabs From(IReadOnlyXElement element) =>
        new(new ImmutableList<TabStop>(element.Elements(W.tab).Select(TabStop.From)));

    public override XElement ToXElement() => new(XName, Values.Select(t => t.ToXElement()).ToArray());

    /// <summary>
    /// The cast throws InvalidCastException when other is a different StyleProperty type, so both
    /// operands must be Tabs.
    /// </summary>
    internal override StyleProperty Merge(StyleProperty other)
    {
        return Merge((Tabs)other);
    }

    /// <summary>
    /// The argument's stops come first in the concatenation, and grouping by Pos keeps the first
    /// stop of each group, so the argument wins on any shared position. Clear stops then sort ahead
    /// of all others, and each part is ordered by Pos. Example: this holds a non-clear stop at 720;
    /// a holds a clear stop at 720 and a non-clear stop at 1440. The result is a's clear stop at
    /// 720, then the stop at 1440.
    /// </summary>
    private Tabs Merge(Tabs a)
    {
        return new Tabs(
            new ImmutableList<TabStop>(
                from tab in a.Values.Concat(Values)
                    group tab by tab.Pos
                into g
                select g.First()
                    into tab
                    orderby tab.Value != TabJustification.clear ? 1 : 0, tab.Pos
                    select tab
            )
        );
    }

    public void Deconstruct(out ImmutableList<TabStop> Values)
    {
        Values = this.Values;
    }
}

/// <summary>
/// Numbering reference of a style, in which both the numbering id and the level are optional.
/// </summary>
public sealed record NumPr : StyleProperty
{
    public NumPr(NumId? NumId, int? ILvl) : base(W.numPr)
    {
        this.NumId = NumId;
        this.ILvl = ILvl;
    }

    public NumId? NumId { get; init; }
    public int? ILvl { get; init; }

    /// <summary>
    /// A missing w:numId child leaves NumId null. A missing w:ilvl child short-circuits the ?.
    /// chain, so ILvl is null and no parsing takes place.
    /// </summary>
    public static NumPr From(IReadOnlyXElement element)
    {
        string? id = element.Element(W.numId).FromCtString();
        return new NumPr(
            id is null ? null : NumId.From(id),
            element
                .Element(W.ilvl)
                ?.Attribute(W.val)
                .ParseIntOrNull()
        );
    }

    /// <summary>
    /// Writes ilvl before numId, whatever order they were read in.
    /// </summary>
    public override XElement ToXElement()
    {
        return new XElement(
            XName,
            Conversions.ToValElementIfNotNull(W.ilvl, ILvl),
            Conversions.ToValElementIfNotNull(W.numId, NumId)
        );
    }

    internal override StyleProperty Merge(StyleProperty other)
    {
        return Merge((NumPr)other);
    }

    /// <summary>
    /// Each field comes from the argument when it has a value and otherwise stays as in this
    /// instance. Example: this (5, 0) merged with a (null, 2) gives (5, 2).
    /// </summary>
    private NumPr Merge(NumPr a)
    {
        return new NumPr(
            NumId: a.NumId ?? NumId,
            ILvl: a.ILvl ?? ILvl
        );
    }

    public void Deconstruct(out NumId? NumId, out int? ILvl)
    {
        NumId = this.NumId;
        ILvl = this.ILvl;
    }
}

public abstract record CtString : StyleProperty
{
    protected CtString(XName XName, string Value) : base(XName)
    {
        this.Value = Value;
    }

    public string Value { get; init; }

    public override XElement ToXElement()
    {
        return Conversions.ToCtString(XName, Value);
    }

    /// <summary>
    /// Throws for any input, so these string properties must never reach a merge. The same holds
    /// for the CtOnOff, CtDecimal and EnumValueProperty bases below.
    /// </summary>
    internal override StyleProperty Merge(StyleProperty other)
    {
        throw new NotSupportedException();
    }

    public void Deconstruct(out XName XName, out string Value)
    {
        XName = this.XName;
        Value = this.Value;
    }
}

public abstract record CtOnOff : StyleProperty
{
    protected CtOnOff(XName XName, bool Value) : base(XName)
    {
        this.Value = Value;
    }

    public bool Value { get; init; }

    public override XElement ToXElement()
    {
        return Conversions.ToCtOnOff(XName, Value);
    }

    internal override StyleProperty Merge(StyleProperty other)
    {
        throw new NotSupportedException();
    }

    public void Deconstruct(out XName XName, out bool Value)
    {
        XName = this.XName;
        Value = this.Value;
    }
}

public abstract record CtDecimal : StyleProperty
{
    protected CtDecimal(XName XName, int Value) : base(XName)
    {
        this.Value = Value;
    }

    public int Value { get; init; }

    /// <summary>
    /// Wraps the int as the w:val attribute of an element named by XName.
    /// </summary>
    public override XElement ToXElement() => new(XName, Conversions.ToAttributeIfNotNull(W.val, Value));

    internal override StyleProperty Merge(StyleProperty other)
    {
        throw new NotSupportedException();
    }

    public void Deconstruct(out XName XName, out int Value)
    {
        XName = this.XName;
        Value = this.Value;
    }
}

/// <summary>
/// Base for properties whose single w:val attribute holds a value of the struct type T.
/// </summary>
public abstract record EnumValueProperty<T> : StyleProperty where T : struct
{
    protected EnumValueProperty(XName XName, T Value) : base(XName)
    {
        this.Value = Value;
    }

    public T Value { get; init; }

    public override XElement ToXElement()
    {
        return new XElement(XName, Conversions.ToAttributeIfNotNull(W.val, Value));
    }

    internal override StyleProperty Merge(StyleProperty other)
    {
        throw new NotSupportedException();
    }

    public void Deconstruct(out XName XName, out T Value)
    {
        XName = this.XName;
        Value = this.Value;
    }
}

public sealed partial record Aliases : CtString
{
    /// <summary>
    /// Reads the string value of a w:aliases element through FromCtString.
    /// </summary>
    public static Aliases From(IReadOnlyXElement element)
    {
        return new Aliases(element.FromCtString());
    }

    public void Deconstruct(out string Value)
    {
        Value = this.Value;
    }
}
