/*
 * Produces, lazily, a marker for every li reached through a ul element's direct element children,
 * recursing into directly nested ul and ol lists with a deeper context and the same
 * LevelNumbering. The bullet character is fixed once per list. An explicit type attribute wins;
 * otherwise GetMarker picks the bullet from how many ol or ul ancestors the list has in the HTML
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Model.Converters;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Diagnostics;
using HtmlAgilityPack;
using static Lornetec.Utilities.NetStandard.Diagnostics.Assert;

namespace Lornetec.Html.Model.Lists;

internal static class UnorderedListMarkerGenerator
{
    public static IEnumerable<(HtmlNode node, ListMarker marker)> GetMarkers(ListLevelContext context, HtmlNode list, LevelNumbering numbering = null)
    {
        That(list.Name == H.ul);
        numbering ??= new LevelNumbering();

        var type = list.Attributes[H.type]?.Value;
        var level = context.MarkerLevel;

        // Depth comes from the node's ancestors, not from context, so a ul inside a ul inside an
        // ol counts 2 and gets '▪'.
        var marker
          = GetMarker(type, list.Ancestors().Count(a => a.Name is H.ol or H.ul)).ToString();
        var m = new UnorderedListMarker(level, 0, marker, type);

        var index = 1;

        foreach
          (var child
            in list.ChildNodes.Where(child => child.NodeType is HtmlNodeType.Element))
        {
            switch (child.Name)
            {
                case H.li:
                    numbering.Open(level, type, index);
                    // Every item shares the marker built above, copied with its own index and
                    // context.
                    yield return (child, m with { Index = index, Context = context });
                    index++;
                    break;

                case H.ul:
                    foreach
                      (var l
                        in UnorderedListMarkerGenerator.GetMarkers(
                          context.NextUnordered(),
                          child,
                          numbering))
                    {
                        yield return l;
                    }

                    break;

                case H.ol:
                    foreach
                      (var l
                        in OrderedListMarkerGenerator.GetMarkers(
                          context.NextOrdered(),
                          child,
                          numbering))
                    {
                        yield return l;
                    }

                    break;
            }
        }
    }

    internal static char GetMarker(string type, int enclosingLists)
    {
        // Unknown or null types yield null from the first switch, so the ?? falls through to the
        // depth rule: 0 gives '•', 1 gives '◦', and 2 or more gives '▪'.
        return
           type switch
           {
               "disc"     => '•', // standard bullet '\u2022'
               "circle"   => '◦', // circle bullet '\u25e6'
               "square"   => '▪', // square bullet '\u25aa'
               "triangle" => '‣', // triangle bullet '\u2023'
               _          => (char?)null
           }
           ?? enclosingLists switch
           {
               0    => '•',
               1    => '◦',
               _    => '▪'
           };
    }
}
