namespace Lornetec.Sweeper.Types.Transport;

/// <summary>
/// DMS export file DTO
/// </summary>
[Serializable]
[Newtonsoft.Json.JsonObject(NamingStrategyType = typeof(Newtonsoft.Json.Serialization.CamelCaseNamingStrategy))]
public record DmsExportFileDto
{
    /// <summary>
    /// Handle of export to save
    /// </summary>
    public ArtefactHandle Handle { get; set; }
    
    /// <summary>
    /// Where to save the file
    /// </summary>
    public DmsFileOriginDto? Origin { get; set; }
}
