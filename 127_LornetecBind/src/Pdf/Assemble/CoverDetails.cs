namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>
/// Neutral input for an auto-generated cover sheet, matching a convention's
/// listed fields.
/// </summary>
/// <param name="Court">Court name.</param>
/// <param name="CaseNumber">Court case / docket number.</param>
/// <param name="CaseTitle">Case title (e.g. parties), when distinct.</param>
/// <param name="Parties">Case parties and their roles; empty to omit the row.</param>
/// <param name="Hearing">Hearing or event title.</param>
/// <param name="BundleTitle">Bundle title.</param>
/// <param name="PreparedBy">
/// Filler credit naming the role and the drafting tool. A name is only ever an
/// alias the caller supplied — nothing here invents one.
/// </param>
public sealed record CoverDetails(
    string Court,
    string CaseNumber,
    string CaseTitle,
    IReadOnlyList<CoverParty> Parties,
    string Hearing,
    string BundleTitle,
    string PreparedBy)
{
    /// <summary>
    /// The fields the cover sheet inputs for, in render order. Settable, so a
    /// caller can list fewer.
    /// </summary>
    public IReadOnlyList<CoverField> Fields { get; init; } =
        [.. Enum.GetValues<CoverField>()];

    /// <summary>
    /// Additional caller-supplied wording, carried for the renderer and not one
    /// of the convention's listed <see cref="CoverField"/>s — e.g. a document
    /// title, a submitting party. Separate from <see cref="Fields"/> by design.
    /// </summary>
    public IReadOnlyDictionary<string, string> Custom { get; init; } =
        new Dictionary<string, string>();
}
