/*
 * Bundles converted move atoms with their left and right index aligners.
 */
namespace Lornetec.Html.Compare.Comparison.RunContent;

internal record MoveSummary(MoveAtom[] Atoms, MoveAligner LeftAligner, MoveAligner RightAligner);
