/*
 * Wraps each unbroken stretch of inline (IRunContent) children of a container in a new paragraph,
 * so the container ends up holding only block-level children.
 */
using System.Collections.Generic;
using System.Linq;
using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Html.Model.Elements
{
    internal static class BlockContentExtensions
    {
        public static void ConvertChildrenToBlockContent(this IHtmlContainer container)
        {
            // ToList runs the lazy query in full before the container's children are removed
            // below. For example, children run, run, block, run become paragraph(run, run), block,
            // paragraph(run).
            List<HtmlElement> children =
                container.Elements()
                         .GroupAdjacentBy(e => e is IRunContent)
                         .SelectMany(
                             g =>
                             {
                                 if (!g.Key)
                                 {
                                     return g;
                                 }

                                 // The new paragraph starts with an empty Attributes set. The
                                 // grouped run elements are detached with Remove before they are
                                 // added to it.
                                 HtmlParagraph paragraph = new HtmlParagraph(new Attributes());
                                 g.Remove();
                                 paragraph.Add(g);
                                 return paragraph.ToEnumerable<HtmlElement>();
                             })
                         .ToList();

            // Every current child is removed, then the rebuilt list is added back in its original
            // order.
            container.Elements().Remove();
            container.Add(children);
        }
    }
}
