/*
 * Turns one w:ptab element into exactly one PTab content item. It reads the alignment, relativeTo
 * and leader attributes as enum values.
 */
using System.Collections.Generic;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;

namespace Lornetec.Docx.Model.Parsers;

internal class PTabParser : IParser
{
    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        Assert.That(element.Name == XNames.W.ptab, "element.Name == W.ptab");

        var alignment = element.Attribute(XNames.W.alignment).ParseEnum<PTabAlignment>();
        var relativeTo = element.Attribute(XNames.W.relativeTo).ParseEnum<PTabRelativeTo>();
        var leader = element.Attribute(XNames.W.leader).ParseEnum<PTabLeader>();

        // A single result is yielded because the IParser contract lets one element produce any
        // number of content items.
        yield return new PTab(alignment, relativeTo, leader);
    }
}
