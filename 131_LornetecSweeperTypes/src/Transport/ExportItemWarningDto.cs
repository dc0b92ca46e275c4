/*
 * Holds one export warning, a reason plus an optional file name, serialized in camelCase.
 */
using Lornetec.Metadata.WebHost;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Lornetec.Sweeper.Types.Transport;

[Serializable]
[JsonObject(NamingStrategyType = typeof(CamelCaseNamingStrategy))]
public record ExportItemWarningDto: IExportItemWarning {

    public string? FileName { get; set; }
    public string Reason { get; set; } = "";

}
