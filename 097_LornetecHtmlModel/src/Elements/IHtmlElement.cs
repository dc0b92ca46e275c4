/*
 * Describes a node of the model: an optional parent, tag name, attributes and style, plus cloning,
 * ancestor and following-node queries, inserting content before or after itself, removal and
 * replacement.
 */
namespace Lornetec.Html.Model.Elements;

public interface IHtmlElement
{
  IHtmlContainer? Parent { get; }

  string TagName { get; }

  Attributes Attributes { get; }

  Style Style { get; }

  IHtmlElement Clone();

  IEnumerable<HtmlElement> NodesAfterSelf();

  IEnumerable<HtmlContainer> Ancestors();
  IEnumerable<T> Ancestors<T>();

  void AddAfterSelf(HtmlElement content);
  void AddAfterSelf(IEnumerable<HtmlElement> content);
  void AddBeforeSelf(HtmlElement content);
  void AddBeforeSelf(IEnumerable<HtmlElement> content);

  void Remove();

  void ReplaceWith(HtmlElement content);
  void ReplaceWith(IEnumerable<HtmlElement> content);
}
