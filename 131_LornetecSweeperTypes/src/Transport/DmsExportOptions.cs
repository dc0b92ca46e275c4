namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// DMS export options
/// </summary>
[Serializable]
[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record DmsExportOptions
{
    /// <summary>
    /// Files to save
    /// </summary>
    public List<DmsExportFileDto> Files { get; set; } = new();
}
