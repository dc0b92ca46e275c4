using System.Text.Json.Serialization;

namespace Lornetec.Bind.Types;

/// <summary>
/// The words printed on the PDF pages — the cover title, the designations beside the index
/// values, and the page-header and page-number labels.
/// </summary>
public sealed partial record TemplateSettingsLabels
{
    /// <summary>The cover-page title line 1, before the crest.</summary>
    [JsonPropertyName("coverLine1")]
    public required string CoverLine1 { get; init; }

    /// <summary>The cover-page title line 2, set beside or below the crest.</summary>
    [JsonPropertyName("coverLine2")]
    public required string CoverLine2 { get; init; }

    /// <summary>Prepended to a layout's primary heading value; empty prepends nothing.</summary>
    [JsonPropertyName("primaryHeadingLabel")]
    public required string PrimaryHeadingLabel { get; init; }

    /// <summary>Prepended to a layout's secondary heading value; empty prepends nothing.</summary>
    [JsonPropertyName("secondaryHeadingLabel")]
    public required string SecondaryHeadingLabel { get; init; }

    /// <summary>The centered page-header label on section pages.</summary>
    [JsonPropertyName("headerLabel")]
    public required string HeaderLabel { get; init; }

    /// <summary>Prepended to the running page number on placeholder pages; empty prepends nothing.</summary>
    [JsonPropertyName("pageCounterLabel")]
    public required string PageCounterLabel { get; init; }
}
