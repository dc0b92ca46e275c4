/*
 * Extends IHtmlElement with child navigation (direct elements, typed lookups and descendants),
 * with removal, with appending and prepending of one element, a sequence or a params array, and
 * with cloning a container without its children.
 */
namespace Lornetec.Html.Model.Elements;

public interface IHtmlContainer : IHtmlElement
{
  IEnumerable<HtmlElement> Elements();
  IEnumerable<HtmlElement> ElementsAfterSelf();
  IEnumerable<T> Elements<T>();
  T Element<T>();

  IEnumerable<T> Descendants<T>();
  IEnumerable<HtmlElement> Descendants();
  IEnumerable<HtmlElement> DescendantsAndSelf();

  void Remove(HtmlElement content);

  void Add(HtmlElement content);
  void Add(IEnumerable<HtmlElement> contents);
  void Add(params HtmlElement[] contents);

  void AddFirst(HtmlElement content);
  void AddFirst(IEnumerable<HtmlElement> contents);
  void AddFirst(params HtmlElement[] content);

  HtmlContainer CloneWithoutChildren();
}
