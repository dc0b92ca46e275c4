/*
 * An atom always encoded as a newline and tied to no element; reading Element throws
 * NotSupportedException.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.RunContent;

[ExcludeFromCodeCoverage]
internal sealed record PgMarkerAtom: IAtom {
  public char Encoding => '\n';
  public IHtmlElement Element { get => throw new System.NotSupportedException(); }

  public override string ToString() {
    return $"{Encoding}";
  }
}
