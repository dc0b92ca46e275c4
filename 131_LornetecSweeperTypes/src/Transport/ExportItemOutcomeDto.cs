/*
 * Holds the outcome of exporting one item, serialized in camelCase and exposed as
 * IExportItemOutcome, with Warnings read-only through that interface.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ExportItemOutcomeDto: IExportItemOutcome {

    public List<string> Handles { get; set; } = new();
    public EExportOutcomeStatus Status { get; set; }
    public string? FileName { get; set; }
    public string? DocumentId { get; set; }
    public string? VersionNumber { get; set; }
    public string? Reason { get; set; }
    public List<ExportItemWarningDto>? Warnings { get; set; }

    List<IExportItemWarning>? IExportItemOutcome.Warnings {
        // Copies the list into a new list on each read, so edits to the result are lost;
        // assignment must use the concrete property.
        get => Warnings?.ConvertAll<IExportItemWarning>(warning => warning);
        set => throw new NotSupportedException("Use the concrete Warnings property");
    }

}
