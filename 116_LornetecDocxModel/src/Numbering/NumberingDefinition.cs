/*
 * Models a w:num numbering instance, which points at an abstract definition and carries per-level
 * overrides. It computes the instance's nine effective levels from the abstract levels, or from
 * the levels reached through a numStyleLink style. The overrides are then applied on top.
 * ToXElement writes the instance back, and EqualUpToNumId compares instances while ignoring their
 * ids.
 */
using Lornetec.Docx.Model.Ids;
using Lornetec.Docx.Model.Parsers;
using Lornetec.Docx.Model.Styles;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using W = Lornetec.Docx.Schema.XNames.W;
using W16cid = Lornetec.Docx.Schema.XNames.W16cid;

namespace Lornetec.Docx.Model.Numbering;

public sealed record NumberingDefinition(
    NumId NumId,
    DurableId? DurableId,
    AbstractNumberingDefinition AbstractNumberingDefinition,
    NumberingLevelOverrides LevelOverrides)
{
    private List<EffectiveNumberingLevel>? _cachedLevels;
    private bool? _shouldOverrideStart;

    public AbstractNumId AbstractNumId => this.AbstractNumberingDefinition.AbstractNumId;

    /// <summary>
    /// An ilvl outside 0 to 8 throws from the list indexer.
    /// </summary>
    public EffectiveNumberingLevel GetEffectiveNumberingLevel(int ilvl, NumberingPart numberingPart, StylesPart stylesPart) =>
        this.GetEffectiveNumberingLevels(numberingPart, stylesPart)[ilvl];

    /// <summary>
    /// Levels 0 through 8 are computed on the first call and cached on the instance. Later calls
    /// return that list and ignore the numberingPart and stylesPart they are given.
    /// </summary>
    public IReadOnlyList<EffectiveNumberingLevel> GetEffectiveNumberingLevels(
        NumberingPart numberingPart, StylesPart stylesPart) =>
        this._cachedLevels ??= Enumerable.Range(0, 9).Select(i =>
            this.ComputeEffectiveNumberingLevel(i, numberingPart, stylesPart)).ToList();

    private EffectiveNumberingLevel ComputeEffectiveNumberingLevel(int ilvl, NumberingPart numberingPart,
        StylesPart stylesPart)
    {
        var baseLevel = this.ResolveNumberingLevels(numberingPart, stylesPart)?.GetOrDefault(ilvl);
        // A full level override replaces the level outright. A start-only override copies the base
        // level with the new Start, so base Start 1 with override 5 gives Start 5. A start
        // override with no base level falls through to the null base.
        var effectiveLevel = this.LevelOverrides[ilvl] switch
        {
            { Level: { } o } => o,
            { StartOverride: { } o } when baseLevel != null => baseLevel with { Start = o },
            _ => baseLevel,
        };
        // When no level is resolved, an empty level is used and the start-override flag is forced
        // to false.
        return effectiveLevel is { } result
            ? new EffectiveNumberingLevel(result, this.ShouldOverrideStart)
            : new EffectiveNumberingLevel(NumberingLevel.Empty, false);
    }

    /// <summary>
    /// Resolves the NumberingLevels for this definition, following any numStyleLink
    /// indirection to the paragraph style and its associated numbering definition.
    /// </summary>
    private NumberingLevels? ResolveNumberingLevels(NumberingPart numberingPart, StylesPart stylesPart)
    {
        var numStyleLink = this.AbstractNumberingDefinition.NumStyleLink;
        if (numStyleLink.IsNullOrEmpty())
        {
            return this.AbstractNumberingDefinition.Levels;
        }

        // A missing style, a style without NumPr, a NumPr with no NumId, or an unknown NumId all
        // yield null, which gives NumberingLevel.Empty at every level. Only one hop is followed:
        // the linked definition's abstract Levels are used even if it has its own numStyleLink.
        if (!stylesPart.StyleDefinitions.TryGetValue(numStyleLink, out var styleDefinition)
            || !styleDefinition.ParagraphStyle.Properties
                .TryGet<Styles.Properties.NumPr>(out var numPr)
            || numPr.NumId is null
            || !numberingPart.NumberingDefinitions.TryGetValue(numPr.NumId, out var linkedNumDef))
        {
            return null;
        }

        return linkedNumDef.AbstractNumberingDefinition.Levels;
    }

    /// <summary>
    /// True when any override carries a start override, even one for another level; the value is
    /// computed once per instance.
    /// </summary>
    public bool ShouldOverrideStart => this._shouldOverrideStart ??= this.LevelOverrides.Any(x => x.StartOverride != null);

    public XElement ToXElement() =>
        new(W.num,
            new XAttribute(W.numId, this.NumId),
            Conversions.ToAttributeIfNotNull(W16cid.durableId, this.DurableId),
            new XElement(W.abstractNumId, new XAttribute(W.val, this.AbstractNumId)),
            this.LevelOverrides.Select(lo => lo.ToXElement()).ToArray<object>());

    /// <summary>
    /// Compares the abstract id and the overrides in order; DurableId is ignored.
    /// </summary>
    public static bool EqualUpToNumId(NumberingDefinition left, NumberingDefinition right) =>
        left.AbstractNumId == right.AbstractNumId
        && left.LevelOverrides.SequenceEqual(right.LevelOverrides);
}
