/*
 * Parses an m:r math run into content items by handing each child element to the shared global
 * parser and stamping run-level formatting onto the results. A run whose only child is w:del or
 * w:ins is restructured so the tracked-change element becomes the outer element, and is handed
 * back to the global parser. Otherwise w:rPr is parsed and deduplicated through the shared
 * ParseState, m:rPr is wrapped as math properties, and both are applied to the styled results.
 */
using Lornetec.Docx.Model.Content;
using Lornetec.Docx.Model.Content.Math;
using Lornetec.Docx.Model.Packaging;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Docx.Model.Parsers.Math;

internal class MathRunParser : IParser
{
    private IParser globalParser;

    private ParseState state;

    public MathRunParser(IParser globalParser, ParseState state)
    {
        this.globalParser = globalParser;
        this.state = state;
    }

    public IEnumerable<IDocxContent> Parse(IReadOnlyXElement element, IModelPartContext part)
    {
        Assert.That(element.Name == XNames.M.r, "element.Name == M.r");
        if (IsMathContainedInRun(element))
        {
            var p = GetFirstChildOfFirstChild(element);
            return globalParser.Parse(p, part);
        }
        var elem = element.Element(XNames.M.rPr);
        var property = elem == null ? null : new MathElementProperties(elem, XNames.M.rPr);
        var rPr = element.Element(XNames.W.rPr);
        var elemenetProperty = StylePropertyContainerParser.ParseRunProperties(rPr);
        elemenetProperty = state.Deduplicate(elemenetProperty);
        // Only the presence of the attribute matters; its value is not read.
        var hasHiddenText = element.Attribute(DR.hiddenText) is not null;
        var children = element
            .Elements()
            .Where(e => !e.Name.IsAnyOf(XNames.M.rPr, XNames.W.rPr))
            .SelectMany(e =>
            {
                var res = globalParser.Parse(e, part);
                return res;
            })
            .Select(e =>
            {
                if (e is not IStyledRunContent run)
                {
                    return e;
                }
                run.Style = elemenetProperty;
                run.RedlineHidden = hasHiddenText;
                return run;
            })
            .Select(e =>
            {
                if (e is not IStyledMathRunContent mathRun)
                {
                    return e;
                }
                // The return value of SetMathStyle replaces the item, so it may be a different
                // object than the one parsed; property is null when m:rPr is absent.
                var res = mathRun.SetMathStyle(property);
                return res;
            });
        // Materializing runs the parsing and the style mutations once; a lazy sequence would
        // repeat them on every enumeration.
        return children.ToList();
    }

    private static bool IsMathContainedInRun(IReadOnlyXElement element) =>
        element.Elements().Count() == 1 && element.Elements().Single().Name.IsAnyOf(XNames.W.del, XNames.W.ins);

    /// <summary>
    /// For a run holding only a w:ins that contains an m:t, this returns that w:ins holding a copy
    /// of the run, which now holds the m:t directly and keeps the run's own attributes.
    /// </summary>
    private static XElement GetFirstChildOfFirstChild(IReadOnlyXElement element)
    {
        var clone = element.Clone();
        var child = clone.Elements().Single();
        child.Remove();
        // in case of having "del" or "ins" element, 
        // we need to handle it differently and 
        // return just its children as we must parse that element in previous step, 
        // otherwise it would cause an infinite loop
        var grandsons = child.Elements().ToList();
        grandsons.Remove();
        clone.Add(grandsons);
        child.Add(clone);
        return child;
    }
}
