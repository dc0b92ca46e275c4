/*
 * Models a w:num numbering instance: a numId tied to an abstract numbering definition, with its
 * w:lvlOverride children kept apart from its other attributes and children.
 * BuildNumberingDefinitions first maps every numId to its abstract id, so that
 * ResolveAbstractNumbering can follow style links through other instances. It then builds one
 * definition per w:num. EffectiveNumberingLevel merges the abstract levels with the overrides, and
 * equality uses NumId, AbstractNumId and the parsed overrides.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Lornetec.Docx.Format.Elements;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;
using Lornetec.Docx.Schema.XNames;

namespace Lornetec.Docx.Format.Numbering
{
    public sealed partial class NumberingDefinition : SequenceElement, IEquatable<NumberingDefinition>
    {
        /// <summary>
        /// Raw w:lvlOverride elements, looked up by level index; ToXElement and WithId pass them on
        /// as they are.
        /// </summary>
        private readonly Dictionary<StringInteger, IReadOnlyXElement> _levelOverrides;

        public AbstractNumberingDefinition AbstractNumberingDefinition { get; }

        /// <summary>
        /// Parsed afresh on every access, in dictionary order, which is the order that equality and
        /// hashing compare.
        /// </summary>
        private IEnumerable<NumberingLevelOverride> NumberingLevelOverrides => _levelOverrides.Values.Select(NumberingLevelOverride.From);

        public string NumId => Attributes.ValueOrDefault(W.numId).Value;

        public string AbstractNumId => AbstractNumberingDefinition.AbstractNumId;

        public static Dictionary<string, NumberingDefinition> BuildNumberingDefinitions(IReadOnlyMainDocxPart mainDocxPart)
        {
            // Without a numbering part the result is an empty map, not null.
            if (mainDocxPart.NumberingDefinitionsPart is not { } numbering)
            {
                return [];
            }

            // Built for every w:num up front, because resolving one instance's style link can need
            // the abstract id of any other instance.
            var numIdToAbstractNumId = numbering.XRoot
                                                .AssertNotNull()
                                                .Elements(W.num)
                                                .ToDictionaryIgnoringDoubles(l => l.Attribute(W.numId).Value, l => l
                                                                                                                  .Element(W.abstractNumId)
                                                                                                                  .AssertNotNull()
                                                                                                                  .Attribute(W.val)
                                                                                                                  .AssertNotNull()
                                                                                                                  .Value);

            return numbering.XRoot
                            .AssertNotNull()
                            .Elements(W.num)
                            .Select(num => From(num, mainDocxPart, numIdToAbstractNumId))
                            .ToDictionaryIgnoringDoubles(num => num.NumId);
        }

        private static NumberingDefinition From(IReadOnlyXElement num, IReadOnlyMainDocxPart mainDocxPart, Dictionary<string, string> numIdToAbstractNumId)
        {
            Assert.That(num.Name == W.num);
            var abstractNumDef = ResolveAbstractNumbering(num, mainDocxPart, numIdToAbstractNumId);
            // Splits the children into overrides and the rest in one pass; the rest are keyed by
            // element name, so two same-named non-override children make ToDictionary throw.
            var (lvlOverrides, others) = num.Elements().Partition(static e => e.Name == W.lvlOverride, static (first, second) => (first, second));
            return new NumberingDefinition(
                num.Attributes().ToDictionary(static a => a.Name),
                others.ToDictionary(static e => e.Name),
                abstractNumDef,
                lvlOverrides);
        }

        /// <summary>
        /// Returns null when the abstract definition lacks level ilvl, even if an override names
        /// it. An override with its own w:lvl replaces the level, and flags a restart only if a
        /// start is also given. A start-only override keeps the abstract level with a new start.
        /// Example: abstract level 1 starting at 1, plus an override with start 5, gives level 1
        /// starting at 5 with ShouldOverrideStart true.
        /// </summary>
        public EffectiveNumberingLevel? EffectiveNumberingLevel(StringInteger ilvl)
        {
            if (!AbstractNumberingDefinition.Levels.TryGet(ilvl, out var defnLevel))
            {
                return null;
            }

            if (!_levelOverrides.TryGetValue(ilvl, out var lvlOverride))
            {
                return new EffectiveNumberingLevel(defnLevel, ShouldOverrideStart: false);
            }

            var result = NumberingLevelOverride.From(lvlOverride);

            if (result.Level is { } lvl)
            {
                return new EffectiveNumberingLevel(lvl, ShouldOverrideStart: (object)result.StartOverride is not null);
            }

            return result.StartOverride is { } so
                 ? new EffectiveNumberingLevel(defnLevel.OverrideStart((string)so), ShouldOverrideStart: true)
                 : new EffectiveNumberingLevel(defnLevel, ShouldOverrideStart: false);
        }

        public IEnumerable<EffectiveNumberingLevel?> EffectiveNumberingLevels
            => AbstractNumberingDefinition.Levels.Select((_, i) => EffectiveNumberingLevel(i)).ToList();

        public NumberingDefinition WithId(string numId)
        {
            // The attribute map is copied, so setting the new numId leaves this instance
            // unchanged.
            var newAttr = Attributes.Copy();
            newAttr[W.numId] = new XAttribute(W.numId, numId);
            return new NumberingDefinition(newAttr, Children, AbstractNumberingDefinition, _levelOverrides.Values);
        }

        /// <summary>
        /// A definition with a style link takes its levels from elsewhere. The linked style's numPr
        /// numId is mapped to an abstract id and that definition's levels are used, repeating while
        /// the definition reached has a link of its own. Only the levels are swapped into the
        /// starting definition. Example: abstract 3 links style S, S's numPr has numId 7, and num 7
        /// uses abstract 5, which has no link, so abstract 3 is returned with abstract 5's levels.
        /// </summary>
        private static AbstractNumberingDefinition ResolveAbstractNumbering(IReadOnlyXElement num, IReadOnlyMainDocxPart mainDocxPart, Dictionary<string, string> numIdToAbstractNumId)
        {
            var absNumId = num.Element(W.abstractNumId).AssertNotNull().Attribute(W.val).AssertNotNull().Value;
            var absNumDef = mainDocxPart.AbstractNumberingDefinitions[absNumId];

            if (absNumDef.StyleLink is null)
            {
                return absNumDef;
            }

            var cur = absNumDef;
            while (cur.StyleLink is not null)
            {
                var style = mainDocxPart.StylesPartDefinitions[cur.StyleLink];

                // A style without numbering properties ends the chain, keeping the levels reached
                // so far.
                if (style.ParagraphProperties?.Contains<Styles.NumPr>() != true)
                {
                    break;
                }

                var styleNumId = style.ParagraphProperties.Get<Styles.NumPr>().NumId.AssertNotNull();
                // Throws KeyNotFoundException when the style's numId matches no w:num.
                var styleAbsNumId = numIdToAbstractNumId[styleNumId];
                cur = mainDocxPart.AbstractNumberingDefinitions[styleAbsNumId];

                // Stops when the style leads back to the definition it was reached from; cur
                // already points to that definition.
                if (styleAbsNumId == absNumId)
                {
                    break;
                }

                absNumId = styleAbsNumId;
            }

            return absNumDef.WithLevels(cur.Levels);
        }

        public override XElement ToXElement()
        {
            var elem = base.ToXElement();
            elem.Add(_levelOverrides.Values.ToArray<object>());
            return elem;
        }

        public bool Equals(NumberingDefinition? other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            return NumId == other.NumId
                && AbstractNumId == other.AbstractNumId
                && NumberingLevelOverrides.SequenceEqual(other.NumberingLevelOverrides);
        }

        public override bool Equals(object? obj)
            => (ReferenceEquals(this, obj)) || (obj is NumberingDefinition other && Equals(other));

        public override int GetHashCode()
        {
            unchecked
            {
                // Combines the same three parts that Equals compares; unchecked lets the multiply
                // by 397 wrap instead of throwing.
                int hashCode = NumId.GetHashCode();
                hashCode = (hashCode*397) ^ AbstractNumId.GetHashCode();
                hashCode = (hashCode*397) ^ HashingHelper.CombineHashables(NumberingLevelOverrides);
                return hashCode;
            }
        }

        // An alternative equality comparison which doesn't care for NumId
        public static bool EqualUpToNumId(NumberingDefinition left, NumberingDefinition right)
            => left.AbstractNumId == right.AbstractNumId &&
               left.NumberingLevelOverrides.SequenceEqual(right.NumberingLevelOverrides);
    }
}
