/*
 * Converts a div node according to the DivHandling mode: it is kept as an HtmlDiv, dissolved into
 * its parent, or turned into a paragraph with no top or bottom margin. When the content is not all
 * run-level, the paragraph is discarded and its block children are added directly, optionally
 * bracketed by markers that DivProcessor later rebuilds into a div.
 */
using System;
using System.Linq;
using Lornetec.Html.Model.Elements;
using Lornetec.Html.Model.Processing;
using HtmlAgilityPack;

namespace Lornetec.Html.Model.Converters
{
    internal class DivConverter : INodeConverter
    {
        private readonly INodeConverter _nodeConverter;
        private readonly AttributeConverter _attributeConverter;
        private readonly DivHandling _mode;

        public DivConverter(INodeConverter nodeConverter, AttributeConverter attributeConverter, DivHandling mode)
        {
            _nodeConverter = nodeConverter;
            _attributeConverter = attributeConverter;
            _mode = mode;
        }

        public void Convert(HtmlNode node, HtmlContainer targetParent)
        {
            if (_mode == DivHandling.Maintain)
            {
                var div = new HtmlDiv(_attributeConverter.GetAttributes(node));
                foreach (var child in node.ChildNodes)
                {
                    _nodeConverter.Convert(child, div);
                }

                targetParent.Add(div);
                return;
            }

            // Inside li, p or blockquote the div wrapper is dropped and its children go straight
            // into the target, so the div's attributes are lost.
            if (node.ParentNode.Name is "li" or "p" or "blockquote")
            {
                ConvertChildren(node, targetParent);
                return;
            }

            var attributes = _attributeConverter.GetAttributes(node);
            var style = attributes.Style;
            style.AddTopMargin("0");
            style.AddBottomMargin("0");

            // Only the style, with its zeroed margins, is carried to the paragraph; other div
            // attributes are not.
            var paragraph = new HtmlParagraph(new Attributes { Style = style });

            foreach (var child in node.ChildNodes)
            {
                _nodeConverter.Convert(child, paragraph);
            }

            // An empty div also passes this check, since All is true when there are no elements,
            // and becomes an empty paragraph.
            if (paragraph.Elements().All(e => e is IRunContent))
            {
                targetParent.Add(paragraph);
                return;
            }

            paragraph.ConvertChildrenToBlockContent();
            var elements = paragraph.Elements().ToList();
            // The elements are detached from the temporary paragraph before being added to the
            // target.
            elements.Remove();

            if (_mode == DivHandling.ConvertOrRemove)
            {
                targetParent.Add(elements);
                return;
            }

            // Both markers share one new Guid so DivProcessor can pair them.
            Guid id = Guid.NewGuid();
            targetParent.Add(new HtmlDivStart(attributes, id));
            targetParent.Add(elements);
            targetParent.Add(new HtmlDivEnd(id));
        }

        private void ConvertChildren(HtmlNode node, HtmlContainer targetParent)
        {
            foreach (var child in node.ChildNodes)
            {
                _nodeConverter.Convert(child, targetParent);
            }
        }
    }
}
