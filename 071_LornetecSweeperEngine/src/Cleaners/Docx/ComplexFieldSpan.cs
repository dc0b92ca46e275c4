/*
 * Finds complex fields, marked by w:fldChar begin, separate and end elements, and yields one span
 * for each begin matched with an end. A stack pairs nested fields: begin pushes, separate attaches
 * to the innermost open field, and end pops and builds the span. Spans come out in order of their
 * end markers, so inner fields come before the fields that enclose them.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Docx.Schema;
using Lornetec.Utilities.NetStandard.Extensions;
using Lornetec.Xml;

namespace Lornetec.Sweeper.Engine.Cleaners.Docx;

/// <summary>
/// Without a separator, both element arrays are empty.
/// </summary>
internal sealed record ComplexFieldSpan(
    XElement Begin,
    XElement? Sep,
    XElement End,
    XElement[] BetweenBeginAndSep,
    XElement[] CachedContent,
    bool IsOutermost);

internal static class ComplexFieldEnumerator
{
    public static IEnumerable<ComplexFieldSpan> Enumerate(XElement root)
    {
        var stack = new Stack<OpenField>();
        foreach (var fld in root.Descendants(XNames.W.fldChar).BufferOne())
        {
            switch (fld.Attribute(XNames.W.fldCharType)?.Value)
            {
                case "begin":
                    stack.Push(new OpenField(fld));
                    break;
                case "separate":
                    // A separate or end with no open field is ignored. A second separate on the
                    // same field replaces the first.
                    if (stack.Count > 0)
                    {
                        stack.Peek().Sep = fld;
                    }

                    break;
                case "end":
                    if (stack.Count == 0)
                    {
                        break;
                    }

                    var open = stack.Pop();
                    var sep = open.Sep;
                    var between = sep is not null
                        ? open.Begin.ForestBetweenExclusive(sep).ToArray()
                        : [];
                    var cached = sep is not null
                        ? sep.ForestBetweenExclusive(fld).ToArray()
                        : [];
                    // The count is taken after the pop. For begin A, begin B, end B, end A, B is
                    // not outermost because A is still open, and A is outermost.
                    yield return new ComplexFieldSpan(open.Begin, open.Sep, fld, between, cached, stack.Count == 0);
                    break;
                default:
                    break;
            }
        }
    }

    private sealed class OpenField(XElement begin)
    {
        public XElement Begin { get; } = begin;

        public XElement? Sep { get; set; }
    }
}
