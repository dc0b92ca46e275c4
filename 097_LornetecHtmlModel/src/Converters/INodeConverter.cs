/*
 * Declares converting one HtmlAgilityPack node into a target HtmlContainer parent.
 */
namespace Lornetec.Html.Model.Converters;

using Lornetec.Html.Model.Elements;

using HtmlAgilityPack;

internal interface INodeConverter
{
  void Convert(HtmlNode node, HtmlContainer targetParent);
}
