/*
 * Pairs one left row reference with one right row reference, plus MatchingTextLength.
 */
namespace Lornetec.Docx.Compare.Tables.Alignment
{
    internal sealed record TaRowMatch(TaRowRef Left, TaRowRef Right, int MatchingTextLength);
}
