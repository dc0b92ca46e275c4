/*
 * Converts a blockquote node in one of three ways: all-text or run-level content becomes one
 * paragraph rendered with the blockquote tag, a lone p or div child collapses into such a
 * paragraph, and anything else goes to DivConverter as a div.
 */
using System.Linq;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.Extensions;
using HtmlAgilityPack;

namespace Lornetec.Html.Model.Converters
{
    internal class BlockquoteConverter : INodeConverter
    {
        private readonly INodeConverter _nodeConverter;
        private readonly AttributeConverter _attributeConverter;
        private readonly DivConverter _divConverter;

        public BlockquoteConverter(INodeConverter nodeConverter, AttributeConverter attributeConverter, DivConverter divConverter)
        {
            _nodeConverter = nodeConverter;
            _attributeConverter = attributeConverter;
            _divConverter = divConverter;
        }

        public void Convert(HtmlNode node, HtmlContainer targetParent)
        {
            // All returns true for a node with no children, so an empty blockquote also takes this
            // branch and yields an empty paragraph.
            var openingBlockquoteIsRedundant = node.ChildNodes.All(
                c => c.NodeType == HtmlNodeType.Text || c.Name.IsAnyOf(Constants.Html.RunContent)
            );
            if (openingBlockquoteIsRedundant)
            {
                var paragraph = new HtmlParagraph(_attributeConverter.GetAttributes(node))
                {
                    TagNameOverride = "blockquote",
                };
                foreach (var child in node.ChildNodes)
                {
                    _nodeConverter.Convert(child, paragraph);
                }
                targetParent.Add(paragraph);
            }
            else if (node.ChildNodes.Count == 1 && node.ChildNodes[0].Name is "p" or "div")
            {
                var childNode = node.ChildNodes[0];
                // Attributes from the blockquote and its single child are merged, so neither set
                // is lost when the two tags collapse into one paragraph.
                var paragraph = new HtmlParagraph(_attributeConverter.GetAttributes(node).Merge(_attributeConverter.GetAttributes(childNode)))
                {
                    TagNameOverride = "blockquote",
                };
                foreach (var child in childNode.ChildNodes)
                {
                    _nodeConverter.Convert(child, paragraph);
                }
                targetParent.Add(paragraph);
            }
            else
            {
                // The source HtmlAgilityPack node itself is renamed, so the input tree is changed,
                // not only the model.
                node.Name = "div";
                _divConverter.Convert(node, targetParent);
            }
        }
    }
}
