using Lornetec.Docx.Common.Settings;
using Lornetec.Utilities.NetStandard;
using NJsonSchema.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Docx.Compare.Config;

/// <summary>
/// Defines configuration options for Docx merge and compare operations.
/// </summary>
[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
#pragma warning disable CS0693
#pragma warning disable CS1591
#if !NETFRAMEWORK && !NETCOREAPP
#pragma warning restore CS1591
#endif
public sealed record DocxCompareConfig
{
    /// <summary>The default font family applied when <see cref="TextOnlyFontFamily"/> is not set.</summary>
    public const string DefaultTextOnlyFontFamily = "Arial";

    public string Author { get; init; } = "Unknown Author";

    public ComparisonResolution ComparisonResolution { get; init; }

    public CaseSensitivity CaseSensitivity { get; init; }

    public bool CompareBulletsAndNumbering { get; init; } = true;

    public bool CompareTables { get; init; } = true;

    public bool CompareImages { get; init; } = true;

    public bool CompareTextBoxes { get; init; } = true;

    public bool CompareHeaders { get; init; } = true;

    public bool CompareFooters { get; init; } = true;

    public bool CompareFootnotesAndEndnotes { get; init; } = true;

    public bool CompareFootnoteNumbering { get; init; }

    public bool CompareTablesOfContents { get; init; } = true;

    public bool CompareWatermarks { get; init; } = true;

    public bool CompareCoverPage { get; init; } = true;

    public bool CompareHiddenText { get; init; }

    public bool CompareMathEquations { get; init; } = true;

    public bool DetectMoves { get; init; } = true;

    public bool DetectMovesIntoLargerEdits { get; init; } = true;

    public CommentOptions CommentOptions { get; init; }

    /// <summary>
    /// When <c>true</c>, preserve the provenance of the first document's original comments.
    /// This only takes effect when no detected change affects that comment.
    /// </summary>
    public bool PreserveAcceptedComments { get; init; }

    /// <summary>
    /// Source of the compatibility logic, that is used during the compare.
    /// The compatibility mode influences behavior of the compare engine, how the changes are tracked,
    /// and what approach is used for comparison granularity (paragraphs vs characters).
    /// </summary>
    public DocxCompareCompatibilityMode DocxCompareCompatibilityMode { get; init; }

    /// <summary>
    /// For layout-agnostic comparisons, this parameter determines which side of the document should be used as "structural provider" - i.e.,
    /// used for the base structure (e.g., WordML content supplied with layout-unaware comparison).
    /// </summary>
    public Side? LayoutAgnosticStructureSide { get; init; }

    public bool LayoutAgnosticStructureFromPdf { get; init; }

    /// <summary>
    /// Replaces dynamic content fields (e.g. TOC) and page break elements with static equivalents.
    /// </summary>
    public bool FlattenDynamicContent { get; init; }

    /// <summary>
    /// Ignore changes between straight and curly quotation marks during comparison.
    /// </summary>
    public bool IgnoreChangesToQuotationMarks { get; init; } = true;

    /// <summary>
    /// Ignore whitespace-only changes (e.g. a double space turned into a single space) during comparison.
    /// </summary>
    public bool IgnoreWhitespaceChanges { get; init; }

    /// <summary>
    /// When <c>true</c>, suppress cell-level revision markers for full-row/full-column insert/delete
    /// and ignore such cell events when computing table structure changes.
    /// </summary>
    public bool SuppressCellRevisionMarkers { get; init; }
    /// <summary>
    /// If true, an Output Processing step is triggered which adds provenance information to a 'removed' revision's Comment element as data
    /// e.g. which file it originated from.
    /// </summary>
    public bool StampProvenance { get; init; }

    /// <summary>
    /// Font family applied to every run in TextOnly mode. Defaults to Arial.
    /// Has no effect when comparing in Redline mode.
    /// </summary>
    public string TextOnlyFontFamily { get; init; } = DefaultTextOnlyFontFamily;
    public bool EnableTrackRevisions { get; init; } = true;

    [NotNull]
    public DocxStyleChangeOptions StyleChanges { get; init; } = DocxStyleChangeOptions.Default;

    [NotNull]
    public RedlineSettings Redline { get; init; } = RedlineSettings.Default;

    [NotNull]
    public DocxOutputOptions Output { get; init; } = DocxOutputOptions.Default;
}

#pragma warning restore CS1591
#pragma warning restore CS0693
