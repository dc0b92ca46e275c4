/*
 * Copies each attribute name and value of an HTML Agility Pack node into a new Attributes
 * collection through its indexer, in node order.
 */
using Lornetec.Html.Model.Elements;
using HtmlAgilityPack;

namespace Lornetec.Html.Model.Converters;
internal static class AttributeConverter
{
    public static Attributes GetAttributes(HtmlNode node)
    {
        var attributes = new Attributes();
        foreach (var attribute in node.Attributes)
        {
            attributes[attribute.Name] = attribute.Value;
        }

        return attributes;
    }
}
