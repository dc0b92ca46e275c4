using Lornetec.Bind.Text;

namespace Lornetec.Bind.Pdf.Assemble;

/// <param name="EntryId">Identifier of the entry.</param>
/// <param name="Path">Per-entry PDF file path.</param>
public sealed record PageSource(
    int Page,
    string EntryId,
    string Path,
    int? SourcePage = null,
    string? Label = null,
    double[]? Shrink = null);

/// <summary>Placement of each correction entry.</summary>
public sealed record EntryPlacement(
    string EntryId,
    int? FirstPage,
    int PageCount,
    string? IndexLabel = null);

/// <summary>Outcome of an assembly verification.</summary>
public sealed record AssemblyVerification(IReadOnlyList<CheckFinding> Findings)
{
    /// <summary>
    /// Passes only when there are no findings, so any single finding fails the verification.
    /// </summary>
    public bool Passed => Findings.Count == 0;
}

/// <summary>One placed stamp with its page, text and PDF rectangle.</summary>
public sealed record PlacedStamp(
    int Page,
    string Text,
    double X0,
    double Y0,
    double X1,
    double Y1)
{
    /// <summary>
    /// Settable only through an initializer because it is not a positional parameter, and left null
    /// otherwise. It still counts in record equality.
    /// </summary>
    public string? PackText { get; init; }
}

/// <summary>A warning raised for one page while stamping.</summary>
public sealed record StampWarning(int Page, string Reason);
