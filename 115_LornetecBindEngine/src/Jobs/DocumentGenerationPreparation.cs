using Lornetec.Bind.Engine.Redaction;
using Lornetec.Bind.Pdf.Assemble;
using Lornetec.Bind.Text;
using Lornetec.Bind.Types;

namespace Lornetec.Bind.Engine.Jobs;

/// <summary>
/// One entry's place in the bundle run: its prepared source, the marks it
/// carries, its redaction plan and the pages to be checked by eye.
/// </summary>
internal sealed record EntryRun(string EntryId, string Title, string DocumentId, PreparedSource Source, IReadOnlyList<PlanMark> Marks, RedactionPlan Plan, string PlanHash, TermExemptions Exempt, IReadOnlyList<int> CheckByEye)
{
    /// <summary>
    /// Version is not a constructor parameter, so it stays 0 unless set in an object initializer or
    /// a with-expression.
    /// </summary>
    public int Version { get; init; }
}

/// <summary>
/// Everything the assembly of a run needs.
/// </summary>
internal sealed record GenerateInputs(string BundleTitle, IReadOnlyList<EntryRun> Entries, AppliedQueries AppliedTerms, AssemblyRequest Request, ManifestDto Manifest, int FrontMatterPages, ValidationReportDto Validation, string AppliedSet, IReadOnlyList<PolicyTable> Tables)
{
    /// <summary>
    /// Defaults to an empty map, so a caller that never sets it can still read it without a null
    /// check.
    /// </summary>
    public IReadOnlyDictionary<string, string> EntryDocuments { get; init; } = new Dictionary<string, string>();
    public string FrontMatterKey { get; init; } = "";
    /// <summary>
    /// One tuple per output kind, holding its unsafe pages and warnings; empty unless set.
    /// </summary>
    public IReadOnlyList<(OutputKind Kind, IReadOnlyList<string> Unsafe, IReadOnlyList<string> Warnings)> UnsafePages { get; init; } = [];
    public FieldTerms Fields { get; init; } = FieldTerms.None;
}
