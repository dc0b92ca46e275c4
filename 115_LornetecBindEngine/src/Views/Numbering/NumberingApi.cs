/*
 * Decides how an entry leaving a numbered bundle is handled, and keeps documents and numbering
 * records. RemovalActionFor chooses an action from the bundle state, the revision kind, the
 * entry's numbering row and the pack's change policy. ExcludeReasons runs it over every row to
 * collect message keys. RemovalKindFor and RemovalAs turn a policy or an action into other forms.
 */
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views.Numbering;

internal sealed record AssignedIdentifierInput(
    string SeriesId, string Value, string BundleId, int FinalNumber);

internal sealed class NumberingLibrary(IEnumerable<NumberingDocument> documents)
{
    /// <summary>
    /// When ids repeat, the first document in enumeration order wins.
    /// </summary>
    private readonly Dictionary<string, NumberingDocument> byId =
        documents.GroupBy(d => d.Id).ToDictionary(g => g.Key, g => g.First());
    /// <summary>
    /// A null or unknown id gives null instead of throwing.
    /// </summary>
    public NumberingDocument? Find(string documentId) => documentId is not null && byId.TryGetValue(documentId, out var d) ? d : null;
}

internal static class RemovalPolicy
{
    public static RemovalAction RemovalActionFor(BundleState state, RevisionKind? revisionKind,
        NumberingPack pack, NumberingDto numbering, string entryId)
    {
        // Outside Revise, or in a Direct revision, every entry gets Exclude, so ExcludeReasons
        // returns an empty map in those cases.
        if (state != BundleState.Revise || revisionKind == RevisionKind.Direct) return RemovalAction.Exclude;
        var row = numbering.Rows.FirstOrDefault(r => r.EntryId == entryId);
        // An entry with no row, or with a New row, is removed outright whatever the pack's policy
        // says.
        if (row is null || row.Status == NumberingRowStatus.New) return RemovalAction.Remove;
        // Any policy value not listed here becomes Forbidden.
        return pack.ChangePolicy.Removals switch
        {
            ChangePolicyRemovals.RemoveListed => RemovalAction.RemoveListed,
            ChangePolicyRemovals.WithdrawSlipSheet => RemovalAction.WithdrawSlipSheet,
            ChangePolicyRemovals.StrikeOut => RemovalAction.StrikeOut,
            ChangePolicyRemovals.Retire => RemovalAction.RetireGap,
            _ => RemovalAction.Forbidden,
        };
    }

    public static IReadOnlyDictionary<string, string> ExcludeReasons(BundleState state, RevisionKind? revisionKind,
        NumberingPack pack, NumberingDto numbering)
    {
        var reasons = new Dictionary<string, string>();
        foreach (var row in numbering.Rows)
        {
            var action = RemovalActionFor(state, revisionKind, pack, numbering, row.EntryId);
            // Only Forbidden and StrikeOut produce a reason; if two rows share an EntryId, the
            // later row's key replaces the earlier one.
            if (action == RemovalAction.Forbidden) reasons[row.EntryId] = "revise.excludeForbidden";
            else if (action == RemovalAction.StrikeOut) reasons[row.EntryId] = "revise.excludeUseStrikeOut";
        }
        return reasons;
    }

    public static RemovalKind? RemovalKindFor(NumberingPack pack) => pack.ChangePolicy.Removals switch
    {
        ChangePolicyRemovals.Retire => RemovalKind.RetireGap,
        ChangePolicyRemovals.RemoveListed => RemovalKind.RemoveListed,
        ChangePolicyRemovals.WithdrawSlipSheet => RemovalKind.WithdrawSlipSheet,
        ChangePolicyRemovals.StrikeOut => RemovalKind.StrikeOut,
        _ => null,
    };

    /// <summary>
    /// Forbidden has no string and maps to null.
    /// </summary>
    public static string? RemovalAs(RemovalAction action) => action switch
    {
        RemovalAction.Exclude => "exclude", RemovalAction.Remove => "remove", RemovalAction.StrikeOut => "strikeOut",
        RemovalAction.RemoveListed => "listed", RemovalAction.WithdrawSlipSheet => "slipSheet",
        RemovalAction.RetireGap => "gap", _ => null,
    };
}

internal sealed record SeriesUse(string SeriesId, IReadOnlyList<AssignedRange> Assigned, long NextFree);
internal sealed record AssignedRange(string From, string To, long Last, string? BundleName, int FinalNumber);
