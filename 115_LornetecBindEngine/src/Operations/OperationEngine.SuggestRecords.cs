/*
 * Declares two private records nested in OperationEngine: one groups the inputs for a names
 * suggestion, and the other pairs a find hit with a previous decision.
 */
using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Engine.Views;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Operations;

internal sealed partial class OperationEngine : IUndoQuery, IViewLog
{
    private sealed partial record NamesSuggest(
        IPiiScanner Scanner,
        IReadOnlySet<string> Hide,
        IReadOnlyList<NameTerm> Known,
        string? Title,
        FindPatterns Patterns,
        IReadOnlyList<string> Suggested,
        IReadOnlyList<string> NamesPatterns,
        IReadOnlyList<ScannedDocument> Others)
    {
        /// <summary>
        /// People is not a constructor parameter, so it stays PeopleIndex.Empty unless an
        /// initializer sets it.
        /// </summary>
        public PeopleIndex People { get; init; } = PeopleIndex.Empty;
    }

    /// <summary>
    /// Copied and Carries default to false when only Hit and Previous are given.
    /// </summary>
    private sealed record RederivedHit(
        FindHit Hit,
        PreviousDecisionDto Previous,
        bool Copied = false,
        bool Carries = false);
}
