namespace Lornetec.Html.Model.Elements;

/// <summary>
/// Block-level content of a block content container, such as a paragraph, a table or a flattened
/// container marker.
/// </summary>
public interface IBlockContent : IHtmlElement
{
}
