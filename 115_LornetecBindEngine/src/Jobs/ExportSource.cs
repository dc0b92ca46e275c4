using Lornetec.Bind.Engine.Views;
using static Lornetec.Bind.Engine.Views.ExportViews;
using Lornetec.Bind.Engine.Views.Numbering;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>What the export sources its files and its actuals from. A file given on
/// <see cref="ExportRequestDto.Attachments"/> is <see cref="Verified"/>'s; absent one, <see cref="Generate"/> drafts them.</summary>
internal abstract record ExportSource
{
    /// <summary>Verify an existing file: the engine digests <paramref name="Sha256"/> — the actual it hashed at
    /// stage — resolves the matter's view, checks the table cascade, stages the supporting files, and runs the
    /// close locks. <paramref name="Manifest"/> is the actual's declared actuals (the Authority rows).</summary>
    public sealed record Verified(string Sha256, ManifestDto Manifest, bool Passed = true) : ExportSource
    {
        // `tables` keys names only; the storage keys are resolved by the oracle's nomenclature row.
        public IReadOnlyDictionary<OutputKind, string> Tables { get; init; } = new Dictionary<OutputKind, string>();
    }

    /// <summary>Generate, verify, then deliver: the runner builds the strategies, renders them, hashes them, and runs the
    /// gates. <paramref name="Renumber"/> / <paramref name="Replan"/> are the closures <see cref="ExportDiagnostics"/> binds
    /// once per export and hands over fresh per attempt's inputs (the diagnostics stay runner-internal — see
    /// <c>ExportDiagnostics.cs</c>). They are plain awaits: the caller invokes them, whatever repair they do already marks
    /// its attempt's cache (<see cref="GenerateInputs.AttemptCache"/>) and states the attempt's disposition itself,
    /// with the history note (<see cref="Agents.Replan.AgentLoop.RunAndHandleAsync"/> — a single place where repair is
    /// decided and who gets paged), not buried up here in the export's control flow. The runner sets the generate half of
    /// the input digest from these files at once (<see cref="Cache.ExportLedger.SetRenderedDigest"/>).</summary>
    public sealed record Generate(
        GenerateInputs Inputs,
        Func<MeasuredFrontMatter, Task<GenerateInputs>>? Renumber = null,
        Func<MeasuredFrontMatter, Task<IReadOnlyList<ExportFile>>>? Replan = null)
        : ExportSource;
}
