using System.Collections.Generic;
using System.Linq;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views.Numbering;

// The slice of the rule pack the numbering code reads. From() copies
// references only.
internal sealed record NumberingPack(
    ChangePolicy ChangePolicy,
    IReadOnlyList<IdentifierSeries> IdentifierSeries,
    TemplateSettings Templates,
    PaperPolicySize Paper)
{
    public bool CoverEnabled => Templates.Cover.Enabled;

    /// <summary>
    /// Zero when covers are off; otherwise the document template's count, defaulting to 1 when
    /// absent.
    /// </summary>
    public int CoverPages => CoverEnabled ? Templates.Document?.CoverPages ?? 1 : 0;

    /// <summary>
    /// Re-evaluated on every read from the current policy and templates.
    /// </summary>
    public bool HasIndex => IndexOn(ChangePolicy, Templates);

    // Host tri-state when set; absent, driven by whether the change policy
    // emits the index output.
    public static bool IndexOn(ChangePolicy policy, TemplateSettings templates) =>
        templates.Index.Enabled ?? policy.Outputs.Contains(ChangePolicyOutput.Index);

    public bool PlaceholderPointer => Templates.PlaceholderPointer;

    public static NumberingPack From(RulePackDto pack) => new(
        pack.ChangePolicy, pack.IdentifierSeries, pack.Templates, pack.Paper.Size);

    /// <summary>
    /// Same slice as the DTO overload, so either pack form numbers identically.
    /// </summary>
    public static NumberingPack From(RulePack pack) => new(
        pack.ChangePolicy, pack.IdentifierSeries, pack.Templates, pack.Paper.Size);
}
