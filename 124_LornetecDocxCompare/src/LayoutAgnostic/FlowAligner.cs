using Lornetec.Utilities.NetStandard.Extensions;

namespace Lornetec.Docx.Compare.LayoutAgnostic;

/// <summary>
/// Aligns the body units of the structure flow with the content flow into groups:
/// <c>(left, right)</c> pairs for matched items, <c>(left, [])</c> for left-only and
/// <c>([], right)</c> for right-only items.
/// </summary>
internal static class FlowAligner
{
    public static IReadOnlyList<ParagraphGroup> Align(IReadOnlyList<ParagraphUnit> structure, IReadOnlyList<ParagraphUnit> content)
    {
        LaAlignmentDiagnostics.Observer?.CompareAligned();

        // Only body units are aligned here; out-of-line units are attached later by the caller.
        var structureBody = structure.Where(unit => unit.Kind == OutOfLineKind.Body).ToList();
        // Each stage consumes the previous stage's groups, so the order of these steps is
        // significant.
        var body = ParagraphGroupAligner.BuildBaseGroups(structureBody, content);
        var reconciled = ColumnarSegmentReconciler.Reconcile(structureBody, content, body);
        var recovered = TableCrossingMatchRecoverer.Recover(structureBody, content, reconciled);
        var blocks = BlockAligner.Align(recovered);
        var coalesced = ContentRowFlowCoalescer.Coalesce(blocks);
        return RowAlignmentResolver.Resolve(structureBody, content, coalesced);
    }
}
