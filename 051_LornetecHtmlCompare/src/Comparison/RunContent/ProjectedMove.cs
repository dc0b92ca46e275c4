/*
 * Pairs one side's atom of a move with that side's change type.
 */
using System.Diagnostics.CodeAnalysis;
using Lornetec.Html.Model.Elements;

namespace Lornetec.Html.Compare.Comparison.RunContent;

[ExcludeFromCodeCoverage]
internal sealed record ProjectedMove(
  IAtom Atom,
  ChangeType ChangeType
);
