/*
 * Marks where a divisible container ends with an encoding character; its element, exposed only
 * through IAtom, is the container itself.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Html.Model;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.RunContent;

[ExcludeFromCodeCoverage]
internal sealed record DivisibleContainerEndAtom(
  char Encoding,
  IDivisibleRunContent Container
) : IDivisibleContainerAtom {
  IHtmlElement IAtom.Element {
    get => Container;
  }

  public override string ToString() {
    return $"{Encoding} (end {Container.TagName})";
  }
}
