using System.Linq;
using Lornetec.BipartiteMatching;
using Lornetec.Html.Model.Elements;
using Lornetec.Json;
using Lornetec.Utilities.NetStandard;
using Lornetec.Utilities.NetStandard.Extensions;
using Newtonsoft.Json;

namespace Lornetec.Html.Compare;

/// <summary>
/// Identifies the outcome of comparing two HTML selections.
/// </summary>
[JsonConverter(typeof(CamelCaseStringEnumConverter))]
public enum HtmlSelectionCompareStatus
{
    /// <summary>
    /// The selection comparison completed successfully.
    /// </summary>
    Success,

    /// <summary>
    /// The selection itself is invalid or ambiguous, preventing comparison.
    /// </summary>
    SelectionError,

    /// <summary>
    /// An unexpected error occurred during the comparison process.
    /// </summary>
    Error
}

/// <summary>
/// Identifies the specific reason why an HTML selection comparison failed.
/// </summary>
[JsonConverter(typeof(CamelCaseStringEnumConverter))]
public enum HtmlSelectionCompareErrorCode
{
    /// <summary>
    /// No unique best match for the selection could be determined.
    /// </summary>
    AmbiguousSelection,

    /// <summary>
    /// Multiple exact matches of the selection text were found.
    /// </summary>
    MultipleExactMatches,

    /// <summary>
    /// The selection is too short to be unambiguously located.
    /// </summary>
    SelectionTooShort,

    /// <summary>
    /// The selection exceeds the maximum allowed length.
    /// </summary>
    SelectionTooLong,

    /// <summary>
    /// No suitable anchor points could be extracted from the selection for matching.
    /// </summary>
    NoViableAnchors,

    /// <summary>
    /// The best anchor match score is below the minimum required threshold.
    /// </summary>
    BestMatchBelowThreshold,

    /// <summary>
    /// The calculated token range is outside the valid bounds.
    /// </summary>
    TokenRangeOutOfBounds,

    /// <summary>
    /// The paragraph containing the selection could not be located.
    /// </summary>
    ParagraphNotFound,

    /// <summary>
    /// The sentinel could not be found.
    /// </summary>
    SentinelNotFound,

    /// <summary>
    /// The document alignment failed.
    /// </summary>
    AlignmentFailed,

    /// <summary>
    /// An unclassified or unexpected error occurred.
    /// </summary>
    Unknown,
}
