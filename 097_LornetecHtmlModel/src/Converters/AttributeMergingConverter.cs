using System.Collections.Generic;
using Lornetec.Html.Model.Elements;
using Lornetec.Utilities.NetStandard.ExceptionHandling;
using HtmlAgilityPack;
namespace Lornetec.Html.Model.Converters;
/// <summary>
/// Drops inline formatting tags and passes their styles down to the children through a stack of
/// merged attributes.
/// </summary>
internal class AttributeMergingConverter : INodeConverter
{
    private readonly INodeConverter _contentConverter;
    private readonly Stack<Attributes> _parentAttributes;

    public AttributeMergingConverter(INodeConverter nodeConverter)
    {
        _parentAttributes = new Stack<Attributes>();
        _contentConverter = nodeConverter;
        // The empty base entry means Peek never sees an empty stack at the top level.
        _parentAttributes.Push(new());
    }

    public Attributes GetCurrentAttributes()
    {
        // A clone, so callers can't change the inherited state shared by sibling nodes.
        return _parentAttributes.Peek().Clone();
    }

    public void Convert(HtmlNode node, HtmlContainer targetParent)
    {
        if (ShouldNotInheritAttributes(node))
        {
            PreserveAttributes(node, targetParent);
            return;
        }

        var converted = ConvertAttributes(node);
        var parent = _parentAttributes.Peek();
        var merged = parent.Merge(converted);

        // The push and pop enclose the children only, so siblings never see this node's
        // attributes; an exception thrown by a child skips the pop.
        _parentAttributes.Push(merged);

        foreach (var childNode in node.ChildNodes)
        {
            // Children go straight into the outer parent, since the formatting element itself is
            // dropped.
            _contentConverter.Convert(childNode, targetParent);
        }

        _parentAttributes.Pop();
    }

    /// <summary>
    /// Some spans have attributes that should be preserved and not inherited by their children.
    /// Examples include:
    /// data-revision-id: used by the revision engine
    /// data-list-marker-with-tab: htp numbered list with text, because word likes to move that element in a table
    /// </summary>
    /// <param name="node"></param>
    /// <returns></returns>
    private static bool ShouldNotInheritAttributes(HtmlNode node)
    {
        var name = node.Name;
        return name == "span" && (node.Attributes["data-revision-id"] is not null || node.Attributes["data-list-marker-with-tab"] is not null);
    }

    /// <summary>
    /// Take the attributes and apply them to the described node (or span if that's not possible) in the target parent to save those attributes
    /// Child nodes however do not inherit these attributes
    /// </summary>
    /// <param name="node"></param>
    /// <param name="targetParent"></param>
    private void PreserveAttributes(HtmlNode node, HtmlContainer targetParent)
    {
        // This span is kept as its own element with only its own attributes, and its children go
        // inside it instead of inheriting from it.
        var span = new HtmlSpan(AttributeConverter.GetAttributes(node));
        foreach (var childNode in node.ChildNodes)
        {
            _contentConverter.Convert(childNode, span);
        }

        targetParent.Add(span);
    }

    private static Attributes ConvertAttributes(HtmlNode node)
    {
        var attributes = AttributeConverter.GetAttributes(node);
        // A span's attributes pass through with no added style.
        if (node.Name == "span")
        {
            return attributes;
        }

        var style = new Style();
        switch (node.Name)
        {
            case "strong":
            case "b":
                style.AddBold();
                break;
            case "em":
            case "i":
                style.AddItalic();
                break;
            case "u":
                style.AddUnderline();
                break;
            case "strike":
            case "s":
                style.AddStrikeThrough();
                break;
            case "font": // https://www.w3schools.com/tags/att_font_color.asp
                DeprecatedFontConverter.ToImpliedStyle(node, style);
                attributes.Remove("size");
                attributes.Remove("color");
                attributes.Remove("face");
                break;
            default:
                // Only the tags listed here may be sent to this converter; any other name throws.
                throw new InvalidCaseException(node.Name);
        }

        // The tag's implied style comes first, so the element's own style attribute follows it and
        // wins.
        attributes.Style = style.Merge(attributes.Style);
        return attributes;
    }
}
