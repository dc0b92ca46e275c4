/*
 * Holds one activity entry as a serializable record whose properties Newtonsoft.Json reads and
 * writes in camelCase, exposed through IActivityRecord. Through the interface, Origin and Warnings
 * can only be read: their getters return the concrete DTO values, and their setters throw, so
 * callers must assign the concrete properties.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ActivityRecordDto: IActivityRecord {

    /// <summary>
    /// The empty-string and new-list defaults stay in place when incoming JSON omits these members,
    /// so they are never null after creation.
    /// </summary>
    public string SessionId { get; set; } = "";
    public double Sequence { get; set; }
    public string Timestamp { get; set; } = "";
    public EActivityKind Kind { get; set; }
    public List<string> Handles { get; set; } = new();
    public List<string>? RelatedHandles { get; set; }
    public string? OperationId { get; set; }
    public EActivityStatus? Status { get; set; }
    public string? FileName { get; set; }
    public DmsFileOriginDto? Origin { get; set; }
    public string? ProfileId { get; set; }
    public string? ProfileName { get; set; }
    public EMetadataExporterKind? Destination { get; set; }
    public EMetadataBundleKind? Bundle { get; set; }
    public string? OutputFileName { get; set; }
    public string? DocumentId { get; set; }
    public string? VersionNumber { get; set; }
    public string? Reason { get; set; }
    public List<ExportItemWarningDto>? Warnings { get; set; }

    IDmsFileOrigin? IActivityRecord.Origin {
        get => Origin;
        set => throw new NotSupportedException("Use the concrete Origin property");
    }

    List<IExportItemWarning>? IActivityRecord.Warnings {
        // ConvertAll builds a new list on every read, so changes to the returned list do not reach
        // Warnings; a null Warnings gives null.
        get => Warnings?.ConvertAll<IExportItemWarning>(warning => warning);
        set => throw new NotSupportedException("Use the concrete Warnings property");
    }

}
