/*
 * Classifies an HTML node as run content by its own tag name and its descendants' tag names.
 */
using System;
using System.Linq;
using HtmlAgilityPack;
using static Lornetec.Html.Model.H;

namespace Lornetec.Html.Model
{
    internal static class HtmlNodeExtensions
    {
        public static bool IsRunContentElement(this HtmlNode node)
        {
            // Descendants at any depth count, so one BlockContent name other than hr makes the
            // result false.
            return RunContent.Contains(node.Name)
                   && !node.Descendants().Any(d => d.Name != "hr" && BlockContent.Contains(d.Name));
        }
    }
}
