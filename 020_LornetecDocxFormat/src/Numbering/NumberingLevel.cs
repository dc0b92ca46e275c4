using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format.Elements;
using Lornetec.Docx.Format.Numbering.Ordinals;
using Lornetec.Docx.Format.Styles;
using Lornetec.Docx.Format.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Numbering;

/// <summary>
/// One w:lvl of an abstract numbering definition (or of a level override), kept as its attributes
/// and children by name.
/// </summary>
public sealed class NumberingLevel : SequenceElement, IEquatable<NumberingLevel>
{
    private static readonly XName Format_ = XNames.W.Namespace + "format";

    private NumberingLevel(Dictionary<XName, IReadOnlyXAttribute> attributes, Dictionary<XName, IReadOnlyXElement> children)
        : base(XNames.W.lvl, attributes, children)
    {
    }

    public static NumberingLevel From(IReadOnlyXElement lvl)
    {
        Assert.That(lvl.Name == XNames.W.lvl, "lvl.Name == W.lvl");
        return new NumberingLevel(
            lvl.Attributes().ToDictionary(a => a.Name),
            lvl.Elements().ToDictionaryIgnoringDoubles(e => e.Name));
    }

    /// <summary>
    /// The zero-based level (w:ilvl); a level without one throws.
    /// </summary>
    public StringInteger InstanceLevel => Attributes.ValueOrDefault(XNames.W.ilvl).AssertNotNull().Value;

    /// <summary>
    /// The first value of the level (w:start); 0 when absent, as the schema says.
    /// </summary>
    public StringInteger Start => GetVal(Children.ValueOrDefault(XNames.W.start)) ?? "0";

    /// <summary>
    /// The counter restarts when a level shallower than this value is used. w:lvlRestart holds the
    /// one-based level after which to restart (0: never); without it any shallower level restarts.
    /// </summary>
    public int LevelRestart => GetVal(Children.ValueOrDefault(XNames.W.lvlRestart)) is { } restart
        ? ((StringInteger)restart).AsInt()
        : InstanceLevel.AsInt();

    /// <summary>
    /// The w:numFmt value; decimal when absent. A "custom" format listing Greek letters maps to
    /// the Greek ordinals; a value not in the enumeration reads as Custom.
    /// </summary>
    public OrdinalFormat Format
    {
        get
        {
            var numFmt = Children.ValueOrDefault(XNames.W.numFmt);
            var val = GetVal(numFmt);
            if (val is null)
                return OrdinalFormat.Decimal;
            if (!Enum.TryParse(val, ignoreCase: true, out OrdinalFormat format))
                return OrdinalFormat.Custom;
            if (format == OrdinalFormat.Custom && numFmt?.Attribute(Format_)?.Value is { Length: > 0 } custom)
            {
                if (custom[0] is >= 'Α' and <= 'Ω')
                    return OrdinalFormat.CustomGreekUpper;
                if (custom[0] is >= 'α' and <= 'ω')
                    return OrdinalFormat.CustomGreekLower;
            }
            return format;
        }
    }

    /// <summary>
    /// The w:lvlText template, e.g. "%1.%2."; empty when absent.
    /// </summary>
    public string LevelText => GetVal(Children.ValueOrDefault(XNames.W.lvlText)) ?? string.Empty;

    /// <summary>
    /// The template the generator fills in: the level text.
    /// </summary>
    public string FormatString => LevelText;

    /// <summary>
    /// w:isLgl: every level shown as a decimal number.
    /// </summary>
    public bool IsLegal => Conversions.CtOnOffToBool(Children.ValueOrDefault(XNames.W.isLgl));

    public ParagraphProperties ParagraphProperties => ParagraphProperties.From(Children.ValueOrDefault(XNames.W.pPr));

    /// <summary>
    /// A copy whose w:start is the given value; this level is left unchanged.
    /// </summary>
    public NumberingLevel OverrideStart(string start)
    {
        var children = Children.Copy();
        children[XNames.W.start] = new XElement(XNames.W.start, new XAttribute(XNames.W.val, start));
        return new NumberingLevel(Attributes, children);
    }

    public bool Equals(NumberingLevel? other)
    {
        if (other is null)
            return false;
        if (ReferenceEquals(this, other))
            return true;
        return XNode.DeepEquals(ToXElement(), other.ToXElement());
    }

    public override bool Equals(object? obj) => obj is NumberingLevel other && Equals(other);

    public override int GetHashCode() => XNode.EqualityComparer.GetHashCode(ToXElement());
}

/// <summary>
/// The levels of an abstract numbering definition in document order, looked up by w:ilvl.
/// </summary>
public sealed class NumberingLevels : IEnumerable<NumberingLevel>, IEquatable<NumberingLevels>
{
    private readonly IReadOnlyList<NumberingLevel> _levels;

    private NumberingLevels(IEnumerable<NumberingLevel> levels) => _levels = levels.ToList();

    public static NumberingLevels From(IEnumerable<NumberingLevel> levels) =>
        levels as NumberingLevels ?? new NumberingLevels(levels);

    public bool TryGet(StringInteger ilvl, out NumberingLevel level)
    {
        level = GetOrDefault(ilvl)!;
        return level is not null;
    }

    public NumberingLevel? GetOrDefault(StringInteger ilvl) =>
        _levels.FirstOrDefault(l => l.InstanceLevel == ilvl);

    public IEnumerator<NumberingLevel> GetEnumerator() => _levels.GetEnumerator();

    System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();

    public bool Equals(NumberingLevels? other) => other is not null && _levels.SequenceEqual(other._levels);

    public override bool Equals(object? obj) => obj is NumberingLevels other && Equals(other);

    public override int GetHashCode() => _levels.Select(l => l.GetHashCode()).CombineHashes();
}

/// <summary>
/// A w:lvlOverride: the level it applies to, an optional w:startOverride and an optional full
/// replacement w:lvl.
/// </summary>
public sealed record NumberingLevelOverride(StringInteger InstanceLevel, StringInteger? StartOverride, NumberingLevel? Level)
{
    public static NumberingLevelOverride From(IReadOnlyXElement lvlOverride)
    {
        Assert.That(lvlOverride.Name == XNames.W.lvlOverride, "lvlOverride.Name == W.lvlOverride");
        var startOverride = lvlOverride.Element(XNames.W.startOverride)?.Attribute(XNames.W.val)?.Value;
        var lvl = lvlOverride.Element(XNames.W.lvl);
        return new NumberingLevelOverride(
            lvlOverride.Attribute(XNames.W.ilvl).AssertNotNull().Value,
            startOverride is null ? null : (StringInteger)startOverride,
            lvl is null ? null : NumberingLevel.From(lvl));
    }
}
