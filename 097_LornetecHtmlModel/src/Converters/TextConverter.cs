/*
 * Turns text nodes and br elements into HtmlTextElement instances that carry the attributes
 * currently held by the shared AttributeMergingConverter.
 */
namespace Lornetec.Html.Model.Converters;

using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Diagnostics;
using Lornetec.Utilities.NetStandard.Extensions;

using HtmlAgilityPack;


internal class TextConverter : INodeConverter
{
  #region Fields

  private readonly AttributeMergingConverter AttributeMergingConverter;

  #endregion

  #region Constructors

  public TextConverter(AttributeMergingConverter attributeMergingConverter)
  {
    this.AttributeMergingConverter = attributeMergingConverter;
  }

  #endregion

  #region Methods

  public void Convert(HtmlNode node, HtmlContainer targetParent)
  {
    var nodeValue = GetNodeValue(node);
    // Empty text adds nothing, but whitespace-only text is kept as an element.
    if (nodeValue.IsNullOrEmpty())
      return;

    var element = new HtmlTextElement(this.AttributeMergingConverter.GetCurrentAttributes())
    {
      Value = nodeValue
    };
    targetParent.Add(element);
  }

  private static string GetNodeValue(HtmlNode node)
  {
    // A br becomes a single carriage return. It is checked by name before the text-node assertion
    // because br is an element, not a text node.
    if (node.Name == H.br)
      return "\r";

    Assert.That(node.NodeType == HtmlNodeType.Text,
      "node.NodeType is Agility.HtmlNodeType.Text");

    return ((HtmlTextNode) node).Text;
  }

  #endregion
}
