/*
 * Parses a w:hyperlink into either an internal anchor link or an external link. Children are
 * parsed by the global parser and must be paragraph content, and the tooltip and history
 * attributes are read for both kinds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers
{
    internal class HyperlinkParser : IParser
    {
        private readonly IParser mGlobalParser;

        public HyperlinkParser(IParser globalParser)
        {
            mGlobalParser = globalParser;
        }

        public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
        {
            // Wrapping ParseCore returns the single result in the IEnumerable shape that IParser
            // requires; the iterator still defers all work until enumeration.
            yield return ParseCore(element, part);
        }

        private IDocxContent ParseCore(IReadOnlyXElement element, IModelPartContext part)
        {
            Assert.That(element.Name == XNames.W.hyperlink, "element.Name == W.hyperlink");

            var children = element.Elements().SelectMany(e => mGlobalParser.Parse(e, part)).Cast<IParagraphContent>();
            var tooltip = element.Attribute(XNames.W.tooltip)?.Value;
            var history = Conversions.StOnOffToBool(element.Attribute(XNames.W.history));

            var anchor = element.Attribute(XNames.W.anchor)?.Value;

            // A w:anchor takes precedence: when it is present, any r:id on the element is ignored.
            if (anchor != null)
            {
                return new HyperlinkAnchor(anchor, tooltip, history, children);
            }
            else
            {
                var relationshipId = element.Attribute(XNames.R.id)?.Value;
                var targetFrame = element.Attribute(XNames.W.tgtFrame)?.Value;

                ModelRelationship? relationship = null;
                // The relationship is kept only if the id resolves and its type ends in
                // /hyperlink; a missing or unknown id, or a type ending in something else such as
                // /image, leaves it null.
                if (relationshipId != null
                    && part.TryGetRelationship(relationshipId, out var rel)
                    && rel?.RelationshipType.EndsWith("/hyperlink", StringComparison.Ordinal) == true
                )
                {
                    relationship = rel;
                }

                return new HyperlinkExternal(relationship, targetFrame, tooltip, history, children);
            }
        }
    }
}
