/*
 * Pairs the left and right documents' reference resolvers and collects the header/footer id pairs
 * to compare, each with a revision id. Callers resolve EffectiveReferences through the two
 * collections and pass them to AddReferencesToCompare. Comparisons exposes the list in insertion
 * order as a read-only wrapper.
 */
using System.Collections.Generic;

namespace Lornetec.Docx.Compare.OtherOpenXmlParts.Runners;

internal class RunnerState {
    private readonly List<RunnerComparison> _comparisons;
    private readonly RunnerReferenceSetCollection _leftRunnerReferences;
    private readonly RunnerReferenceSetCollection _rightRunnerReferences;

    public RunnerState(RunnerReferenceSetCollection leftRunnerReferences, RunnerReferenceSetCollection rightRunnerReferences)
    {
        _leftRunnerReferences = leftRunnerReferences;
        _rightRunnerReferences = rightRunnerReferences;
        _comparisons = new List<RunnerComparison>();
    }

    public RunnerReferenceSetCollection LeftRunnerReferences => _leftRunnerReferences;
    public RunnerReferenceSetCollection RightRunnerReferences => _rightRunnerReferences;

    public IEnumerable<RunnerComparison> Comparisons => _comparisons.AsReadOnly();

    public void AddReferencesToCompare(EffectiveReference left, EffectiveReference right, string revisionId)
    {
        // Only the ids are kept; the Inherited and Fallback flags are dropped, and null ids are
        // passed through.
        _comparisons.Add(new RunnerComparison(left.Reference, right.Reference, revisionId));
    }
}
