/*
 * An atom that carries only an encoding character and has no element; reading Element throws
 * NotSupportedException.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.RunContent;

[ExcludeFromCodeCoverage]
internal sealed record PaddingAtom(
  char Encoding
) : IAtom {
  public IHtmlElement Element { get => throw new System.NotSupportedException(); }

  public override string ToString() {
    return $"{Encoding} (pad)";
  }
}
