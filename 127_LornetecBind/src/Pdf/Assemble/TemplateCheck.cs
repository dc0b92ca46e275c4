namespace Lornetec.Bind.Pdf.Assemble;

/// <summary>One problem with a rendering template.</summary>
/// <param name="Code">A stable code naming the finding.</param>
/// <param name="Part">The part the finding is about.</param>
/// <param name="Detail">A human message naming what is wrong.</param>
public sealed record TemplateIssue(string Code, string Part, string Detail);

/// <summary>The result of checking a template archive.</summary>
/// <param name="Refused">Problems that refuse the archive.</param>
/// <param name="Warnings">Problems that are advisory only.</param>
public sealed record TemplateCheck(
    IReadOnlyList<TemplateIssue> Refused,
    IReadOnlyList<TemplateIssue> Warnings)
{
    /// <summary>Accepted means the archive may be shipped (warnings are advisory).</summary>
    public bool Accepted => Refused.Count == 0;

    /// <summary>How the template settles the <c>normal</c> paragraph font.</summary>
    public TemplateNormalFont Normal { get; init; }

    /// <summary>The number of output pages produced by cover parts, or null.</summary>
    public int? CoverPages { get; init; }

    /// <summary>The merge fields the template uses.</summary>
    public IReadOnlyList<string> Fields { get; init; } = Array.Empty<string>();

    /// <summary>Prefix of a field key.</summary>
    public const string FieldPrefix = "field:";

    /// <summary>Prefix of a required field key.</summary>
    public const string RequiredFieldPrefix = "field!:";
}
