/*
 * Turns a w:r run element into model content. Run-level data is read first: the rPr style, passed
 * through the shared ParseState's Deduplicate, plus the custom revision, the hidden-text flag and
 * the run provenance. ParseContent picks how the children are parsed. Each styled result is
 * stamped with those run values, then its custom revision is applied. The list is built eagerly,
 * so the stamping runs once per Parse call.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Model.Styles;
using Lornetec.Docx.Model.Styles.PropertyContainers;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers;

internal class RunParser : IParser
{
    private readonly IParser _globalParser;
    private readonly ParseState _state;

    public RunParser(IParser globalParser, ParseState state)
    {
        _globalParser = globalParser;
        _state = state;
    }

    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        Assert.That(element.Name == XNames.W.r, "element.Name == W.r");

        var runPropertiesElement = element.Element(XNames.W.rPr);
        Style<RunProperties>? style = StylePropertyContainerParser.ParseRunProperties(runPropertiesElement);
        style = _state.Deduplicate(style);

        var customRevision = Conversions.ParseEnumOrNull<CustomRevision>(element.Attribute(DR.customRevision));

        // Only the presence of the attribute counts and its value is never read, so even an empty
        // value marks the run hidden.
        var hiddenText = element.Attribute(DR.hiddenText) != null;

        var provenance = Content.Custom.RunProvenance.Read(element);

        return ParseContent(element, part)
            .Select(e =>
                {
                    if (e is not IStyledRunContent c)
                        return e;
                    c.Style = style;
                    c.RedlineHidden = hiddenText;
                    c.RunIds = provenance;
                    // Inner runs of an AlternateContent that carry no ids of their own inherit the
                    // outer run's provenance. Inner runs that already have ids keep them, and
                    // nothing changes when the outer run has none.
                    if (provenance.Count > 0 && c is AlternateContent alt)
                    {
                        foreach (var fallback in alt.Descendants<IStyledRunContent>().Where(r => r.RunIds.Count == 0))
                            fallback.RunIds = provenance;
                    }
                    return c;
                }
            )
            .Select(e =>
                {
                    if (e is not ICustomRevisable c)
                        return e;
                    // The returned object takes the element's place in the result, so the list
                    // holds whatever SetCustomRevision returns rather than necessarily c.
                    var newValue = c.SetCustomRevision(customRevision);
                    return newValue;
                }
            )
            .ToList();
    }

    private IEnumerable<IDocxContent> ParseContent(IReadOnlyXElement element, IModelPartContext part)
    {
        // A redline footnote mark on the run takes precedence over both the custom-mark check and
        // ordinary child parsing.
        if (element.Attribute(DR.redlineFootnoteMark) is not null)
        {
            return FootnoteReferenceParser.ParseRunWithRedlineFootnoteMark(
                element.Attribute(DR.redlineFootnoteMark),
                element.Elements()
            );
        }
        // Only a footnoteReference descendant whose customMarkFollows attribute is true matches.
        if (element.Descendants(XNames.W.footnoteReference)
              .Select(f => f.Attribute(XNames.W.customMarkFollows))
              .Select(attr => attr.StOnOffToBool() == true)
              .Any(b => b)
           )
        {
            return FootnoteReferenceParser.ParseRunWithCustomMark(element, part, _globalParser);
        }

        // rPr was already consumed as the style, so it is skipped; every other child goes to the
        // global parser and the results are flattened.
        return element.Elements()
            .Where(e => e.Name != XNames.W.rPr)
            .SelectMany(e => _globalParser.Parse(e, part));
    }
}
