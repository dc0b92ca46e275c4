namespace Lornetec.Html.Model.Elements;

/// <summary>
/// A container whose children are block content, such as the body or a table cell.
/// </summary>
public interface IBlockContentContainer : IHtmlContainer
{
}
