namespace Lornetec.Html.Model.Elements;

/// <summary>
/// An ordered or unordered list holding list items and nested lists.
/// </summary>
public interface IListContainer : IHtmlContainer
{
}
