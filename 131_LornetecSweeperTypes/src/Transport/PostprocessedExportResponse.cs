using Lornetec.Metadata.WebHost;

namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// Result of a postprocessed export request
/// </summary>
[Serializable]
[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record PostprocessedExportResponse
{
    /// <summary>
    /// Results of individual export operations
    /// </summary>
    public List<ExportItemOutcomeDto> Outcomes { get; set; } = new();
    
    /// <summary>
    /// Whether the overall export operation succeeded
    /// </summary>
    public bool Success { get; set; }

    /// <summary>
    /// Indicates whether export operation was cancelled
    /// </summary>
    public bool? Cancelled { get; set; }

    /// <summary>
    /// Error message if export failed
    /// </summary>
    public string? Error { get; set; }
    
    /// <summary>
    /// Staged file containing export results
    /// </summary>
    public StagedFileDto? Artefact { get; set; }

    /// <summary>
    /// Files containing MIP content whose removal needs the user's confirmation.
    /// </summary>
    public MipRemovalConfirmationDto? MipConfirmation { get; set; }
}
