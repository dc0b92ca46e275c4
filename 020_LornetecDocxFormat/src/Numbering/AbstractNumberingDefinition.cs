/*
 * Wraps a WordprocessingML abstractNum element as an immutable value. From splits the element into
 * its attributes, its non-level children and its lvl elements, and the properties read values back
 * out of those collections. WithId and WithLevels build new instances rather than changing this
 * one, and ToXElement rebuilds the element with the levels last. Equality and hashing use the id,
 * nsid, style link, restart flag and levels.
 */
using System;
using System.Collections.Immutable;
using System.Linq;
using Lornetec.Docx.Format.Elements;
using Lornetec.Docx.Format.Utils;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Numbering;

public sealed partial class AbstractNumberingDefinition : SequenceElement, IEquatable<AbstractNumberingDefinition>
{
    private readonly NumberingLevels _levels;
    
    /// <summary>
    /// Expects the abstractNumId attribute to be present; there is no fallback value.
    /// </summary>
    public string AbstractNumId => Attributes.ValueOrDefault(XNames.W.abstractNumId).AssertNotNull().Value;
    public string? Nsid => GetVal(Children.ValueOrDefault(XNames.W.nsid));
    public string? StyleLink => GetVal(Children.ValueOrDefault(XNames.W.numStyleLink));
    /// <summary>
    /// False when the w15 attribute is absent; otherwise the on/off string is converted by
    /// Conversions.StOnOffToBool.
    /// </summary>
    public bool RestartNumberingAfterBreak => Attributes.TryGetValue(XNames.W15.restartNumberingAfterBreak, out var restartNumberingAfterBreak) && Conversions.StOnOffToBool(restartNumberingAfterBreak);
    public string? AbstractName => GetVal(Children.ValueOrDefault(XNames.W.name));
    public NumberingLevels Levels => _levels;

    public static AbstractNumberingDefinition From(IReadOnlyXElement abstractNum)
    {
        Assert.That(abstractNum.Name == XNames.W.abstractNum, "abstractNum.Name == W.abstractNum");
        // Keying by name means a repeated attribute or child name makes ToDictionary throw; lvl
        // elements are kept out of the dictionary because there can be several of them.
        var attributes = abstractNum.Attributes().ToDictionary(a => a.Name);
        var elements = abstractNum.Elements()
            .Where(e => e.Name != XNames.W.lvl)
            .ToDictionary(e => e.Name);
        var levels = abstractNum.Elements(XNames.W.lvl).Select(NumberingLevel.From);

        return new AbstractNumberingDefinition(attributes, elements, levels);
    }
    
    public AbstractNumberingDefinition WithId(string abstractNumId, string? nsid = null)
    {
        var attributes = Attributes.Copy();
        attributes[XNames.W.abstractNumId] = new XAttribute(XNames.W.abstractNumId, abstractNumId);
        // Children is reused unchanged when no nsid is given and is copied only when it is about
        // to be written to.
        var children = nsid is null ? Children : Children.Copy();
        if (nsid is not null)
            children[XNames.W.nsid] = new XElement(XNames.W.nsid, new XAttribute(XNames.W.val, nsid));

        return new AbstractNumberingDefinition(attributes, children, Levels);
    }

    public AbstractNumberingDefinition WithLevels(NumberingLevels numberingLevels)
    {
        return new AbstractNumberingDefinition(Attributes, Children, numberingLevels);
    }
    
    public override XElement ToXElement()
    {
        var element = base.ToXElement();
        // Level elements are added after everything the base produces, so they follow the other
        // children.
        element.Add(Levels.Select(lvl => lvl.ToXElement()).ToArray());
        return element;
    }

    public bool Equals(AbstractNumberingDefinition? other)
    {
        if (other is null)
            return false;
        
        if (ReferenceEquals(this, other)) 
            return true;
        
        // AbstractName is not compared, so definitions that differ only in name are equal.
        return AbstractNumId == other.AbstractNumId && Nsid == other.Nsid && StyleLink == other.StyleLink && RestartNumberingAfterBreak == other.RestartNumberingAfterBreak && object.Equals(Levels, other.Levels);
    }

    public override bool Equals(object? obj)
    {
        if (ReferenceEquals(this, obj))
            return true;
        
        return obj is AbstractNumberingDefinition other && Equals(other);
    }

    public override int GetHashCode()
    {
        unchecked
        {
            var hashCode = AbstractNumId.GetHashCode();
            // Multiplying by 397 and XOR-ing mixes in each field, and unchecked lets the
            // multiplication wrap on overflow instead of throwing; null strings contribute 0.
            hashCode = (hashCode * 397) ^ (Nsid is null ? (0) : Nsid.GetHashCode());
            hashCode = (hashCode * 397) ^ (StyleLink is null ? (0) : StyleLink.GetHashCode());
            hashCode = (hashCode * 397) ^ (RestartNumberingAfterBreak.GetHashCode());
            hashCode = (hashCode * 397) ^ Levels.GetHashCode();

            return hashCode;
        }
    }
    
    /// <summary>
    /// Compares only the restart flag, style link and levels, ignoring abstractNumId, Nsid and
    /// name, so definitions with different ids can match.
    /// </summary>
    public static bool EqualUpToAbstractNumId(AbstractNumberingDefinition left, AbstractNumberingDefinition right)
    {
        return left.RestartNumberingAfterBreak == right.RestartNumberingAfterBreak &&
           left.StyleLink == right.StyleLink &&
           object.Equals(left.Levels, right.Levels);
    }
}
