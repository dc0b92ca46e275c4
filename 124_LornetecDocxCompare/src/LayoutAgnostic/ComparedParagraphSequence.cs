/*
 * Wraps the aligned paragraph groups, which comment projection walks in list order.
 */
namespace Lornetec.Docx.Compare.LayoutAgnostic;

internal sealed record ComparedParagraphSequence(IReadOnlyList<ParagraphGroup> Groups);
