/*
 * Private constructors for the two numbering types: an abstract definition wraps its levels in a
 * NumberingLevels lookup, and a concrete definition keeps its abstract definition and indexes its
 * level overrides by w:ilvl.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Format.Elements;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Format.Numbering;

public sealed partial class AbstractNumberingDefinition
{
    private AbstractNumberingDefinition(
        Dictionary<XName, IReadOnlyXAttribute> attributes,
        Dictionary<XName, IReadOnlyXElement> children,
        IEnumerable<NumberingLevel> levels)
        : base(XNames.W.abstractNum, attributes, children)
    {
        // NumberingLevels.From reuses the argument when it already is a NumberingLevels; otherwise
        // it copies the sequence into a list.
        _levels = NumberingLevels.From(levels);
    }
}

public sealed partial class NumberingDefinition
{
    /// <summary>
    /// The level overrides are keyed by their w:ilvl; a later override of the same level wins.
    /// </summary>
    private NumberingDefinition(
        Dictionary<XName, IReadOnlyXAttribute> attributes,
        Dictionary<XName, IReadOnlyXElement> children,
        AbstractNumberingDefinition abstractNumberingDefinition,
        IEnumerable<IReadOnlyXElement> levelOverrides)
        : base(XNames.W.num, attributes, children)
    {
        AbstractNumberingDefinition = abstractNumberingDefinition;
        _levelOverrides = new Dictionary<StringInteger, IReadOnlyXElement>();
        // Assigning through the indexer instead of Add lets a repeated w:ilvl replace the earlier
        // entry rather than throw.
        foreach (var lvlOverride in levelOverrides)
            _levelOverrides[lvlOverride.Attribute(XNames.W.ilvl).AssertNotNull().Value] = lvlOverride;
    }
}
