/*
 * Builds the bundle details form and checks a proposed details body against the template pack and
 * numbering series. Details shows the matter's case as the bundle sees it, through MatterCase,
 * where each field is its own override or inherited from the matter. For a bundle that is not a
 * draft and has a latest, that latest's details replace the values shown. ShownOf puts the case
 * fields together with the bundle's details; validation runs on that result, and Check runs on it
 * with a candidate body, so problems match what the document would print. The only shared state is
 * the read-only noCase.
 */
using Lornetec.Bind.Engine.Views.Numbering;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>The bundle details form: read and check.</summary>
internal static class DetailsView
{
    /// <summary>
    /// Used wherever view.Case is null: empty text and no parties, so every case field still
    /// resolves to a non-null inherited value.
    /// </summary>
    private static readonly CaseDetails noCase = new()
    {
        CaseTitle = "",
        ClaimNumber = "",
        Court = "",
        Parties = [],
    };

    /// <summary>The details form.</summary>
    public static BundleDetailsViewDto Details(ViewMatter view, ViewBundle bundle)
    {
        // A discarded bundle is locked and checked for nothing; its two incomplete lists stay
        // empty and so come out as null.
        bool discarded = bundle.State == BundleState.Discarded;
        CaseDetailsViewDto matterCase = MatterCase(view, bundle);
        // A draft shows its editable row details. Any other state with a latest shows that
        // latest's details, both the case values and the rest, while the Own/Inherited source of
        // each case field still comes from matterCase.
        DetailsShown? latest = bundle.State == BundleState.Draft ? null : bundle.Latest?.Details;
        // Incompleteness is judged on the row's details plus the case as resolved now, not on the
        // latest, so a published bundle can show old values yet report current gaps.
        DetailsShown shown = ShownOf(view, bundle);
        List<RequiredDetail> incomplete = discarded ? [] : BundleValidation.Incomplete(shown, view.PackOf(bundle)).ToList();
        List<string> incompleteFields = discarded ? [] : BundleValidation.IncompleteFields(shown, view.PackOf(bundle)).ToList();

        // Empty incomplete lists become null, so an empty list never reaches the form.
        return new()
        {
            BundleId = bundle.Id,
            Case = latest is null ? matterCase : new CaseDetailsViewDto
            {
                CaseTitle = matterCase.CaseTitle with { Value = latest.CaseTitle },
                ClaimNumber = matterCase.ClaimNumber with { Value = latest.ClaimNumber },
                Court = matterCase.Court with { Value = latest.Court },
                Parties = matterCase.Parties with { Value = latest.Parties },
            },
            Details = latest is null ? DerivedDetails(bundle) : new BundleDetails
            {
                Hearing = latest.Hearing,
                BundleTitle = latest.BundleTitle,
                PreparedBy = latest.PreparedBy,
                Series = latest.Series,
                Fields = latest.Fields,
            },
            Matter = view.Case ?? noCase,
            Locked = discarded ? BundleDetailsViewLocked.Discarded : null,
            SeriesLocked = bundle.Finals.Count > 0 && bundle.RevisionKind == RevisionKind.Public,
            SeriesUse = [.. SeriesUse(view, bundle, view.StartsOf(bundle, bundle.Row.Details?.Series)).Select(static u => new SeriesUseDto
            {
                SeriesId = u.SeriesId,
                NextFree = u.NextFree,
                Assigned = [.. u.Assigned.Select(static a => new AssignedRangeDto
                {
                    From = a.From, To = a.To, Last = a.Last,
                    BundleName = a.BundleName,
                    FinalNumber = a.FinalNumber,
                })],
            })],
            Incomplete = incomplete.Count > 0 ? incomplete : null,
            IncompleteFields = incompleteFields.Count > 0 ? incompleteFields : null,
        };
    }

    /// <summary>What a details body would give: its problems, and the series formats.</summary>
    public static DetailsCheckDto Check(ViewMatter view, ViewBundle bundle, BundleDetails details)
    {
        // The pack and series uses come from the bundle, but the starts come from the candidate
        // body's series, so a proposed change is checked before it is saved.
        NumberingPack pack = view.NumberingPackOf(bundle);
        IReadOnlyList<SeriesStart> starts = view.StartsOf(bundle, details.Series);
        IReadOnlyList<SeriesUse> uses = SeriesUse(view, bundle, starts);

        // Problems lists missing required details first, then the series starts' problems. Series
        // formats are returned even when there are problems.
        return new()
        {
            // The required details missing, then the series starts' problems.
            Problems = [.. BundleValidation.Incomplete(ShownOf(view, bundle, details), view.PackOf(bundle))
                .Select(static f => new DetailsProblemDto { Field = ViewJson.Name(f), Key = DetailsProblemKey.Required })
                .Concat(SeriesDetails.CheckSeriesStarts(starts, pack, uses))],

            // The formats are given always.
            Series = SeriesDetails.SeriesFormatsFor(starts, pack, uses, view.ReferencePrefix),
        };
    }

    /// <summary>What the document shows for this bundle, whatever the text boxes say.</summary>
    public static DetailsShown ShownOf(ViewMatter view, ViewBundle bundle, BundleDetails? details = null)
    {
        // The case fields come only from overrides or the matter; the details body never supplies
        // them.
        CaseDetailsViewDto matter = MatterCase(view, bundle);
        // With no body given, the bundle's own row details are used, or defaults with empty
        // hearing type and preparer, no series, and the bundle's name as title.
        details ??= DerivedDetails(bundle);

        return new()
        {
            CaseTitle = matter.CaseTitle.Value,
            ClaimNumber = matter.ClaimNumber.Value,
            Court = matter.Court.Value,
            Parties = matter.Parties.Value,
            Hearing = details.Hearing,
            BundleTitle = details.BundleTitle,
            PreparedBy = details.PreparedBy,
            Fields = details.Fields,
            Series = view.StartsOf(bundle, details.Series),
        };
    }

    /// <summary>The bundle's own details, or defaults titled with its name.</summary>
    private static BundleDetails DerivedDetails(ViewBundle bundle) => bundle.Row.Details ?? new()
    {
        Hearing = new() { Type = "" },
        BundleTitle = bundle.Name,
        PreparedBy = "",
        Series = [],
    };

    /// <summary>The matter's case as the bundle sees it — each field its own, or inherited.</summary>
    private static CaseDetailsViewDto MatterCase(ViewMatter view, ViewBundle bundle)
    {
        // A non-null override wins even when it is an empty string, so clearing a field to ""
        // still counts as the bundle's own value.
        BundleOverrides? over = bundle.Row.Overrides;
        CaseDetails matter = view.Case ?? noCase;
        // Parties follows the same rule as the text fields, but through its own branch, since
        // Field only takes strings.
        return new()
        {
            CaseTitle = Field(over?.CaseTitle, matter.CaseTitle),
            ClaimNumber = Field(over?.ClaimNumber, matter.ClaimNumber),
            Court = Field(over?.Court, matter.Court),
            Parties = over?.Parties is { } parties
                ? new() { Value = parties, Source = DetailsSource.Own }
                : new() { Value = matter.Parties, Source = DetailsSource.Inherited },
        };
    }

    /// <summary>Each series' use of this bundle's numbering.</summary>
    private static IReadOnlyList<SeriesUse> SeriesUse(
        ViewMatter view, ViewBundle bundle, IReadOnlyList<SeriesStart> starts) =>
        SeriesDetails.SeriesUseFor(
            [.. view.AssignedIdentifiers.Select(static i => new AssignedIdentifierInput(
                i.SeriesId, i.Value, i.BundleId, i.FinalNumber))],
            view.Bundles.ToDictionary(static b => b.Id, static b => b.Name),
            view.NumberingPackOf(bundle), starts);

    /// <summary>
    /// One matter-case text field, its own value where there is one and the
    /// matter's where not.
    /// </summary>
    internal static CaseTextFieldDto Field(string? own, string inherited) =>
        own is null
            ? new() { Value = inherited, Source = DetailsSource.Inherited }
            : new() { Value = own, Source = DetailsSource.Own };
}
