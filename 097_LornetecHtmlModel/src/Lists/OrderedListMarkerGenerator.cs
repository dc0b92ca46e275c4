/*
 * Produces, lazily, a marker for every li reached through an ol element's direct element children.
 * It descends into directly nested ol and ul lists by calling the matching generator with a deeper
 * context. One LevelNumbering instance is passed through every recursive call, so each li records
 * its level, type and index with Open before its marker text is taken from Marker. GetOrdinal maps
 * an HTML type attribute value to an Ordinal and falls back to decimal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Lornetec.Html.Model.Converters;
using Lornetec.Html.Model.Elements;
using Lornetec.Html.Model.Lists.Ordinals;
using Lornetec.Utilities.NetStandard.Diagnostics;
using HtmlAgilityPack;
using static Lornetec.Utilities.NetStandard.Diagnostics.Assert;

namespace Lornetec.Html.Model.Lists;

internal static class OrderedListMarkerGenerator
{
    /// <summary>
    /// Per-item attribute whose value is passed to LevelNumbering.Marker as the template for that
    /// item's marker text.
    /// </summary>
    internal const string MarkerTemplateAttr = "data-marker-template";

    public static IEnumerable<(HtmlNode node, ListMarker marker)> GetMarkers(ListLevelContext context, HtmlNode list, LevelNumbering numbering = null)
    {
        // Because this is an iterator, this check and the setup below run only when enumeration
        // begins, not when GetMarkers is called.
        That(list.Name == H.ol);
        numbering ??= new LevelNumbering();

        var type = list.Attributes[H.type]?.Value;
        var level = context.MarkerLevel;
        // A missing or non-numeric start attribute gives 1, while start="5" numbers the items 5,
        // 6, 7.
        var start = int.TryParse(list.Attributes[H.start]?.Value, out var s) ? s : 1;
        var index = start;

        foreach (var child
          in list.ChildNodes.Where(child => child.NodeType is HtmlNodeType.Element))
        {
            switch (child.Name)
            {
                case H.li:
                    numbering.Open(level, type, index);
                    var marker
                      = new OrderedListMarker(
                          level,
                          index,
                          numbering.Marker(
                            child.Attributes[MarkerTemplateAttr]?.Value,
                            level),
                          type)
                            { Context = context };
                    yield return (child, marker);
                    // Only li children advance the count, so nested lists and other elements leave
                    // it unchanged.
                    index++;
                    break;

                case H.ol:
                    foreach
                      (var m
                        in OrderedListMarkerGenerator.GetMarkers(
                          context.NextOrdered(),
                          child,
                          numbering))
                    {
                        yield return m;
                    }

                    break;

                case H.ul:
                    foreach
                      (var m
                        in UnorderedListMarkerGenerator.GetMarkers(
                          context.NextUnordered(),
                          child,
                          numbering))
                    {
                        yield return m;
                    }

                    break;
            }
        }
    }

    internal static Ordinal GetOrdinal(string type)
    {
        return type switch
        {
            "1" => new DecimalOrdinal(),    // from '1' -> 1, 2, 3, ...
            "a" => new LowerLetter(),       // from 'a'
            "A" => new UpperLetter(),       // from 'A'
            "i" => new LowerRoman(),        // from 'i'
            "I" => new UpperRoman(),        // from 'I'
            _   => new DecimalOrdinal()     // default to Decimal.
        };
    }
}
