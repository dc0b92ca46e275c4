/*
 * Immutable summary of what a comparison changed, serialized to JSON with camelCase property names
 * and also used to fill the summary page's placeholders.
 */
using Lornetec.Utilities.NetStandard.Files;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Docx.Processor.SummaryStatistics;

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
[Serializable]
public class DocxComparisonSummary
{
    /// <summary>
    /// Get-only with a fixed value, so every serialized summary carries the same version string.
    /// </summary>
    public string Version => "2.1.0";
    public required FileName OriginalFileName { get; init; }
    public required FileName ModifiedFileName { get; init; }
    public required SimpleChangeSummary WordChanges { get; init; }
    public required ComplexChangeSummary TableChanges { get; init; }
    public required SimpleChangeSummary ImageChanges { get; init; }
}

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
[Serializable]
public class SimpleChangeSummary
{
    public required int Deleted { get; init; }
    public required int Inserted { get; init; }
}

[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
[Serializable]
public class ComplexChangeSummary
{
    /// <summary>
    /// Unlike SimpleChangeSummary it also counts modified items; in this code only the table
    /// changes use it.
    /// </summary>
    public required int Deleted { get; init; }
    public required int Inserted { get; init; }
    public required int Modified { get; init; }
}
