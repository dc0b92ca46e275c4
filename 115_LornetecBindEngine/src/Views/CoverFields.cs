using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Views;

/// <summary>
/// The cover fields a template declares. They name what the matter details form asks
/// for.
/// </summary>
internal static class CoverFields
{
    /// <summary>The template's shown field uses. These are the document's where it
    /// declares any, else the cover's.</summary>
    public static IReadOnlyList<CoverFieldUse> Of(TemplateSettings templates) =>
        [.. (templates.Document?.Fields ?? templates.Cover.Fields).Where(
            f => f.Shown != false)];

    /// <summary>The labels the template requires of the matter details — the required
    /// declared text fields.</summary>
    public static IEnumerable<string> RequiredLabels(TemplateSettings templates) =>
        Of(templates).Where(f => f is not null && f.Field == CoverFieldUseField.Text
            && f.Required == true && f.Label != null)
            .Select(static f => f.Label!);

    /// <summary>The required matter detail a well-known cover field stands for, or null
    /// for a field of another kind.</summary>
    public static RequiredDetail? Detail(CoverFieldUseField field) => field switch
    {
        CoverFieldUseField.Court => RequiredDetail.Court,
        CoverFieldUseField.ClaimNumber => RequiredDetail.ClaimNumber,
        CoverFieldUseField.CaseTitle => RequiredDetail.CaseTitle,
        CoverFieldUseField.Parties => RequiredDetail.Parties,
        CoverFieldUseField.Client => RequiredDetail.Client,
        CoverFieldUseField.Matter => RequiredDetail.Matter,
        CoverFieldUseField.Hearing => RequiredDetail.Hearing,
        _ => null,
    };
}
